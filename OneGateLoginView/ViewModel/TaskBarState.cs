/*
 * Two taskbar states; Normal is the enum's default value.
 */
namespace OneGateLoginView.ViewModel
{
     enum TaskBarState
    {
        Normal,
        Error
    }
}
