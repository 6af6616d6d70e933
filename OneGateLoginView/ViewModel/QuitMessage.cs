/*
 * Holds no data; an instance signals only through its type.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using OneGateLoginView.View;

namespace OneGateLoginView.ViewModel;
internal class QuitMessage
{
    public QuitMessage()
    {
    }
}
