/*
 * Enforces a TextBox's MaxLength measured by SysUtil.GetByteLength instead of characters, on three
 * input paths: typed or IME text through PreviewTextInput, Paste through a command binding that
 * does the paste itself, and Enter in multi-line boxes through PreviewKeyDown. OnWorkerSet hooks
 * all three after Attach has stored the TextBox, and OnDispose removes the same three. The static
 * handlers read LengthAsByte from the sender on each event, so they stop limiting once the flag is
 * false even while hooked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VALDADEX
{
    internal class LengthAsBytePropertyWorker : AttachedPropertyWorker
    {
        #region メンバ変数

        /// <summary>
        /// Kept so OnDispose can remove the exact binding instance it added.
        /// </summary>
        private CommandBinding pasteCommandBinding_;

        #endregion


        protected override void OnWorkerSet()
        {
            // TextBoxBehavior creates this worker only for TextBox targets.
            TextBox textBox = this.AttachedElement as TextBox;

            // KeyDown イベントを内部で個別処理しているので Preview 版に
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;

            // A binding on the instance lets OnExecutePasted carry out Paste in place of the
            // TextBox's own paste, so pasted text can be trimmed to fit.
            this.pasteCommandBinding_ = new CommandBinding(ApplicationCommands.Paste,
                                                           OnExecutePasted, OnCanExecutePasted);
            textBox.CommandBindings.Add(this.pasteCommandBinding_);

            // テキスト変更前イベントを利用
            TextCompositionManager.AddPreviewTextInputHandler(textBox, OnPreviewTextInput);
        }


        protected override void OnDispose(bool disposing)
        {
            // A repeated Dispose stops here, so the handlers are removed only once.
            if (this.IsDisposed)
                return;

            if (disposing)
            {
                // Still set here because base.OnDispose clears AttachedElement, which is why the
                // base call comes last.
                TextBox textBox = this.AttachedElement as TextBox;

                // 先程登録したものも外しておく
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;

                if (this.pasteCommandBinding_ != null)
                {
                    textBox.CommandBindings.Remove(this.pasteCommandBinding_);
                    this.pasteCommandBinding_ = null;
                }

                // 登録を消しておかないと、吸着してしまう
                TextCompositionManager.RemovePreviewTextInputHandler(textBox, OnPreviewTextInput);
            }

            base.OnDispose(disposing);
        }

        /// <summary>
        /// PreviewTextInput イベントを発生させた場合にのみ呼ばれます。
        /// TextCompositionManager でテキスト変更前の文章を取り、変更するならバイト数チェック。
        /// 変更しないならそのまま通す。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">テキスト変更前</param>
        private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // The flag is read from the control, so a still-hooked worker does nothing once
            // LengthAsByte is false.
            if (!TextBoxBehavior.GetLengthAsByte(textbox))
                return;

            #region キーボードからの入力チェック

            // 現在のテキストのバイト数を取る（文字数でなくバイト数）
            var total = SysUtil.GetByteLength(textbox.Text);
            // A MaxLength of 0 means no limit, so both branches below require max > 0.
            var max = textbox.MaxLength;

            // キーボード入力で改行は存在し得ない
            var length = SysUtil.GetByteLength(e.Text);
            var src = textbox.Text;
            // 選択しているなら、余裕を見積もる（置換操作の場合があるので）
            var selectlength = SysUtil.GetByteLength(textbox.SelectedText);

            // 半角漢字などの処理
            var hcImeIsActivation = (InputMethod.Current.ImeState == InputMethodState.On);

            // MaxLengthを超えているか・超える場合はtextが書き換わっている
            if (hcImeIsActivation && max > 0 && total > max)
            {
                // With the IME on and the text already over the limit, the event is not cancelled;
                // instead e.Text.Length characters are removed around the caret.
                int idx = textbox.CaretIndex;

                // A caret equal to the input length is taken to mean the input sits at the start,
                // so that many leading characters are dropped and the caret goes to 0.
                if (idx == e.Text.Length)
                {
                    // ちょうどよい位置に挿入ができなかった場合は先頭から
                    textbox.Text = textbox.Text.Substring(e.Text.Length);
                    textbox.Select(0, 0);
                }
                else if (idx == textbox.Text.Length)
                {
                    // 末尾は切る位置を変更する
                    textbox.Text = textbox.Text.Substring(0, textbox.Text.Length - e.Text.Length);
                    // Caret at the end: the same count is cut from the tail and the caret placed
                    // after what remains.
                    textbox.Select(textbox.Text.Length, 0);
                }
                else
                {
                    // 切る位置を変更してみる
                    var cutIdx = textbox.Text.Substring(0, idx + 1).LastIndexOf(e.Text);
                    // Searches the text up to one past the caret for the last copy of the input
                    // and removes from there to the caret; e.g. Text "abXYc", caret 4, input "XY":
                    // the match is at 2, Text becomes "abc" and the caret goes to 2.
                    if (cutIdx >= 0)
                    {
                        // あった場合はそこを切る
                        textbox.Text
                            = textbox.Text.Substring(0, cutIdx) + textbox.Text.Substring(idx);
                        textbox.Select(cutIdx, 0);
                    }
                    else
                    {
                        // With no copy found, the text read at the start is assigned back.
                        textbox.Text = src;
                    }
                }
                // e.Handled stays false in the IME branch, so the input event keeps routing.
                return;

            }
            else if (!hcImeIsActivation && max > 0 && (total - selectlength + length) > max)
            {
                // EventRouteの解除
                e.Handled = true;

                // IME off: input is dropped when replacing the selection would pass the limit;
                // e.g. 8 bytes present, 2 selected and 3 typed gives 9, which passes at MaxLength
                // 10, while 5 typed gives 11 and is handled here.
                return;
            }

            #endregion
        }

        /// <summary>
        /// Paste が実行されるとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnExecutePasted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Without text on the clipboard the method returns and the box is left unchanged.
                if (!SysUtil.TryContainsTextFromClipboad(5))
                    return;

                TextBox textbox = sender as TextBox;

                string ptString = SysUtil.TryGetTextFromClipboad(5);
                string selectstr = textbox.SelectedText;

                var src = textbox.Text;
                var clip = Environment.NewLine;

                // An empty clipboard string clears the box only when all of its text is selected,
                // and with an empty box just marks the event handled; other cases continue with
                // the empty string.
                if (string.IsNullOrEmpty(ptString))
                {
                    if (string.IsNullOrEmpty(src))
                    {
                        e.Handled = true;
                        return;
                    }
                    else if (textbox.Text == selectstr)
                    {
                        textbox.Text = string.Empty;
                        return;
                    }
                }

                if (!textbox.AcceptsTab)
                {
                    // Boxes without AcceptsTab get each tab replaced by a space.
                    ptString = ptString.Replace("\t", " ");
                }
                if (!textbox.AcceptsReturn && ptString.Contains(clip))
                {
                    // Single-line boxes keep only the part before the first Environment.NewLine;
                    // if that part is empty, the empty-paste rules above apply again.
                    var cnt = ptString.IndexOf(clip);

                    ptString = ptString.Substring(0, cnt);
                    if (string.IsNullOrEmpty(ptString))
                    {
                        if (string.IsNullOrEmpty(src))
                        {
                            e.Handled = true;
                            return;
                        }
                        else if (textbox.Text == selectstr)
                        {
                            textbox.Text = string.Empty;
                            return;
                        }
                    }
                }

                if (TextBoxBehavior.GetLengthAsByte(textbox))
                {
                    // 貼り付けるが MaxLengthを超えている場合
                    long srcByte = SysUtil.GetByteLength(src);
                    long newByte = SysUtil.GetByteLength(ptString);
                    long selectByte = SysUtil.GetByteLength(selectstr);
                    if (textbox.MaxLength > 0 && srcByte + newByte - selectByte > textbox.MaxLength)
                    {
                        // Bytes still free once the selection is removed; e.g. MaxLength 10, 8
                        // bytes present and 2 selected give 4, so the paste is cut to 4 bytes, and
                        // a result of 0 or less pastes nothing.
                        long calc = textbox.MaxLength - srcByte + selectByte;
                        if (calc > 0)
                        {
                            ptString
                                = SysUtil.CutByteLength(ptString, calc);
                        }
                        else
                        {
                            ptString = string.Empty;
                        }
                    }
                }
                else
                {
                    // Character count mode: when there is no room left, nothing is pasted, as in the
                    // byte branch.
                    if (textbox.MaxLength > 0 && (textbox.Text.Length - selectstr.Length + ptString.Length) > textbox.MaxLength)
                    {
                        // Same budget in characters when the byte flag is off; e.g. MaxLength 5, 4
                        // characters with 1 selected leave 2.
                        int calc = (textbox.MaxLength - textbox.Text.Length + selectstr.Length);
                        if (calc > 0)
                        {
                            ptString = SysUtil.CutCharLength(ptString, calc);
                        }
                        else
                        {
                            ptString = string.Empty;
                        }
                    }
                }

                // 切り出したクリップボードの内容を貼り付ける
                string newStr = string.Empty;
                // The caret ends just after the pasted text, not at the end of the whole text.
                int idx = textbox.CaretIndex;
                if (String.IsNullOrEmpty(selectstr))
                {
                    // 選択範囲がないなら、キャレット位置に挿入
                    newStr = src.Insert(idx, ptString).ToString();
                    idx += ptString.Length;
                }
                else if (String.IsNullOrEmpty(ptString))
                {
                    // Nothing left to paste but a selection exists, so the selection is only
                    // deleted.
                    int start = textbox.SelectionStart;
                    newStr = src.Remove(start, selectstr.Length);
                }
                else
                {
                    // 選択範囲があるなら、そこを置き換え
                    int start = textbox.SelectionStart;
                    // Removal comes before insertion at the same start, so the selection is
                    // replaced in place.
                    newStr = src.Remove(start, selectstr.Length).Insert(start, ptString);
                    idx = start + ptString.Length;
                }

                // テキスト反映
                textbox.Text = newStr;
                // カレット位置をテキストの末尾に移動させる
                textbox.CaretIndex = idx;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                //クリップボードにまだ許可されていない形式のデータが入っている場合エラーが発生する
                // System.Runtime.InteropServices.COMExceptionが発生したら無視する
            }

        }

        /// <summary>
        /// Paste の実行可否を判定します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnCanExecutePasted(object sender, CanExecuteRoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // Paste is offered only with clipboard text in an editable, enabled, visible box;
            // marking the query handled stops it from routing on to other CanExecute handlers.
            e.CanExecute = SysUtil.TryContainsTextFromClipboad(5)
                           && !textBox.IsReadOnly
                           && textBox.IsEnabled
                           && textBox.Visibility == Visibility.Visible;

            e.Handled = true;
        }

        /// <summary>
        /// PreviewKeyDown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            // 改行ありで Enter Key押下
            if (!textbox.AcceptsReturn || ((e.Key != Key.Return) && (e.Key != Key.Return)))
            {
                // Only Enter in a box that accepts returns is limited; every other key passes.
                return;
            }

            // アタッチされていない場合終了
            if (!TextBoxBehavior.GetLengthAsByte(textbox))
                return;

            // 最大バイト数確認

            int maxLen = textbox.MaxLength;
            // MaxLength 0 leaves Enter unrestricted; otherwise Enter is blocked when the current
            // byte count plus Environment.NewLine.Length exceeds it, e.g. 9 bytes plus 2 gives 11,
            // over a limit of 10.
            if (maxLen <= 0)
            {
                return;
            }

            // 文字列の長さはバイト数で確認する
            long len = SysUtil.GetByteLength(textbox.Text);

            // 改行が入る事で指定したバイト数を超える場合は入力を打ち切る
            if (maxLen > 0 && ((len + Environment.NewLine.Length) > maxLen))
            {
                // すぐに処理を終わらせる必要があったのでHandledをTrueにする
                e.Handled = true;
            }
        }
    }
}
