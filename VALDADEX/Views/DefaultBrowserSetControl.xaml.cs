/*
 * Code-behind for a user control whose constructor does nothing but load its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALDADEX.Views
{
    public partial class DefaultBrowserSetControl : UserControl
    {
        public DefaultBrowserSetControl()
        {
            InitializeComponent();
        }
    }
}
