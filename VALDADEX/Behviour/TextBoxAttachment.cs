/*
 * Attached property that makes a TextBox select all its text each time it gets keyboard focus,
 * with a one-shot opt-out through Tag. Setting the property to true hooks GotKeyboardFocus; on
 * focus the handler either consumes the IGNORE_SELECT marker or queues SelectAll. Setting it on
 * anything other than a TextBox has no effect.
 */
using System.Windows.Input;

namespace VALDADEX.Behviour
{
    /// <summary>
    /// SelectAllOnFocus: フォーカスを得たときに全選択する。Tag が IGNORE_SELECT のときは選択を変えず、Tag を戻す。
    /// </summary>
    public static class TextBoxAttachment
    {
        public const string IGNORE_SELECT = "IGNORE_SELECT";

        public static readonly DependencyProperty SelectAllOnFocusProperty = DependencyProperty.RegisterAttached(
            "SelectAllOnFocus", typeof(bool), typeof(TextBoxAttachment), new PropertyMetadata(false, OnSelectAllOnFocusChanged));

        public static bool GetSelectAllOnFocus(DependencyObject obj) => (bool)obj.GetValue(SelectAllOnFocusProperty);

        public static void SetSelectAllOnFocus(DependencyObject obj, bool value) => obj.SetValue(SelectAllOnFocusProperty, value);

        private static void OnSelectAllOnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox textBox)
            {
                return;
            }
            // Removing first keeps at most one handler attached when true is set again, and leaves
            // none when the value turns false.
            textBox.GotKeyboardFocus -= TextBox_GotKeyboardFocus;
            if ((bool)e.NewValue)
            {
                textBox.GotKeyboardFocus += TextBox_GotKeyboardFocus;
            }
        }

        private static void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // The marker skips a single focus: Tag is reset to null, so the next focus selects all
            // again. Any other Tag value is left alone and selection happens.
            if (Equals(textBox.Tag, IGNORE_SELECT))
            {
                textBox.Tag = null;
                return;
            }
            // マウスのクリックで選択が解除されないよう、入力処理のあとで全選択する
            textBox.Dispatcher.BeginInvoke(new Action(textBox.SelectAll), DispatcherPriority.Input);
        }
    }
}
