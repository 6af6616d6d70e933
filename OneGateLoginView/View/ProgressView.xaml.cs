/*
 * Code-behind for the progress view; its constructor only builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneGateLoginView.View
{
    /// <summary>
    /// ProgressView.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
