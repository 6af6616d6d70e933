using System;
using System.Windows;

namespace VALDADEX.Behviour
{
    /// <summary>
    /// Values are distinct bits so buttons can be combined, for example Maximize | Minimize = 3;
    /// None must stay 0.
    /// </summary>
    [Flags]
    public enum ControlBoxes
    {

        /// <summary>
        /// なし
        /// </summary>
        None = 0,
        /// <summary>
        /// 最大化ボタン
        /// </summary>
        Maximize = 1,

        /// <summary>
        /// 最小化ボタン
        /// </summary>
        Minimize = 2,

        /// <summary>
        /// 閉じるボタン
        /// </summary>
        Control = 4,

    }
}
