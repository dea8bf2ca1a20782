// Stand-in for the maker's WPF base library (View, ViewBase): how a view loads its view model and shows messages.
using System.Windows;
using zenmetixWPFBase.ViewModelBase;

namespace zenmetixWPFBase.View
{
    public static class ViewLoader
    {
        /// <summary>
        /// Binds the view to its view model and loads the view model when the view is shown.
        /// </summary>
        public static void LoadWhenShown<TView>(this FrameworkElement view, ZenmetixPageZenmetixViewModel<TView> viewModel)
        {
            view.DataContext = viewModel;
            view.Loaded += (sender, e) => viewModel.Load();
        }
    }
}

namespace zenmetixWPFBase.ViewBase
{
    /// <summary>
    /// Message boxes over a view, shown on the view's own thread whichever thread asks.
    /// </summary>
    public static class ViewMessages
    {
        public static MessageBoxResult Show(FrameworkElement view, string title, string text, MessageBoxButton buttons, MessageBoxImage image)
        {
            return view.Dispatcher.Invoke(() => MessageBox.Show(Window.GetWindow(view), text, title, buttons, image));
        }
    }
}
