using System.Windows;
using System.Windows.Input;

namespace GridVisExplorer.View
{
    /// <summary>
    /// Shows the explorer page; while any of its jobs runs, the page is locked and the job's status is shown.
    /// </summary>
    public partial class MainWindow : Window, IMainView
    {
        private int mLocks__;

        public MainWindow()
        {
            InitializeComponent();
            PageFrame.Navigate(new ExplorerPage(this));
        }

        public string PageTitle
        {
            get => Title;
            set => Title = value;
        }

        public void LockUi(object sender, string statusText)
        {
            mLocks__++;
            StatusText.Text = statusText;
            PageFrame.IsEnabled = false;
            Cursor = Cursors.Wait;
        }

        public void UnLockUi(object sender)
        {
            if (mLocks__ > 0 && --mLocks__ > 0)
            {
                return;
            }
            StatusText.Text = "";
            PageFrame.IsEnabled = true;
            Cursor = null;
        }
    }
}
