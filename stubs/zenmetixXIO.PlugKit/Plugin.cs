// Stand-in for the host's plug-in SDK (Plugin): the host interface a plug-in is handed, and its results.
using zenmetixXIO.PlugKit.Logging;
using zenmetixXIO.PlugKit.Nodes;
using zenmetixXIO.PlugKit.Plugin.Results;

namespace zenmetixXIO.PlugKit.Plugin
{
    public interface IPluginHost
    {
        CreateItemResult CreateItem(string path, ItemCreateOptions options);
        GetItemResult GetItem(string id);
        void WriteLog(LogLevel level, string text);
        void WriteLog(LogLevel level, LogContext context, string text);
    }
}

namespace zenmetixXIO.PlugKit.Plugin.Results
{
    public enum CreateItemResultCodes { Success, AlreadyExists }

    public enum GetItemResultCodes { Success, NotFound }

    public class CreateItemResult
    {
        public CreateItemResultCodes ResultCode { get; set; }
        public IItemFacade ItemFacade { get; set; }
        public IItemHost ItemHost { get; set; }
    }

    public class GetItemResult
    {
        public GetItemResultCodes ResultCode { get; set; }
        public IItemFacade ItemFacade { get; set; }
    }
}
