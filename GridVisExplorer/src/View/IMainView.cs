/*
 * Lets a page set the window title and lock or unlock the UI.
 */
namespace GridVisExplorer.View
{
    public interface IMainView
    {
        string PageTitle { get; set; }

        void LockUi(object sender, string statusText);

        void UnLockUi(object sender);
    }
}
