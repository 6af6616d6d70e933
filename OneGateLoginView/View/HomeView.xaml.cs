/*
 * Code-behind for the home view; its constructor only builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneGateLoginView.View
{
    /// <summary>
    /// HomeView.xaml の相互作用ロジック
    /// </summary>
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
