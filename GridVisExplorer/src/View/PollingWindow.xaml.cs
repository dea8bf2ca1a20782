/*
 * Dialog whose PollingViewModel holds and checks the interval. The view model ends it through
 * Close, where setting DialogResult closes a window opened with ShowDialog and makes that call
 * return the result.
 */
using System.Windows;
using GridVisExplorer.ViewModel;
using zenmetixWPFBase.View;

namespace GridVisExplorer.View
{
    public partial class PollingWindow : Window, IPollingView
    {
        private readonly PollingViewModel mViewModel__;

        public PollingWindow()
        {
            InitializeComponent();
            mViewModel__ = new PollingViewModel(this);
            this.LoadWhenShown(mViewModel__);
        }

        /// <summary>
        /// Read by the owner after ShowDialog has returned.
        /// </summary>
        public int PollingInterval => mViewModel__.PollingInterval;

        public void Close(bool result)
        {
            DialogResult = result;
        }

        public void PollingIntervalValid(bool valid)
        {
            InvalidMark.Visibility = valid ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
