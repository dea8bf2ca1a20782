/*
 * Drives a page that lists configured servers, scans the selected one over HTTP for its projects,
 * devices and values, and stores chosen values as datapoint entries in a semicolon-separated file.
 * Two trees are kept for the selected server: an online tree filled by the scan, and a stored tree
 * rebuilt from the flat datapoint list. Each tree is shown only through a filtered, cloned copy
 * produced by the shared FilterDoWork. Commands ask the user to confirm, lock the main view and
 * run their work on a BackgroundWorker; the completion handler unlocks the view and starts the
 * next step, usually a rebuild or a refilter. Check states set on the filtered copies decide which
 * nodes are added, deleted or given a new polling interval.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GridVisExplorer.View;
using GridVisExplorer.ViewModel.Data;
using Newtonsoft.Json;
using ZENMETIX.Toolbox.BMS;
using ZENMETIX.Toolbox.Config;
using ZENMETIX.Toolbox.Data.Extensions;
using nxaPlugin.GridVis.Data;
using zenmetixWPFBase.Localization;
using zenmetixWPFBase.View;
using zenmetixWPFBase.ViewBase;
using zenmetixWPFBase.ViewModelBase;
using zenmetixWPFBase.WPF;

namespace GridVisExplorer.ViewModel
{
    /// <summary>
    /// class ExplorerPageViewModel
    /// </summary>
    public class ExplorerPageViewModel : ZenmetixPageZenmetixViewModel<IExplorerView>
    {
        #region Members

        /// <summary>
        /// Main window used for the page title and for LockUi/UnLockUi around background jobs; each
        /// LockUi call in this class is paired with UnLockUi in the matching completion handler.
        /// </summary>
        private readonly IMainView mMainView__;
        /// <summary>
        /// Backing field of UiEnabled; set to true in the constructor and otherwise changed only
        /// through the property.
        /// </summary>
        private bool mUiEnabled__;

        /// <summary>
        /// Listed servers: those loaded with Enabled state plus any added through AddServer. This
        /// is the list the user picks from.
        /// </summary>
        private ObservableCollection<GridVisServer> mGridVisServers__;
        /// <summary>
        /// Servers loaded with any other state. They are never shown, but SaveServers appends them
        /// after the listed ones, so rewriting the file keeps them.
        /// </summary>
        private readonly List<GridVisServer> mOtherServers__ = new List<GridVisServer>();
        /// <summary>
        /// Current server. Its Name selects which stored datapoints form the tree, and its Url is
        /// the base of every scan request.
        /// </summary>
        private GridVisServer mSelectedGridVisServer__;

        /// <summary>
        /// Complete online tree from the last scan of the selected server; never bound directly,
        /// only used as the source for the online filter.
        /// </summary>
        private readonly ObservableCollection<GridVisProject> mOnlineProjects__;
        /// <summary>
        /// Filtered clone of the online tree that the view binds through OnlineProjects; its check
        /// states choose what AddDatapointsDoWork stores. Each filter run replaces it with a new
        /// collection.
        /// </summary>
        private ObservableCollection<GridVisProject> mFilteredOnlineProjects__;

        /// <summary>
        /// Flat list of stored datapoint entries for all servers, mirrored in the datapoint file.
        /// This is the persistent state: trees are rebuilt from it, and every change ends in
        /// SaveDatapoints writing the whole list.
        /// </summary>
        private readonly List<GridVisDatapoint> mBmsDatapoints__;
        /// <summary>
        /// Stored tree for the selected server, built from mBmsDatapoints__ and extended by
        /// AddDatapointsDoWork; source for the stored-side filter.
        /// </summary>
        private readonly ObservableCollection<GridVisProject> mBmsProjects__;
        /// <summary>
        /// Filtered clone of the stored tree, bound through BmsProjects; its check states drive
        /// deletion and polling changes.
        /// </summary>
        private ObservableCollection<GridVisProject> mFilteredBmsProjects__;

        private ICommand mAddServerCommand__;
        private ICommand mModifyServerCommand__;
        private ICommand mDeleteServerCommand__;
        private ICommand mDeleteBmsCommand__;
        private ICommand mScanCommand__;
        private ICommand mFilterOnlineCommand__;
        private ICommand mFilterBmsCommand__;
        private string mOnlineProjectFilter__;
        private string mOnlineDeviceFilter__;
        private string mOnlineValuetypeFilter__;
        private string mBmsProjectFilter__;
        private string mBmsDeviceFilter__;
        private string mBmsValuetypeFilter__;
        private ICommand mAddDatapointsCommand__;
        private ICommand mFilterBmsEnterKeyCommand__;
        private ICommand mFilterOnlineEnterKeyCommand__;
        private ICommand mChangePollingBmsCommand__;

        /// <summary>
        /// Per-device cap on values copied into a filter result. With 700 matching values on one
        /// device, the first 500 are copied, the loop stops at the next child and TooMuch is set. A
        /// device with exactly 500 children, all matching, fills to 500 without setting it.
        /// </summary>
        private const int cMaxElements__ = 500;

        #endregion

        #region Interface

        /// <summary>
        /// Replacing the collection notifies bindings; the constructor assigns it once and
        /// LoadServers refills it in place.
        /// </summary>
        public ObservableCollection<GridVisServer> GridVisServers
        {
            get => mGridVisServers__;
            set
            {
                mGridVisServers__ = value;
                OnPropertyChanged();
            }
        }

        public GridVisServer SelectedGridVisServer
        {
            get => mSelectedGridVisServer__;
            set
            {
                // The field is set before ConvertDatapointsToProjects starts its worker, because
                // that worker reads SelectedGridVisServer to pick the entries to show.
                mSelectedGridVisServer__ = value;
                ConvertDatapointsToProjects();
                // Online results belong to the previous server, so both online collections are
                // emptied. Assigning the same server again still runs all of this, which
                // ModifySelectedServer relies on to rebuild after a rename.
                mOnlineProjects__.Clear();
                mFilteredOnlineProjects__.Clear();
                OnPropertyChanged();
            }
        }

        public ObservableCollection<GridVisProject> OnlineProjects
        {
            // Returns the filtered copy, not the full scan result; FilterOnlineCompleted swaps in
            // a new collection through the setter so the binding sees the change.
            get => mFilteredOnlineProjects__;
            set
            {
                mFilteredOnlineProjects__ = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<GridVisProject> BmsProjects
        {
            // Same pattern as OnlineProjects, for the stored tree; FilterBmsCompleted replaces the
            // collection.
            get => mFilteredBmsProjects__;
            set
            {
                mFilteredBmsProjects__ = value;
                OnPropertyChanged();
            }
        }

        public string OnlineProjectFilter
        {
            // The six filter strings only store text and notify. Nothing is refiltered until a
            // filter command runs, and that command reads them when it starts.
            get => mOnlineProjectFilter__;
            set
            {
                mOnlineProjectFilter__ = value;
                OnPropertyChanged();
            }
        }

        public string OnlineDeviceFilter
        {
            get => mOnlineDeviceFilter__;
            set
            {
                mOnlineDeviceFilter__ = value;
                OnPropertyChanged();
            }
        }

        public string OnlineValuetypeFilter
        {
            get => mOnlineValuetypeFilter__;
            set
            {
                mOnlineValuetypeFilter__ = value;
                OnPropertyChanged();
            }
        }

        public string BmsProjectFilter
        {
            get => mBmsProjectFilter__;
            set
            {
                mBmsProjectFilter__ = value;
                OnPropertyChanged();
            }
        }

        public string BmsDeviceFilter
        {
            get => mBmsDeviceFilter__;
            set
            {
                mBmsDeviceFilter__ = value;
                OnPropertyChanged();
            }
        }

        public string BmsValuetypeFilter
        {
            get => mBmsValuetypeFilter__;
            set
            {
                mBmsValuetypeFilter__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddServerCommand
        {
            // Command properties are assigned once in the constructor; their setters notify so
            // bindings pick up the instances.
            get => mAddServerCommand__;
            set
            {
                mAddServerCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand ModifyServerCommand
        {
            get => mModifyServerCommand__;
            set
            {
                mModifyServerCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand DeleteServerCommand
        {
            get => mDeleteServerCommand__;
            set
            {
                mDeleteServerCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand DeleteBmsCommand
        {
            get => mDeleteBmsCommand__;
            set
            {
                mDeleteBmsCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand ChangePollingBmsCommand
        {
            get => mChangePollingBmsCommand__;
            set
            {
                mChangePollingBmsCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand FilterOnlineCommand
        {
            get => mFilterOnlineCommand__;
            set
            {
                mFilterOnlineCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand FilterOnlineEnterKeyCommand
        {
            get => mFilterOnlineEnterKeyCommand__;
            set
            {
                mFilterOnlineEnterKeyCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand FilterBmsCommand
        {
            get => mFilterBmsCommand__;
            set
            {
                mFilterBmsCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand FilterBmsEnterKeyCommand
        {
            get => mFilterBmsEnterKeyCommand__;
            set
            {
                mFilterBmsEnterKeyCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand ScanCommand
        {
            get => mScanCommand__;
            set
            {
                mScanCommand__ = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddDatapointsCommand
        {
            get => mAddDatapointsCommand__;
            set
            {
                mAddDatapointsCommand__ = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="view"></param>
        /// <param name="mainView"></param>
        public ExplorerPageViewModel(
            IExplorerView view,
            IMainView mainView) : base(view)
        {
            // Collections are created before anything can select a server, because the
            // SelectedGridVisServer setter clears the online collections and the converters fill
            // mBmsProjects__.
            GridVisServers = new ObservableCollection<GridVisServer>();
            mOnlineProjects__ = new ObservableCollection<GridVisProject>();
            mFilteredOnlineProjects__ = new ObservableCollection<GridVisProject>();
            mBmsDatapoints__ = new List<GridVisDatapoint>();
            mBmsProjects__ = new ObservableCollection<GridVisProject>();
            mFilteredBmsProjects__ = new ObservableCollection<GridVisProject>();

            // Each command wraps one action below; the Enter-key variants call the same filter
            // actions as the button commands.
            AddServerCommand = new DelegateCommand(AddServerCommandAction);
            ModifyServerCommand = new DelegateCommand(ModifyServerCommandAction);
            DeleteServerCommand = new DelegateCommand(DeleteServerCommandAction);
            DeleteBmsCommand = new DelegateCommand(DeleteBmsCommandAction);
            ChangePollingBmsCommand = new DelegateCommand(ChangePollingBmsCommandAction);
            ScanCommand = new DelegateCommand(ScanCommandAction);
            AddDatapointsCommand = new DelegateCommand(AddDatapointsCommandAction);
            FilterOnlineCommand = new DelegateCommand(FilterOnlineCommandAction);
            FilterOnlineEnterKeyCommand = new DelegateCommand(FilterOnlineEnterKeyCommandAction);
            FilterBmsCommand = new DelegateCommand(FilterBmsCommandAction);
            FilterBmsEnterKeyCommand = new DelegateCommand(FilterBmsEnterKeyCommandAction);

            mMainView__ = mainView;
            mUiEnabled__ = true;

            // When the loaded event arrives, the first listed server is selected, which triggers
            // the first build of the stored tree.
            ViewModelLoaded += OnViewModelLoaded;
            mainView.PageTitle = ZenmetixLocalization.Instance.GetLanguage("PageTitle");
        }
        #endregion

        #region Private methods/Event handlers

        /// <summary>
        /// OnViewModelLoaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnViewModelLoaded(
            object sender, 
            EventArgs e)
        {
            // With no servers loaded, nothing is selected, so both trees stay empty until a server
            // is added.
            if (GridVisServers.Count > 0)
            {
                SelectedGridVisServer = GridVisServers[0];
            }
        }

        /// <summary>
        /// LoadViewModel
        /// </summary>
        /// <returns></returns>
        protected override bool LoadViewModel()
        {
            // Servers and datapoints are read from their files here. The stored tree is built
            // later, when a server is selected, and reads mBmsDatapoints__ at that point, so
            // entries must already be loaded by then. Both loaders catch and show their own
            // exceptions, so this returns true even after a read error.
            LoadServers();
            LoadDatapoints();
            return true;
        }

        /// <summary>
        /// UnloadViewModel
        /// </summary>
        /// <returns></returns>
        protected override bool UnloadViewModel()
        {
            // Nothing held here needs releasing; the files are written at each change, not on
            // unload.
            return true;
        }

        public bool UiEnabled
        {
            get => mUiEnabled__;
            set
            {
                mUiEnabled__ = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ICommand Actions

        /// <summary>
        /// AddServerCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void AddServerCommandAction(object o)
        {
            // false opens the server window for a new entry; ModifyServerCommandAction passes true
            // for editing the selection.
            View.ShowServerWindow(false);
        }

        /// <summary>
        /// ModifyServerCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void ModifyServerCommandAction(object o)
        {
            // Editing needs a selection, as ModifySelectedServer reads SelectedGridVisServer
            // directly.
            if (SelectedGridVisServer == null)
            {
                return;
            }

            View.ShowServerWindow(true);
        }

        /// <summary>
        /// DeleteBmsCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void DeleteBmsCommandAction(object o)
        {
            if (View.ShowYesNoQuestionMessage(ZenmetixLocalization.Instance.GetLanguage("TitleDeleteDatapoints"),
                ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeleteDatapoints")) != MessageBoxResult.Yes)
            {
                return;
            }

            // Removal runs on a worker. DeleteBmsCompleted unlocks, reports any exception raised
            // by the work and rebuilds the tree from the changed list.
            mMainView__.LockUi(this, ZenmetixLocalization.Instance.GetLanguage("StatusDelete")); 
            var bw = new BackgroundWorker();
            bw.DoWork += DeleteBmsDoWork;
            bw.RunWorkerCompleted += DeleteBmsCompleted;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// DeleteBmsCompleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteBmsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mMainView__.UnLockUi(this);
            // The rebuild runs whether or not the work failed, so the tree always reflects what
            // mBmsDatapoints__ holds afterwards.
            if (e.Error != null)
            {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), e.Error.Message);
            }
            ConvertDatapointsToProjects();
        }

        /// <summary>
        /// DeleteBmsDoWork.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteBmsDoWork(object sender, DoWorkEventArgs e)
        {
            // Walks the filtered stored tree top-down using three-state checks. True removes every
            // entry under that node and skips its children; null (partly checked) or false
            // descends to look for checked children.
            foreach (var projectItem in mFilteredBmsProjects__)
            {
                if (projectItem.IsChecked.HasValue)
                {
                    if (projectItem.IsChecked.Value)
                    {
                        // Matches by server and project only, so entries of that project that are
                        // hidden by the current filters or not enabled are removed as well.
                        mBmsDatapoints__.RemoveAll(x => x.ServerName == projectItem.ServerName && x.ProjectName == projectItem.Name);
                        continue;
                    }
                }

                foreach (var deviceItem in projectItem.Children)
                {
                    if (deviceItem.IsChecked.HasValue)
                    {
                        if (deviceItem.IsChecked.Value)
                        {
                            // Device keys are compared as the text of DeviceId; for example,
                            // DeviceId 12 matches key "12".
                            mBmsDatapoints__.RemoveAll(x => x.ServerName == projectItem.ServerName && x.ProjectName == projectItem.Name &&
                                                       x.DeviceId.ToString() == deviceItem.Key);
                            continue;
                        }
                    }

                    foreach (var datapoint in deviceItem.Children)
                    {
                        if (datapoint.IsChecked.HasValue)
                        {
                            if (datapoint.IsChecked.Value)
                            {
                                // A value node's key is Value and Type joined by a dot, so an
                                // entry with Value "Power" and Type "Avg" matches key "Power.Avg".
                                mBmsDatapoints__.RemoveAll(x => x.ServerName == projectItem.ServerName 
                                              && x.ProjectName == projectItem.Name 
                                              && x.DeviceId.ToString() == deviceItem.Key
                                              && x.Value + "." + x.Type == datapoint.Key);
                            }
                        }
                    }
                }
            }
            
            // The whole list is written once, after all removals.
            SaveDatapoints();
        }

        /// <summary>
        /// DeleteServerCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void DeleteServerCommandAction(object o)
        {
            if (SelectedGridVisServer == null)
            {
                return;
            }

            if (View.ShowYesNoQuestionMessage(ZenmetixLocalization.Instance.GetLanguage("TitleDeleteServers"),
                    ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeleteServers")) == MessageBoxResult.Yes)
            {
                // First remove all bms datapoints of selected server
                mBmsDatapoints__.RemoveAll(x => x.ServerName == SelectedGridVisServer.Name);
                // Datapoints are removed and saved before the server leaves the list, while
                // SelectedGridVisServer still names it for the RemoveAll test.
                SaveDatapoints();

                // Now remove selected server
                GridVisServers.Remove(SelectedGridVisServer);
                // The saved file then holds the remaining listed servers followed by
                // mOtherServers__.
                SaveServers();

                // Only the filtered online copy is cleared here; mOnlineProjects__ is emptied by
                // the next scan or selection change.
                OnlineProjects.Clear();
            }
        }

        /// <summary>
        /// ScanCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void ScanCommandAction(object o)
        {
            if (SelectedGridVisServer == null)
            {
                return;
            }

            // ScannerCompleted unlocks and then starts the online filter, which builds the shown
            // copy from what the scan collected.
            mMainView__.LockUi(this, ZenmetixLocalization.Instance.GetLanguage("StatusScan"));
            var bw = new BackgroundWorker();
            bw.DoWork += ScannerDoWork;
            bw.RunWorkerCompleted += ScannerCompleted;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// ScannerCompleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScannerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mMainView__.UnLockUi(this);
            // Filtering runs even when the scan reported errors, so results collected before a
            // failure are still shown.
            FilterOnlineCommandAction(null);
        }

        /// <summary>
        /// ScannerDoWork.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScannerDoWork(object sender, DoWorkEventArgs e)
        {
            // The previous scan result is dropped first, so a failed scan leaves an empty or
            // partial tree rather than the old server data.
            mOnlineProjects__.Clear();
            try
            {
                // A trailing slash on the stored Url is removed before the path is appended, so a
                // Url that ends in a slash and one that does not produce the same request path.
                var url = SelectedGridVisServer.Url.RemoveEndIfPresent("/") + "/rest/1/projects/.json";
                var request = WebRequest.CreateHttp(url);
                request.Timeout = 5000; // 5 seconds timeout
                var response = (HttpWebResponse) request.GetResponse();
                // GetResponse throws WebException for error statuses, which is handled below; this
                // test covers any other response that is not 200.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), 
                                          ZenmetixLocalization.Instance.GetLanguage("MsgBoxProjectReadError") + ZenmetixLocalization.Instance.GetLanguage("MsgBoxHttpError") + response.StatusCode);
                    return;
                }

                var responseStream = response.GetResponseStream();
                if (responseStream != null)
                {
                    // The body is read in full before parsing so the raw text can be shown if
                    // parsing fails or yields nothing.
                    string responseJson;
                    using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        responseJson = reader.ReadToEnd();
                    }

                    try
                    {
                        var projects = JsonConvert.DeserializeObject<GridVisProjects>(responseJson);

                        // A missing or empty project list counts as a read error and ends the
                        // scan.
                        if (projects?.Projects == null || projects.Projects.Count == 0)
                        {
                            View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                ZenmetixLocalization.Instance.GetLanguage("MsgBoxProjectReadError") + ZenmetixLocalization.Instance.GetLanguage("MsgBoxJsonParseError") + responseJson);
                            return;
                        }

                        // Each project is tagged with the selected server's name and added before
                        // its devices are fetched. The number of requests grows with the tree: two
                        // projects with three devices each cost 1 + 2 + 6 = 9 requests.
                        foreach (var project in projects.Projects)
                        {
                            project.ServerName = SelectedGridVisServer.Name;
                            mOnlineProjects__.Add(project);
                            
                            ScanDevices(project);
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while parsing or adding projects ends the scan with the
                        // raw body in the message; projects already added stay in the tree.
                        View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                            ZenmetixLocalization.Instance.GetLanguage("MsgBoxProjectReadError") + ZenmetixLocalization.Instance.GetLanguage("MsgBoxJsonParseError") + responseJson);
                    }
                }
            }
            catch (WebException ex)
            {
                // Connection failures and timeouts land here; the exception is appended in its
                // string form, so the full text is shown.
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                      ZenmetixLocalization.Instance.GetLanguage("MsgBoxProjectReadError") + ex);
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                      ZenmetixLocalization.Instance.GetLanguage("MsgBoxProjectReadError") + ex);
            }
        }

        /// <summary>
        /// AddDatapointsCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void AddDatapointsCommandAction(object o)
        {
            // Only the filtered copy is walked, so values hidden by the current online filters are
            // never stored; with an empty copy there is nothing to do.
            if (mFilteredOnlineProjects__.Count == 0)
            {
                return;
            }

            // The polling window supplies one interval in seconds for every value stored in this
            // run; cancelling the window ends the command.
            if (!View.ShowPollingWindow(out int pollingInSec))
            {
                return;
            }

            if (View.ShowYesNoQuestionMessage(ZenmetixLocalization.Instance.GetLanguage("TitleSaveDatapoint"),
                ZenmetixLocalization.Instance.GetLanguage("MsgBoxSaveDatapoint")) != MessageBoxResult.Yes)
            {
                return;
            }

            mMainView__.LockUi(this, ZenmetixLocalization.Instance.GetLanguage("StatusAddDatapoints"));
            var bw = new BackgroundWorker();
            bw.DoWork += AddDatapointsDoWork;
            bw.RunWorkerCompleted += AddDatapointsCompleted;
            // The interval travels as the worker argument and is unboxed in AddDatapointsDoWork.
            bw.RunWorkerAsync(pollingInSec);
        }

        /// <summary>
        /// AddDatapointsCompleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddDatapointsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stored-side filters are cleared before ConvertProjectsToDatapoints, whose completion
            // refilters with these values, so the newly added values are not hidden by old filter
            // text.
            BmsProjectFilter = "";
            BmsDeviceFilter = "";
            BmsValuetypeFilter = "";

            mMainView__.UnLockUi(this);
            // Writes the merged stored tree into mBmsDatapoints__ and saves it; its completion
            // refilters the stored tree.
            ConvertProjectsToDatapoints();
        }

        /// <summary>
        /// AddDatapointsDoWork.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddDatapointsDoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is always the int passed by AddDatapointsCommandAction; the test only
            // unboxes it.
            if (!(e.Argument is int pollingInSec))
            {
                return;
            }

            // Nodes whose check is false are skipped with their subtree. True and null (partly
            // checked) nodes go on, so a partly checked project or device contributes only
            // descendants not marked false.
            foreach (var projectItem in mFilteredOnlineProjects__)
            {
                if (projectItem.IsChecked.HasValue)
                {
                    if (!projectItem.IsChecked.Value)
                    {
                        continue;
                    }
                }

                // Nodes are merged by Key at each level: an existing stored node is updated from
                // the online one, otherwise a clone is inserted. Adding the same project again
                // therefore does not duplicate it.
                var project = mBmsProjects__.FirstOrDefault(x => x.Key == projectItem.Key);

                if (project == null)
                {
                    project = projectItem.Clone() as GridVisProject;
                    if (project != null)
                    {
                        mBmsProjects__.Add(project);
                    }
                }
                else
                {
                    project.Update(projectItem);
                }

                if (project != null)
                {
                    foreach (var deviceItem in projectItem.Children)
                    {
                        if (deviceItem.IsChecked.HasValue)
                        {
                            if (!deviceItem.IsChecked.Value)
                            {
                                continue;
                            }
                        }

                        var device = project.Children.FirstOrDefault(x => x.Key == deviceItem.Key);

                        if (device == null)
                        {
                            // New device clones are linked to their stored project through Parent
                            // as they are added.
                            device = deviceItem.Clone() as GridVisDevice;
                            if (device != null)
                            {
                                device.Parent = project;
                                project.Children.Add(device);
                            }
                        }
                        else
                        {
                            device.Update(deviceItem);
                        }

                        if (device != null)
                        {
                            foreach (var datapoint in deviceItem.Children)
                            {
                                if (datapoint.IsChecked.HasValue)
                                {
                                    if (!datapoint.IsChecked.Value)
                                    {
                                        continue;
                                    }
                                }

                                var datapointItem = device.Children.FirstOrDefault(x => x.Key == datapoint.Key);

                                if (datapointItem == null)
                                {
                                    // New values are cloned in only if the clone is a
                                    // GridVisValue, and they take the chosen polling interval.
                                    if (datapoint.Clone() is GridVisValue newDatapoint)
                                    {
                                        newDatapoint.PollingInterval = pollingInSec;
                                        datapointItem = newDatapoint;
                                        datapointItem.Parent = device;
                                        device.Children.Add(datapointItem);
                                    }
                                }
                                else
                                {
                                    // An existing value is refreshed from the online one, and its
                                    // polling interval is replaced by the new choice.
                                    datapointItem.Update(datapoint);
                                    if (datapointItem is GridVisValue item) item.PollingInterval = pollingInSec;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ScanDevices.
        /// </summary>
        /// <param name="project"></param>
        private void ScanDevices(
            GridVisProject project)
        {
            try
            {
                // Devices of one project are requested by its Name under the projects path.
                var url = SelectedGridVisServer.Url.RemoveEndIfPresent("/") + "/rest/1/projects/" + project.Name + "/devices/.json";
                var request = WebRequest.CreateHttp(url);
                request.Timeout = 5000; // 5 seconds timeout
                var response = (HttpWebResponse)request.GetResponse();
                // As in ScannerDoWork, this is reached only by a non-200 response that did not
                // throw; it ends the device scan for this project only.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                          ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ZenmetixLocalization.Instance.GetLanguage("MsgBoxHttpError") + response.StatusCode);
                    return;
                }

                var responseStream = response.GetResponseStream();
                if (responseStream != null)
                {
                    string responseJson;
                    using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        responseJson = reader.ReadToEnd();
                    }

                    try
                    {
                        var devices = JsonConvert.DeserializeObject<GridVisDevices>(responseJson);

                        // Unlike an empty value list in ScanValues, an empty device list is
                        // reported as an error.
                        if (devices?.Devices == null || devices.Devices.Count == 0)
                        {
                            View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ZenmetixLocalization.Instance.GetLanguage("MsgBoxJsonParseError") + responseJson);
                            return;
                        }

                        foreach (var device in devices.Devices)
                        {
                            // Parent is set before ScanValues runs, because ScanValues builds its
                            // URL from device.Parent.Key.
                            device.Parent = project;
                            project.Children.Add(device);
                            ScanValues(device);
                        }
                    }
                    catch (Exception)
                    {
                        // Errors are caught inside this method, so ScannerDoWork goes on with the
                        // next project.
                        View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                            ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ZenmetixLocalization.Instance.GetLanguage("MsgBoxJsonParseError") + responseJson);
                    }
                }
            }
            catch (WebException ex)
            {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                      ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ex);
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                      ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ex);
            }
        }

        /// <summary>
        /// ScanValues.
        /// </summary>
        /// <param name="device"></param>
        private void ScanValues(
            GridVisDevice device)
        {
            try
            {
                // The URL takes the project's Key through Parent and the device's DeviceId.
                var url = SelectedGridVisServer.Url.RemoveEndIfPresent("/") + $"/rest/1/projects/{device.Parent.Key}/devices/{device.DeviceId}/online/values/.json";
                var request = WebRequest.CreateHttp(url);
                request.Timeout = 5000; // 5 seconds timeout
                var response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                          ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ZenmetixLocalization.Instance.GetLanguage("MsgBoxHttpError") + response.StatusCode);
                    return;
                }

                var responseStream = response.GetResponseStream();
                if (responseStream != null)
                {
                    string responseJson;
                    using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        responseJson = reader.ReadToEnd();
                    }

                    try
                    {
                        var values = JsonConvert.DeserializeObject<GridVisValues>(responseJson);

                        // A device with no values is left empty without a message.
                        if (values?.Values == null || values.Values.Count == 0)
                        {
                            return;
                        }

                        foreach (var value in values.Values)
                        {
                            // Values are linked to their device and appended in response order.
                            value.Parent = device;
                            device.Children.Add(value);
                        }
                    }
                    catch (Exception)
                    {
                        View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                            ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ZenmetixLocalization.Instance.GetLanguage("MsgBoxJsonParseError") + responseJson);
                    }
                }
            }
            catch (WebException ex)
            {
                // Failures are reported per device, so one unreachable device does not stop the
                // rest of the scan.
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                      ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ex);
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"),
                                      ZenmetixLocalization.Instance.GetLanguage("MsgBoxDeviceReadError") + ex);
            }
        }

        /// <summary>
        /// ChangePollingBmsCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void ChangePollingBmsCommandAction(object o)
        {
            // One interval applies to every checked value in the filtered stored tree.
            if (!View.ShowPollingWindow(out int pollingInSec))
            {
                return;
            }

            if (View.ShowYesNoQuestionMessage(ZenmetixLocalization.Instance.GetLanguage("TitlePolling"),
                ZenmetixLocalization.Instance.GetLanguage("MsgBoxSavePolling")) != MessageBoxResult.Yes)
            {
                return;
            }

            mMainView__.LockUi(this, ZenmetixLocalization.Instance.GetLanguage("StatusChangePolling"));
            var bw = new BackgroundWorker();
            bw.DoWork += ChangePollingBmsDoWork;
            bw.RunWorkerCompleted += ChangePollingBmsCompleted;
            bw.RunWorkerAsync(pollingInSec);
        }

        /// <summary>
        /// ChangePollingBmsCompleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangePollingBmsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The tree is rebuilt from the flat list so the changed intervals show, whether or not
            // the work failed.
            mMainView__.UnLockUi(this);
            if (e.Error != null)
            {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), e.Error.Message);
            }
            ConvertDatapointsToProjects();
        }

        /// <summary>
        /// ChangePollingBmsDoWork.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangePollingBmsDoWork(object sender, DoWorkEventArgs e)
        {
            if (!(e.Argument is int pollingInSec))
            {
                SaveDatapoints();
                return;
            }
            
            // Only leaf checks count here: project and device check states are not read, so each
            // value is picked by its own IsChecked being true.
            foreach (var projectItem in mFilteredBmsProjects__)
            {
                foreach (var deviceItem in projectItem.Children)
                {
                    foreach (var datapoint in deviceItem.Children)
                    {
                        if (datapoint.IsChecked.HasValue)
                        {
                            if (datapoint.IsChecked.Value)
                            {
                                // Each checked value maps to flat entries by server, project,
                                // device id text and the "Value.Type" key. Every match gets the
                                // new interval, so duplicate entries stay in step.
                                IEnumerable<GridVisDatapoint> datapoints = mBmsDatapoints__.Where(
                                    x => 
                                        x.ServerName == projectItem.ServerName 
                                     && x.ProjectName == projectItem.Name 
                                     && x.DeviceId.ToString() == deviceItem.Key
                                     && x.Value + "." + x.Type == datapoint.Key);
                                foreach (var item in datapoints)
                                {
                                    item.PollingIntervalInSec = pollingInSec;
                                }
                            }
                        }
                    }
                }
            }

            // The list is saved once, after all intervals are set.
            SaveDatapoints();
        }

        /// <summary>
        /// FilterBmsEnterKeyCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void FilterBmsEnterKeyCommandAction(object o)
        {
            // Pressing Enter in a filter box runs the same filter as the button; the Online
            // variant below does the same.
            FilterBmsCommandAction(o);
        }

        /// <summary>
        /// FilterOnlineEnterKeyCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void FilterOnlineEnterKeyCommandAction(object o)
        {
            FilterOnlineCommandAction(o);
        }

        /// <summary>
        /// FilterOnlineCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void FilterOnlineCommandAction(object o)
        {
            // The full scan result is the source, and the three online filter texts are read here,
            // when the filter starts.
            mMainView__.LockUi(this, ZenmetixLocalization.Instance.GetLanguage("StatusFilterOnline"));
            var bw = new BackgroundWorker();
            bw.DoWork += FilterDoWork;
            bw.RunWorkerCompleted += FilterOnlineCompleted;
            // FilterArgs carries the source reference and the current filter strings, so edits
            // made while the worker runs do not affect this run.
            bw.RunWorkerAsync(new FilterArgs
            {
                Source = mOnlineProjects__,
                ProjectFilter = OnlineProjectFilter,
                DeviceFilter = OnlineDeviceFilter,
                ValueFilter = OnlineValuetypeFilter
            });
        }

        /// <summary>
        /// FilterDoWork.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterDoWork(object sender, DoWorkEventArgs e)
        {
            // Shared by both filters; the argument is always a FilterArgs from
            // FilterOnlineCommandAction or FilterBmsCommandAction.
            if (!(e.Argument is FilterArgs args)) return;

            var source = args.Source;
            var projectFilter = args.ProjectFilter;
            var deviceFilter = args.DeviceFilter;
            var valueFilter = args.ValueFilter;

            // The result is a new tree of clones, so check states set on it never touch the source
            // tree, and the completion handler can swap it in as a whole.
            var result = new FilterResult
            {
                Target = new ObservableCollection<GridVisProject>(),
                TooMuch = false
            };
            result.Target.Clear();

            foreach (var project in source)
            {
                // Matching is a case-insensitive substring test on ViewName: filter "meter" keeps
                // a project shown as "Main Meter". A filter for which IsNullOrEmpty is true skips
                // the test.
                if (!projectFilter.IsNullOrEmpty())
                {
                    if (!project.ViewName.ToLower().Contains(projectFilter.ToLower()))
                    {
                        continue;
                    }
                }

                // A matching project is kept even if none of its devices or values match, so the
                // result can hold empty projects.
                if (project.Clone() is GridVisProject projectItem)
                {
                    result.Target.Add(projectItem);
                    foreach (var element in project.Children)
                    {
                        // Children that are not a GridVisDevice are left out of the copy.
                        var device = element as GridVisDevice;
                        if (device == null) continue;

                        if (!deviceFilter.IsNullOrEmpty())
                        {
                            if (!device.ViewName.ToLower().Contains(deviceFilter.ToLower()))
                            {
                                continue;
                            }
                        }

                        if (device.Clone() is GridVisDevice deviceItem)
                        {

                            // Copies are relinked to their copied parents, so the filtered tree
                            // does not point back into the source.
                            deviceItem.Parent = projectItem;
                            projectItem.Children.Add(deviceItem);

                            // Counts the values copied for the current device only; the count
                            // restarts at zero for each device, so the cap applies per device, not
                            // per tree.
                            var valueCount = 0;
                            foreach (var child in device.Children)
                            {
                                // The cap is checked before each child, so TooMuch is set as soon
                                // as a further child is reached after 500 copies, whether or not
                                // that child would match.
                                if (valueCount >= cMaxElements__)
                                {
                                    result.TooMuch = true;
                                    break;
                                }

                                var value = child as GridVisValue;
                                if (value == null) continue;

                                if (!valueFilter.IsNullOrEmpty())
                                {
                                    if (!value.ViewName.ToLower().Contains(valueFilter.ToLower()))
                                    {
                                        continue;
                                    }
                                }

                                if (value.Clone() is GridVisValue valueItem)
                                {
                                    valueItem.Parent = deviceItem;
                                    deviceItem.Children.Add(valueItem);
                                    valueCount++;
                                }
                            }
                        }
                    }

                    // Called on each finished copy, after its devices and values are attached.
                    projectItem.SetIsChecked(false, true, true);
                }
            }

            e.Result = result;
        }

        /// <summary>
        /// FilterOnlineCompleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterOnlineCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the worker produced no FilterResult, the shown copy is kept and only the lock is
            // released.
            if (e.Result is FilterResult result)
            {
                OnlineProjects = result.Target;
                if (result.TooMuch)
                {
                    View.ShowInfoMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxInfoTitle"),
                        ZenmetixLocalization.Instance.GetLanguage("InfoTooMuchValues") ?? "");
                }
            }

            mMainView__.UnLockUi(this);
        }

        /// <summary>
        /// FilterBmsCompleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterBmsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is FilterResult result)
            {
                // Assigning through BmsProjects replaces the collection that DeleteBmsDoWork and
                // ChangePollingBmsDoWork walk.
                BmsProjects = result.Target;
                if (result.TooMuch)
                {
                    View.ShowInfoMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxInfoTitle"),
                        ZenmetixLocalization.Instance.GetLanguage("InfoTooMuchValues") ?? "");
                }
            }

            mMainView__.UnLockUi(this);
        }

        /// <summary>
        /// FilterBmsCommandAction 
        /// </summary>
        /// <param name="o"></param>
        private void FilterBmsCommandAction(object o)
        {
            // The source is the stored tree of the selected server. This filter is also the last
            // step after every rebuild or merge of that tree.
            mMainView__.LockUi(this, ZenmetixLocalization.Instance.GetLanguage("StatusFilterBms"));
            var bw = new BackgroundWorker();
            bw.DoWork += FilterDoWork;
            bw.RunWorkerCompleted += FilterBmsCompleted;
            bw.RunWorkerAsync(new FilterArgs
            {
                Source = mBmsProjects__,
                ProjectFilter = BmsProjectFilter,
                DeviceFilter = BmsDeviceFilter,
                ValueFilter = BmsValuetypeFilter
            });
        }

        /// <summary>
        /// Input for FilterDoWork: Source is shared by reference, and the strings stay fixed for
        /// the run.
        /// </summary>
        internal class FilterArgs
        {
            public ObservableCollection<GridVisProject> Source;
            public string ProjectFilter;
            public string DeviceFilter;
            public string ValueFilter;
        }

        /// <summary>
        /// TooMuch tells the completion handler to report that at least one device was cut at
        /// cMaxElements__ values.
        /// </summary>
        internal class FilterResult
        {
            public ObservableCollection<GridVisProject> Target;
            public bool TooMuch;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Reads the server file, splits its rows into listed and set-aside servers, and shows one
        /// message per invalid row.
        /// </summary>
        private void LoadServers()
        {
            try
            {
                // Servers are read from a semicolon-separated file in the data files directory
                // BmsInfoProvider gives for EmbeddedLocal; no second path is passed for reading.
                var config = new ConfigReaderWriterCsv(Path.Combine(new BmsInfoProvider(ServerRegistrySettings.BmsServerType.EmbeddedLocal).GetDataFilesDirectory(),
                                                           "xio.GridVis.ServerDefinitions.dat"),
                    null,
                    ";");

                var servers = new List<GridVisServer>();
                // Only valid rows reach servers; each rejected row becomes an entry in
                // config.Errors and is shown with its TimeStamp comment section.
                config.LoadOnlyValid(servers);

                foreach (var error in config.Errors)
                {
                    View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), ZenmetixLocalization.Instance.GetLanguage("ErrorInvalidServer") + error.Comment[ConfigError.CommentSection.TimeStamp]);
                }

                // Both lists are emptied before refilling, so loading again does not duplicate
                // entries.
                mGridVisServers__.Clear();
                mOtherServers__.Clear();
                foreach (var item in servers)
                {
                    // Only enabled servers are listed. Servers in other states are kept aside and
                    // SaveServers writes them back after the listed ones.
                    if (item.State == ConfigImport.ConfigState.Enabled)
                    {
                        mGridVisServers__.Add(item);
                    }
                    else
                    {
                        mOtherServers__.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown with its full text and not rethrown, so LoadViewModel
                // still reports success.
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), $"{ZenmetixLocalization.Instance.GetLanguage("ErrorInvalidServer")}{ex}");
            }
        }

        /// <summary>
        /// LoadDatapoints
        /// </summary>
        private void LoadDatapoints()
        {
            try
            {
                // Same file handling as LoadServers, here for the datapoint file.
                var config = new ConfigReaderWriterCsv(Path.Combine(new BmsInfoProvider(ServerRegistrySettings.BmsServerType.EmbeddedLocal).GetDataFilesDirectory(),
                                                           "xio.GridVis.DatapointDefinitions.dat"),
                    null,
                    ";");

                // Cleared first and filled directly, so the list holds exactly the valid rows of
                // the file, for every server.
                mBmsDatapoints__.Clear();
                config.LoadOnlyValid(mBmsDatapoints__);

                foreach (var error in config.Errors)
                {
                    View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), ZenmetixLocalization.Instance.GetLanguage("ErrorInvalidDatapoint") + error.Comment[ConfigError.CommentSection.TimeStamp]);
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), $"{ZenmetixLocalization.Instance.GetLanguage("ErrorInvalidDatapoint")}{ex}");
            }
        }

        /// <summary>
        /// ConvertDatapointsToProjects.
        /// </summary>
        private void ConvertDatapointsToProjects()
        {
            // Rebuilds the stored tree on a worker; the completion then runs the stored-side
            // filter so the view shows the result.
            mMainView__.LockUi(this, ZenmetixLocalization.Instance.GetLanguage("StatusConvertDatapoints"));
            var bw = new BackgroundWorker();
            bw.DoWork += ConverterDatapointsToProjectsDoWork;
            bw.RunWorkerCompleted += ConverterDatapointsToProjectsCompleted;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// ConverterDatapointsToProjectsCompleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConverterDatapointsToProjectsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mMainView__.UnLockUi(this);
            FilterBmsCommandAction(null);
        }

        /// <summary>
        /// ConverterDatapointsToProjectsDoWork.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConverterDatapointsToProjectsDoWork(object sender, DoWorkEventArgs e)
        {
            // The tree is emptied first; with no selected server it stays empty.
            mBmsProjects__.Clear();
            if (SelectedGridVisServer == null)
            {
                return;
            }

            foreach (var datapoint in mBmsDatapoints__)
            {
                // Only entries that are enabled and have every key part filled in become tree
                // nodes. Others stay in the list and are still written back on the next save.
                if (datapoint.State != ConfigImport.ConfigState.Enabled)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(datapoint.ServerName))
                {
                    continue;
                }

                if (string.IsNullOrEmpty(datapoint.ProjectName))
                {
                    continue;
                }

                if (!datapoint.DeviceId.HasValue)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(datapoint.Value))
                {
                    continue;
                }

                if (string.IsNullOrEmpty(datapoint.Type))
                {
                    continue;
                }

                // Only entries of the selected server are built; entries of other servers stay
                // untouched in the flat list.
                if (datapoint.ServerName != SelectedGridVisServer.Name)
                {
                    continue;
                }

                // Entries are grouped by key at each level. Two entries for project "P1" and
                // device 7, with Value "A" and "B" and the same Type, give one project, one device
                // and two values.
                var project = mBmsProjects__.FirstOrDefault(x => x.Key == datapoint.ProjectName);
                if (project == null)
                {
                    project = new GridVisProject
                    {
                        Name = datapoint.ProjectName,
                        ServerName = datapoint.ServerName
                    };
                    mBmsProjects__.Add(project);
                }

                // Device nodes are found by comparing their Key with DeviceId as text.
                var device = project.Children.FirstOrDefault(x => x.Key == datapoint.DeviceId.ToString());
                if (device == null)
                {
                    device = new GridVisDevice
                    {
                        DeviceId = datapoint.DeviceId.Value,
                        DeviceName = datapoint.DeviceName,
                        Parent = project
                    };
                    project.Children.Add(device);
                }

                // If two entries share all key parts, only the first becomes a value node, and its
                // polling interval is the one shown.
                var value = device.Children.FirstOrDefault(x => x.Key == datapoint.Value + "." + datapoint.Type);
                if (value == null)
                {
                    value = new GridVisValue
                    {
                        Value = datapoint.Value,
                        Type = datapoint.Type,
                        Parent = device,
                        PollingInterval = datapoint.PollingIntervalInSec
                    };
                    device.Children.Add(value);
                }
            }
        }
        
        /// <summary>
        /// ConvertProjectsToDatapoints.
        /// </summary>
        private void ConvertProjectsToDatapoints()
        {
            // Moves the stored tree into the flat list on a worker and saves it; the completion
            // refilters the stored side.
            mMainView__.LockUi(this, ZenmetixLocalization.Instance.GetLanguage("StatusConvertProjects"));
            var bw = new BackgroundWorker();
            bw.DoWork += ConverterProjectsToDatapointsDoWork;
            bw.RunWorkerCompleted += ConverterProjectsToDatapointsCompleted;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// ConverterProjectsToDatapointsCompleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConverterProjectsToDatapointsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mMainView__.UnLockUi(this);
            // The stored filter runs even after an error, showing the tree as it stands.
            if (e.Error != null)
            {
                View.ShowErrorMessage(ZenmetixLocalization.Instance.GetLanguage("MsgBoxErrorTitle"), e.Error.Message);
            }
            FilterBmsCommandAction(null);
        }

        /// <summary>
        /// ConverterProjectsToDatapointsDoWork.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConverterProjectsToDatapointsDoWork(object sender, DoWorkEventArgs e)
        {
            // Walks every value node of the stored tree and merges it into mBmsDatapoints__ by
            // server, project, device id, Value and Type. Entries with no node in the tree are
            // left as they are, so nothing is deleted here.
            foreach (var project in mBmsProjects__)
            {
                foreach (var element in project.Children)
                {
                    if (!(element is GridVisDevice device))
                    {
                        continue;
                    }

                    foreach (var child in device.Children)
                    {
                        if (!(child is GridVisValue value))
                        {
                            continue;
                        }

                        var datapoint =
                            mBmsDatapoints__.FirstOrDefault(x => x.ServerName == project.ServerName &&
                                                                 x.ProjectName == project.Name &&
                                                                 x.DeviceId == device.DeviceId &&
                                                                 x.Value == value.Value &&
                                                                 x.Type == value.Type);

                        // An existing entry gets its device name, unit, polling interval and names
                        // from the tree; its key fields and State are not changed.
                        if (datapoint != null)
                        {
                            datapoint.DeviceName = device.DeviceName;
                            datapoint.Unit = value.Unit;
                            datapoint.PollingIntervalInSec = value.PollingInterval;
                            datapoint.ValueName = value.ValueName;
                            datapoint.TypeName = value.TypeName;
                        }
                        else
                        {
                            // A missing entry is created from the node, with all these fields
                            // copied.
                            datapoint = new GridVisDatapoint
                            {
                                ServerName = project.ServerName,
                                ProjectName = project.Name,
                                DeviceId = device.DeviceId,
                                DeviceName = device.DeviceName,
                                Value = value.Value,
                                Type = value.Type,
                                Unit = value.Unit,
                                PollingIntervalInSec = value.PollingInterval,
                                ValueName = value.ValueName,
                                TypeName = value.TypeName
                            };
                            mBmsDatapoints__.Add(datapoint);
                        }
                    }
                }
            }
            
            // The full list, including all servers, is written once after the merge.
            SaveDatapoints();
        }

        /// <summary>
        /// Public entry point that takes a name and URL for a new server; nothing changes unless
        /// the user confirms.
        /// </summary>
        public void AddServer(string name, string url)
        {
            if (View.ShowYesNoQuestionMessage(ZenmetixLocalization.Instance.GetLanguage("TitleSaveServers"),
                    ZenmetixLocalization.Instance.GetLanguage("MsgBoxSaveServers")) == MessageBoxResult.Yes)
            {
                var server = new GridVisServer
                {
                    Name = name,
                    Url = url
                };
                GridVisServers.Add(server);
                // The server is selected before saving. Its stored tree is rebuilt, and is empty
                // unless entries already use that name, and online results are cleared.
                SelectedGridVisServer = server;
                SaveServers();

                OnPropertyChanged(nameof(GridVisServers));
                OnPropertyChanged(nameof(SelectedGridVisServer));
            }
        }

        /// <summary>
        /// Changes the selected server's name and URL after confirmation; it expects
        /// SelectedGridVisServer to be set.
        /// </summary>
        public void ModifySelectedServer(string newName, string newUrl)
        {
            if (View.ShowYesNoQuestionMessage(ZenmetixLocalization.Instance.GetLanguage("TitleSaveServers"),
                    ZenmetixLocalization.Instance.GetLanguage("MsgBoxSaveServers")) == MessageBoxResult.Yes)
            {
                // Datapoints refer to their server by name, so a new name is given to them too. The
                // stored tree is rebuilt under it, and online results scanned under the old name are
                // cleared.
                if (SelectedGridVisServer.Name != newName)
                {
                    // Entries are renamed before the server itself, because the Where test
                    // compares against SelectedGridVisServer.Name; renaming the server first would
                    // match nothing. ToList gathers the matches so List.ForEach can run on them.
                    mBmsDatapoints__.Where(x => x.ServerName == SelectedGridVisServer.Name).ToList().ForEach(x => x.ServerName = newName);
                    SelectedGridVisServer.Name = newName;
                    SaveDatapoints();
                    // Self-assignment re-runs the setter: the stored tree is rebuilt under the new
                    // name, and the online collections are emptied.
                    SelectedGridVisServer = SelectedGridVisServer;
                    // Refreshes the default collection view of GridVisServers so bound lists
                    // re-read the renamed item.
                    CollectionViewSource.GetDefaultView(GridVisServers).Refresh();
                }
                // The URL is set whether or not the name changed; the next scan uses it.
                SelectedGridVisServer.Url = newUrl;
                SaveServers();

                OnPropertyChanged(nameof(GridVisServers));
                OnPropertyChanged(nameof(SelectedGridVisServer));
            }
        }

        /// <summary>
        /// Writes the listed servers followed by mOtherServers__, so servers that are not shown
        /// stay in the file in their loaded state. The second path is the main file name with .old
        /// appended.
        /// </summary>
        private void SaveServers()
        {
            var path = new BmsInfoProvider(ServerRegistrySettings.BmsServerType.EmbeddedLocal).GetDataFilesDirectory();
            var config = new ConfigReaderWriterCsv(Path.Combine(path,
                                                       "xio.GridVis.ServerDefinitions.dat"),
                Path.Combine(path,
                    "xio.GridVis.ServerDefinitions.dat.old"),
                ";");
            config.Save(GridVisServers.Concat(mOtherServers__).ToList(), null, false);
        }

        /// <summary>
        /// Writes the whole flat list, including all servers and entries not shown in any tree. It
        /// is called from UI handlers and from worker threads alike.
        /// </summary>
        private void SaveDatapoints()
        {
            var path = new BmsInfoProvider(ServerRegistrySettings.BmsServerType.EmbeddedLocal).GetDataFilesDirectory();
            var config = new ConfigReaderWriterCsv(Path.Combine(path,
                                                       "xio.GridVis.DatapointDefinitions.dat"),
                Path.Combine(path,
                    "xio.GridVis.DatapointDefinitions.dat.old"),
                ";");

            // ToList hands the writer a copy of the list.
            config.Save(mBmsDatapoints__.ToList(), null, false);
        }

        #endregion
    }
}
