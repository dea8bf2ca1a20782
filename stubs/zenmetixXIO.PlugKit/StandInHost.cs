// Stand-in for the host program that loads a plug-in: a plain in-memory host, not the real one.
// It keeps items by path with value, quality and time stamp, tells observers of each change and prints its log.
using System;
using System.Collections.Generic;
using zenmetixXIO.PlugKit.Logging;
using zenmetixXIO.PlugKit.Nodes;
using zenmetixXIO.PlugKit.Nodes.Requests;
using zenmetixXIO.PlugKit.Plugin.Results;

namespace zenmetixXIO.PlugKit.Plugin
{
    public class StandInHost : IPluginHost
    {
        public Dictionary<string, StandInItem> Items { get; } = new Dictionary<string, StandInItem>();
        public List<string> Log { get; } = new List<string>();

        public CreateItemResult CreateItem(string path, ItemCreateOptions options)
        {
            if (Items.ContainsKey(path))
            {
                return new CreateItemResult { ResultCode = CreateItemResultCodes.AlreadyExists };
            }
            var item = new StandInItem(path, options);
            Items[path] = item;
            return new CreateItemResult { ResultCode = CreateItemResultCodes.Success, ItemFacade = item, ItemHost = item };
        }

        public GetItemResult GetItem(string id)
        {
            return Items.TryGetValue(id, out var item)
                ? new GetItemResult { ResultCode = GetItemResultCodes.Success, ItemFacade = item }
                : new GetItemResult { ResultCode = GetItemResultCodes.NotFound };
        }

        public void WriteLog(LogLevel level, string text)
        {
            WriteLog(level, LogContext.Plugin, text);
        }

        public void WriteLog(LogLevel level, LogContext context, string text)
        {
            var line = $"{level} [{context}] {text}";
            Log.Add(line);
            Console.WriteLine(line);
        }
    }

    public class StandInItem : IItemFacade, IItemHost
    {
        private readonly List<ItemObserver> mObservers__ = new List<ItemObserver>();
        private object mValue__;

        public StandInItem(string path, ItemCreateOptions options)
        {
            Path = path;
            Options = options;
        }

        public string Path { get; }
        public ItemCreateOptions Options { get; }
        public object Tag { get; private set; }
        public ItemQuality Quality { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public object GetValue()
        {
            return mValue__;
        }

        public bool SetValue(IUpdateRequest request)
        {
            mValue__ = request.Value();
            Quality = ItemQuality.Value;
            TimeStamp = DateTime.Now;
            mObservers__.ForEach(observer => observer(this));
            return true;
        }

        public void ResetValue(ResetRequest request)
        {
            mValue__ = null;
            Quality = ItemQuality.NoValue;
            TimeStamp = DateTime.Now;
            mObservers__.ForEach(observer => observer(this));
        }

        public void RegisterObserver(ItemObserver observer)
        {
            mObservers__.Add(observer);
        }

        public void SetFacadeTag(object tag)
        {
            Tag = tag;
        }
    }
}
