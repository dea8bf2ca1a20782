/*
 * Backs a dialog that asks for a polling interval: OK parses the typed text, reports the
 * validation outcome to the view and closes it with true only when the value is a positive
 * integer, while Cancel closes with false and leaves PollingInterval unchanged.
 */
using System.Windows.Input;
using GridVisExplorer.View;
using zenmetixWPFBase.ViewModelBase;
using zenmetixWPFBase.WPF;

namespace GridVisExplorer.ViewModel {
    public class PollingViewModel : ZenmetixPageZenmetixViewModel<IPollingView> {

        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Holds the last accepted interval; it is set only by a successful validation.
        /// </summary>
        public int PollingInterval { get; set; }
        public string PollingIntervalStr { get; set; }

        public PollingViewModel(IPollingView view) : base(view) {
            OkCommand = new DelegateCommand(OkCommandAction);
            CancelCommand = new DelegateCommand(CancelCommandAction);
        }

        private void CancelCommandAction(object obj) {
            View.Close(false);
        }

        private void OkCommandAction(object obj) {
            if (ValidateInterval()) {
                View.Close(true);
            }
        }

        /// <summary>
        /// Text such as "30" sets PollingInterval to 30. "0", "-5", empty or non-numeric text fails
        /// the check and keeps the previous value.
        /// </summary>
        private bool ValidateInterval() {
            var result = false;
            int interval;

            if (int.TryParse(PollingIntervalStr, out interval) && (interval > 0)) {
                PollingInterval = interval;
                result = true;
            }

            // The outcome is reported to the view on every OK click, whether validation passes or
            // fails.
            View.PollingIntervalValid(result);

            return result;
        }

        protected override bool LoadViewModel() {
            return true;
        }

        protected override bool UnloadViewModel() {
            return true;
        }
    }
}
