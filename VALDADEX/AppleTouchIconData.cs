/*
 * Holds an icon URL and its pixel size, parsed from a "WIDTHxHEIGHT" string, so "180x180" gives
 * 180 by 180, which X and Y read back.
 */
using System.Windows.Controls;
using System.Windows;
using Dragablz;
using System.Windows.Automation;
using System.Windows.Media;
using System.Numerics;
using Microsoft.Web.WebView2.Core;
using System.Windows.Threading;

namespace VALDADEX
{
    #region [■■■■■ データ加工用クラス ■■■■■]

    public class AppleTouchIconData
    {
        public string Url { get; set; }

        public System.Drawing.Size IconSize { get; set; }

        public int X { get { return IconSize.Width; } }

        public int Y { get { return IconSize.Height; } }

        public void SetSize(string strSize)
        {
            // Any string without an 'x', or one like "1x2x3" that splits into three parts, returns
            // early and leaves IconSize unchanged.
            if (string.IsNullOrEmpty(strSize) || !strSize.Contains("x")) { return; }
            var parts = strSize.Split(Sepa);
            if (parts.Length != 2) { return; }
            // If either part is not a valid integer, int.Parse throws and the empty catch swallows
            // it, so IconSize keeps its previous value.
            try { IconSize = new System.Drawing.Size(int.Parse(parts[0]), int.Parse(parts[1])); }
            catch { }
        }
        private char[] Sepa = { 'x' };
    }
    #endregion


}
