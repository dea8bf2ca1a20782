// Stand-in for the maker's WPF base library (ViewModelBase): the base of a view model that drives one view.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace zenmetixWPFBase.ViewModelBase
{
    public abstract class ZenmetixPageZenmetixViewModel<TView> : INotifyPropertyChanged
    {
        protected ZenmetixPageZenmetixViewModel(TView view)
        {
            View = view;
        }

        public TView View { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised once LoadViewModel has succeeded.
        /// </summary>
        public event EventHandler ViewModelLoaded;

        /// <summary>
        /// Called by the view when it is shown.
        /// </summary>
        public bool Load()
        {
            if (!LoadViewModel())
            {
                return false;
            }
            ViewModelLoaded?.Invoke(this, EventArgs.Empty);
            return true;
        }

        protected abstract bool LoadViewModel();

        protected abstract bool UnloadViewModel();

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
