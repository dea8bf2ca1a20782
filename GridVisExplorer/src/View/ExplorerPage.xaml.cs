/*
 * Page that creates its ExplorerPageViewModel with itself and the main view, binds it and loads it
 * once shown, then serves the view model's requests for message boxes and dialogs, each owned by
 * the page's window.
 */
using System.Windows;
using System.Windows.Controls;
using GridVisExplorer.ViewModel;
using zenmetixWPFBase.View;
using zenmetixWPFBase.ViewBase;

namespace GridVisExplorer.View
{
    public partial class ExplorerPage : Page, IExplorerView
    {
        private readonly ExplorerPageViewModel mViewModel__;

        public ExplorerPage(IMainView mainView)
        {
            InitializeComponent();
            mViewModel__ = new ExplorerPageViewModel(this, mainView);
            this.LoadWhenShown(mViewModel__);
        }

        public void ShowErrorMessage(string title, string text)
        {
            ViewMessages.Show(this, title, text, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowInfoMessage(string title, string text)
        {
            ViewMessages.Show(this, title, text, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public MessageBoxResult ShowYesNoQuestionMessage(string title, string text)
        {
            return ViewMessages.Show(this, title, text, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public void ShowServerWindow(bool modify)
        {
            // The server window shares this page's view model, and ShowDialog blocks until it
            // closes.
            new ServerWindow(mViewModel__, modify) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        public bool ShowPollingWindow(out int pollingInSec)
        {
            var window = new PollingWindow { Owner = Window.GetWindow(this) };
            // A dialog closed without DialogResult being set returns false, which counts as
            // cancelled here.
            var result = window.ShowDialog() == true;
            // The interval is copied even on cancel, so callers must check the return value before
            // using it.
            pollingInSec = window.PollingInterval;
            return result;
        }
    }
}
