// Stand-in for the host's plug-in SDK (Nodes): the item interfaces and the options an item is created with.
using System;
using System.Collections.Generic;
using zenmetixXIO.PlugKit.Nodes.Requests;

namespace zenmetixXIO.PlugKit.Nodes
{
    public enum ItemAccess { ReadOnly, ReadWrite }

    public enum ItemQuality { NoValue, Value }

    public enum ItemChangeReason { Plugin }

    /// <summary>
    /// Called by the host after each change of an item's value.
    /// </summary>
    public delegate void ItemObserver(IItemFacade item);

    public interface IItemFacade
    {
        object GetValue();
        bool SetValue(IUpdateRequest request);
        void ResetValue(ResetRequest request);
        ItemQuality Quality { get; }
        DateTime TimeStamp { get; }
        void RegisterObserver(ItemObserver observer);
        void SetFacadeTag(object tag);
    }

    /// <summary>
    /// The plug-in's side of an item it created.
    /// </summary>
    public interface IItemHost
    {
    }

    public class ItemCreateOptions
    {
        public ItemAccess AccessRights { get; set; }
        public Type Datatype { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public bool Historize { get; set; }
        public bool Persistent { get; set; }
        public bool Redundant { get; set; }
        public Dictionary<string, string> DescriptionSet { get; } = new Dictionary<string, string>();
    }
}

namespace zenmetixXIO.PlugKit.Nodes.Requests
{
    public interface IUpdateRequest
    {
        object Value();
    }

    public class UpdateRequest : IUpdateRequest
    {
        private readonly object mValue__;

        public UpdateRequest(object value, ItemChangeReason reason)
        {
            mValue__ = value;
        }

        public object Value()
        {
            return mValue__;
        }
    }

    public class ResetRequest
    {
    }
}
