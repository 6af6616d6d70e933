/*
 * Shows the sandbox page. Once loaded, it runs the load command of its data context if that is a
 * SandboxViewModel. It answers each DialogMessage with a modal error box and invokes the message's
 * callback after the box is closed.
 */
using CommunityToolkit.Mvvm.Messaging;
using OneGateLoginView.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace OneGateLoginView.View
{
    /// <summary>
    /// SandBoxView.xaml の相互作用ロジック
    /// </summary>
    public partial class SandBoxView : UserControl, IRecipient<DialogMessage>
    {
        public SandBoxView()
        {
            InitializeComponent();

            Loaded += (s, e) => (DataContext as SandboxViewModel)?.LoadedCommand.Execute(null);

            WeakReferenceMessenger.Default.RegisterAll(this);
        }

        void IRecipient<DialogMessage>.Receive(DialogMessage message)
        {
            MessageBox.Show(message.Message, Properties.Resources.RcStrWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            message.Callback.Invoke();
        }
    }
}
