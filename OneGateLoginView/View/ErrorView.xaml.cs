/*
 * Code-behind for the error view; its constructor only builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneGateLoginView.View
{
    /// <summary>
    /// ErrorView.xaml の相互作用ロジック
    /// </summary>
    public partial class ErrorView : UserControl
    {
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
