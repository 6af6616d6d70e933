/*
 * Code-behind for a view that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALDADEX.Views
{
    public partial class AboutControl : UserControl
    {
        public AboutControl()
        {
            InitializeComponent();
        }
    }
}
