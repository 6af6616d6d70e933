/*
 * Tells the Dragablz tab control what to do when a tab is dragged out into a window of its own,
 * and when a window loses its last tab.
 */
using Dragablz;

namespace VALDADEX
{
    /// <summary>
    /// タブを新しいウィンドウに出すときはブラウザウィンドウを作る。最後のタブが閉じたらウィンドウを閉じる。
    /// </summary>
    public class CustomInterTabClient : IInterTabClient
    {
        public INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source)
        {
            var window = new BrowserWindow();
            // The view model carries the new window's Uid, and the torn-out tab is placed in that
            // window's InitialTabablzControl.
            window.DataContext = new BrowserWindowViewModel(false) { Uid = window.Uid };
            return new NewTabHost<Window>(window, window.InitialTabablzControl);
        }

        public TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window)
        {
            return TabEmptiedResponse.CloseWindowOrLayoutBranch;
        }
    }
}
