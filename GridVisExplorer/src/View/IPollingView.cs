/*
 * Lets the polling view model close its dialog and flag the input.
 */
namespace GridVisExplorer.View
{
    public interface IPollingView
    {
        void Close(bool result);

        void PollingIntervalValid(bool valid);
    }
}
