/*
 * Lets the server view model close its window, report errors and flag names.
 */
namespace GridVisExplorer.View
{
    public interface IServerView
    {
        void Close();

        void ShowErrorMessage(string title, string text);

        void ServerNameValid(bool valid);
    }
}
