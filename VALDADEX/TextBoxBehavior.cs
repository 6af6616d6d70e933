/*
 * Attached properties for TextBox behavior. SelectTextOnFocus, when switched on, hooks
 * PreviewGotKeyboardFocus so that text gaining focus from another control is fully selected unless
 * a mouse button is held. Setting LengthAsByte to true creates a LengthAsBytePropertyWorker
 * through AttachedPropertyWorker.SetWorker, which stores the worker in LengthAsByteWorker; setting
 * it to false clears that property, and the worker reacts to the change itself.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VALDADEX
{
    /// <summary>
    /// テキスト強制切り替え処理
    /// </summary>
    public static class TextBoxBehavior
    {
        #region 添付プロパティ

        /// <summary>
        /// 添付プロパティ SelectTextOnFocus
        /// </summary>
        public static readonly DependencyProperty SelectTextOnFocusProperty =
            DependencyProperty.RegisterAttached("SelectTextOnFocus",
                                                typeof(bool), typeof(TextBoxBehavior),
                                                new FrameworkPropertyMetadata(false, PreviewGotFocus));

        /// <summary>
        /// 添付プロパティ LengthAsByte
        /// </summary>
        public static readonly DependencyProperty LengthAsByteProperty =
            DependencyProperty.RegisterAttached("LengthAsByte",
                                                typeof(bool), typeof(TextBoxBehavior),
                                                new UIPropertyMetadata(false, OnLengthAsBytePropertyChanged));

        /// <summary>
        /// 添付プロパティ LengthAsByteWorker
        /// </summary>
        public static readonly DependencyProperty LengthAsByteWorkerProperty =
            DependencyProperty.RegisterAttached("LengthAsByteWorker",
                                                typeof(AttachedPropertyWorker), typeof(TextBoxBehavior),
                                                new UIPropertyMetadata(null));

        #endregion

        #region セットアクセサ・ゲットアクセサ

        /// <summary>
        /// 添付プロパティ <see cref="SelectTextOnFocusProperty"/> の SetAccessor
        /// </summary>
        public static void SetSelectTextOnFocus(DependencyObject obj, bool value)
        {
            // Only a setter is given; the change callback PreviewGotFocus does the work.
            obj.SetValue(SelectTextOnFocusProperty, value);
        }

        /// <summary>
        /// 添付プロパティ <see cref="LengthAsByteProperty"/> の GetByteAccessor
        /// </summary>
        public static bool GetLengthAsByte(DependencyObject obj)
        {
            // Read on every event by the worker's handlers, so changing the flag takes effect at
            // once.
            return (bool)obj.GetValue(LengthAsByteProperty);
        }

        /// <summary>
        /// 添付プロパティ <see cref="LengthAsByteProperty"/> の SetByteAccessor
        /// </summary>
        public static void SetLengthAsByte(DependencyObject obj, bool value)
        {
            obj.SetValue(LengthAsByteProperty, value);
        }

        /// <summary>
        /// 添付プロパティ <see cref="LengthAsByteWorkerProperty"/> の GetAccessor
        /// </summary>
        public static AttachedPropertyWorker GetLengthAsByteWorker(DependencyObject obj)
        {
            // Holds the worker stored by Attach, or null after LengthAsByte is set to false or the
            // worker is disposed.
            return (AttachedPropertyWorker)obj.GetValue(LengthAsByteWorkerProperty);
        }

        /// <summary>
        /// 添付プロパティ <see cref="LengthAsByteWorkerProperty"/> の SetAccessor
        /// </summary>
        public static void SetLengthAsByteWorker(DependencyObject obj, AttachedPropertyWorker value)
        {
            obj.SetValue(LengthAsByteWorkerProperty, value);
        }

        #endregion

        #region イベントハンドラ
        /// <summary>
        /// PreviewGotFocus イベント
        /// Focus時に値を選択状態とする。
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void PreviewGotFocus(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Non-TextBox targets keep the value but get no behavior.
            TextBox textbox = d as TextBox;
            if (textbox == null)
            {
                return;
            }
            bool isFocused = (bool)e.NewValue;

            // The handler is added when the flag turns true and removed when it turns false.
            if (isFocused)
            {
                // Property callbacks run only when the value actually changes, so setting true
                // twice does not add the handler twice.
                textbox.PreviewGotKeyboardFocus += SelectTextOnFocus;
            }
            else
            {
                textbox.PreviewGotKeyboardFocus -= SelectTextOnFocus;
            }
        }

        private static void SelectTextOnFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox == null)
            {
                return;
            }

            // With no previous focus owner, the caret goes to the start and nothing is selected.
            if (e.OldFocus == null)
            {
                textbox.Select(0, 0);
                return;
            }
            else if (e.OldFocus is ContextMenu || e.OldFocus is MenuItem)
            {
                // Returning from a menu keeps the selection as it was.
                return;
            }

            // The selection is cleared first, so focus gained while a mouse button is pressed
            // leaves nothing selected.
            textbox.Select(0, 0);

            //マウスボタンの押下によるフォーカスの設定は選択しない
            if (Mouse.LeftButton != MouseButtonState.Pressed
                                && Mouse.RightButton != MouseButtonState.Pressed
                                && Mouse.MiddleButton != MouseButtonState.Pressed)
            {
                textbox.SelectAll();
            }
        }

        private static void textbox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox == null)
            {
                return;
            }
            textbox.Select(0, 0);
        }

        /// <summary>
        /// 添付プロパティ <see cref="LengthAsByteProperty"/> の PropertyChangedイベント
        /// </summary>
        /// <param name="dpObj"></param>
        /// <param name="e"></param>
        private static void OnLengthAsBytePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs e)
        {
            // Non-TextBox targets are ignored.
            TextBox textBox = dpObj as TextBox;
            if (textBox == null)
                return;

            // Each change to true makes a fresh worker. On false, clearing
            // LengthAsByteWorkerProperty fires the worker's value-changed watch, which disposes it
            // or, while it waits on its window's Closed event, only unhooks its Loaded and
            // Unloaded handlers.
            if ((bool)e.NewValue)
            {
                // LengthAsByte プロパティに true が設定された場合 AttachedPropertyWorker のインスタンスを生成
                AttachedPropertyWorker.SetWorker<LengthAsBytePropertyWorker>(textBox, LengthAsByteWorkerProperty);
            }
            else
            {
                // LengthAsByte プロパティに false が設定された場合 AttachedPropertyWorker のインスタンスを削除
                textBox.SetValue(LengthAsByteWorkerProperty, null);
            }
        }

        #endregion
    }

}
