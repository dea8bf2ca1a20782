/*
 * Dialog whose ServerWindowViewModel is given this window, the explorer page's view model and the
 * modify flag, and drives the window through IServerView. Window's own Close() satisfies
 * IServerView.Close, so only messages and the name mark are written here.
 */
using System.Windows;
using GridVisExplorer.ViewModel;
using zenmetixWPFBase.View;
using zenmetixWPFBase.ViewBase;

namespace GridVisExplorer.View
{
    public partial class ServerWindow : Window, IServerView
    {
        public ServerWindow(ExplorerPageViewModel explorerPageViewModel, bool modify)
        {
            InitializeComponent();
            this.LoadWhenShown(new ServerWindowViewModel(this, explorerPageViewModel, modify));
        }

        public void ShowErrorMessage(string title, string text)
        {
            ViewMessages.Show(this, title, text, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ServerNameValid(bool valid)
        {
            InvalidMark.Visibility = valid ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
