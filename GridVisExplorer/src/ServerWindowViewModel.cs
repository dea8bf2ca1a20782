/*
 * Backs a dialog that either adds a new server entry or edits the one selected in
 * ExplorerPageViewModel. The choice is made by the modify flag given at construction. In edit mode
 * the constructor prefills name and URL from the selection. OK checks the name first, then the
 * address, and only if both pass calls ModifySelectedServer or AddServer and closes the view.
 * Cancel closes without touching the list.
 */
using System;
using System.Windows.Input;
using GridVisExplorer.View;
using zenmetixWPFBase.Localization;
using zenmetixWPFBase.ViewModelBase;
using zenmetixWPFBase.WPF;
using ZENMETIX.Toolbox.Data.Extensions;

namespace GridVisExplorer.ViewModel {
    public class ServerWindowViewModel : ZenmetixPageZenmetixViewModel<IServerView> {
        public string ServerName { get; set; }
        public string ServerUrl { get; set; }

        public bool ServerNameValid { get; set; }

        private readonly ExplorerPageViewModel mExplorerPageViewModel__;
        /// <summary>
        /// When true, the dialog edits the selected server; when false, it adds a new one.
        /// </summary>
        private readonly bool mModify__;

        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public ServerWindowViewModel(IServerView view, ExplorerPageViewModel explorerPageViewModel, bool modify) : base(view) {
            mExplorerPageViewModel__ = explorerPageViewModel;
            mModify__ = modify;

            // If nothing is selected in edit mode, the fields start unset and must be typed like a
            // new entry.
            if (modify && (mExplorerPageViewModel__.SelectedGridVisServer != null)) {
                ServerName = mExplorerPageViewModel__.SelectedGridVisServer.Name;
                ServerUrl = mExplorerPageViewModel__.SelectedGridVisServer.Url;
            }

            OkCommand = new DelegateCommand(OkCommandAction);
            CancelCommand = new DelegateCommand(CancelCommandAction);
        }

        private void CancelCommandAction(object obj) {
            View.Close();
        }

        private void OkCommandAction(object obj) {
            if (Validate()) {
                if (mModify__) {
                    // If the selection is cleared while the dialog is open, nothing is changed but
                    // the view still closes.
                    if (mExplorerPageViewModel__.SelectedGridVisServer != null) {
                        mExplorerPageViewModel__.ModifySelectedServer(ServerName, ServerUrl);
                    }
                }
                else {
                    mExplorerPageViewModel__.AddServer(ServerName, ServerUrl);
                }
                
                View.Close();
            }
        }

        private bool Validate() {
            // The && short-circuits: when the name fails, the address is neither checked nor
            // reported.
            return ValidateName() && ValidateAddress();
        }

        private bool ValidateName() {
            var result = true;

            if (ServerName.IsNullOrEmpty()) {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), ZenmetixLocalization.Instance.GetLanguage("MsgBoxServerNameError"));
                result = false;
            }
            else if (ServerName.IndexOf(":", StringComparison.Ordinal) != -1) {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), ZenmetixLocalization.Instance.GetLanguage("MsgBoxServerNameError"));
                result = false;
            }
            else {
                // The loop does not stop at the first match, so several entries with the same name
                // each show a duplicate message. Equals compares case-sensitively, so "a" and "A"
                // do not clash.
                foreach (var gridVisServer in mExplorerPageViewModel__.GridVisServers) {
                    // In edit mode the entry that has the selected server's name is skipped.
                    // Keeping the name "A" while editing "A" is then not a duplicate, but renaming
                    // it to an existing "B" is.
                    if ((mModify__) && (mExplorerPageViewModel__.SelectedGridVisServer != null) && mExplorerPageViewModel__.SelectedGridVisServer.Name.Equals(gridVisServer.Name)) {
                        continue;
                    }

                    if (gridVisServer.Name.Equals(ServerName)) {
                        View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), ZenmetixLocalization.Instance.GetLanguage("MsgBoxServerNameDup"));
                        result = false;
                    }
                }

                if (result) {
                    View.ServerNameValid(true);
                }
            }

            // This reports the final result even when the earlier call already did so.
            View.ServerNameValid(result);

            return result;
        }

        private bool ValidateAddress() {
            bool result = true;

            try {
                if (ServerUrl.IsNullOrEmpty()) {
                    View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), ZenmetixLocalization.Instance.GetLanguage("MsgBoxServerUrlError"));
                    result = false;
                }
                else {
                    Uri uriResult;
                    if (!Uri.TryCreate(ServerUrl, UriKind.Absolute, out uriResult)) {
                        View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), ZenmetixLocalization.Instance.GetLanguage("MsgBoxServerUrlInvalid"));
                        result = false;
                    }
                }
            }
            catch (Exception) {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), ZenmetixLocalization.Instance.GetLanguage("MsgBoxServerUrlError"));
                result = false;
            }

            // The address outcome goes through the same ServerNameValid call that the name check
            // uses.
            View.ServerNameValid(result);

            return result;
        }

        /// <summary>
        /// Load and unload have no work here and always report success.
        /// </summary>
        protected override bool LoadViewModel() {
            return true;
        }

        protected override bool UnloadViewModel() {
            return true;
        }
    }
}
