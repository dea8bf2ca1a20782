/*
 * Lets the explorer view model ask for messages and dialogs without touching WPF windows.
 */
using System.Windows;

namespace GridVisExplorer.View
{
    public interface IExplorerView
    {
        void ShowErrorMessage(string title, string text);

        void ShowInfoMessage(string title, string text);

        MessageBoxResult ShowYesNoQuestionMessage(string title, string text);

        void ShowServerWindow(bool modify);

        bool ShowPollingWindow(out int pollingInSec);
    }
}
