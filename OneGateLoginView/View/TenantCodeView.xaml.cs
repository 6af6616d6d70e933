/*
 * Code-behind for the tenant code view. It holds only a constructor, which calls
 * InitializeComponent to build the control from its XAML markup.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using OneGateLoginView.Services;
using System.Windows;
using System.Windows.Controls;

namespace OneGateLoginView.View
{
    /// <summary>
    /// TenantCodeView.xaml の相互作用ロジック
    /// </summary>
    public partial class TenantCodeView : UserControl
    {
        public TenantCodeView()
        {
            InitializeComponent();
        }

    }
}
