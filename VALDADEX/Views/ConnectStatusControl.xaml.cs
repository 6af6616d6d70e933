/*
 * Code-behind for a user control; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALDADEX.Views
{
    public partial class ConnectStatusControl : UserControl
    {
        public ConnectStatusControl()
        {
            InitializeComponent();
        }
    }
}
