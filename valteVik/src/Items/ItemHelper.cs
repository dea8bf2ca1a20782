using System.Collections.Generic;
using System.Linq;
using ZENMETIX.Toolbox.Data.Extensions;
using zenmetixXIO.PlugKit.Logging;
using zenmetixXIO.PlugKit.Nodes;
using zenmetixXIO.PlugKit.Nodes.Requests;
using zenmetixXIO.PlugKit.Plugin;
using zenmetixXIO.PlugKit.Plugin.Results;

namespace valteVik.Items
{
    public static class ItemHelper
    {
        /// <summary>
        /// Creates an item with its attributes from a class type
        /// <param name= "classType">Type whose members are exposed</param>
        /// <param name= "path">Node path</param>
        /// <param name= "name">Node UID</param>
        /// <param name= "facadeList">Dictionary where the facades will be stored for later access</param>
        /// <param name= "itemHostList">Dictionary where the item hosts will be stored for later access</param>
        ///	<param name="persistent">Forces Persistent attribute, if null it will use the flag used in the attribute class</param>
        ///	<param name="historical">Forces Historical attribute, if null it will use the flag used in the attribute class</param>
        ///	<param name="synchronize">Forces Synchronize attribute, if null it will use the flag used in the attribute class</param>
        /// </summary>
        public static void CreateItemFromClass(IPluginHost host, string path, string name, System.Type classType,
            bool? persistent, bool? historical, bool? synchronize,
            Dictionary<string, IItemFacade> facadeList, Dictionary<string, IItemHost> itemHostList, string licenseSalt = null, string licenseHash = null, int? maxCosts = null)
        {
            // Entry point without an ignore list; it only forwards the call and discards the error
            // count.
            CreateItemFromClassWithIgnore(host, path, name, classType, persistent, historical, synchronize, facadeList,
                itemHostList, null, licenseSalt, licenseHash, maxCosts);
        }

        /// <summary>
        /// Creates an item with its attributes from a class type
        /// This variant allows to specify a ignore list of property names that shall not be exposed as item on the server
        /// <param name= "classType">Type whose members are exposed</param>
        /// <param name= "path">Node path</param>
        /// <param name= "name">Node UID</param>
        /// <param name= "facadeList">Dictionary where the facades will be stored for later access</param>
        /// <param name= "itemHostList">Dictionary where the item hosts will be stored for later access</param>
        /// <param name="ignoreList">List of property names that shall not be exposed</param>
        ///	<param name="persistent">Forces Persistent attribute, if null it will use the flag used in the attribute class</param>
        ///	<param name="historical">Forces Historical attribute, if null it will use the flag used in the attribute class</param>
        ///	<param name="synchronize">Forces Synchronize attribute, if null it will use the flag used in the attribute class</param>
        /// </summary>
        public static void CreateItemFromClassWithIgnore(IPluginHost host, string path, string name,
            System.Type classType,
            bool? persistent, bool? historical, bool? synchronize,
            Dictionary<string, IItemFacade> facadeList, Dictionary<string, IItemHost> itemHostList,
            List<string> ignoreList, string licenseSalt = null, string licenseHash = null, int? maxCosts = null)
        {
            CreateItemFromClassEx(host, path, name, classType, persistent, historical, synchronize, facadeList,
                itemHostList, ignoreList, licenseSalt, licenseHash, maxCosts);
        }

        /// <summary>
        /// Creates an item with its attributes from a class type
        /// </summary>
        /// <param name="classType">Type whose members are exposed</param>
        /// <param name="path">Node path</param>
        /// <param name="name">Node UID</param>
        /// <param name="facadeList">Dictionary where the facades will be stored for later access</param>
        /// <param name="itemHostList">Dictionary where the item hosts will be stored for later access</param>
        /// <param name="ignoreList">List of property names that shall not be exposed</param>
        /// <param name="persistent">Forces Persistent attribute, if null it will use the flag used in the attribute class</param>
        /// <param name="synchronize">Forces Synchronize attribute, if null it will use the flag used in the attribute class</param>
        /// <param name="historical">Forces Historical attribute, if null it will use the flag used in the attribute class</param>
        /// <returns> The amount of attributes with errors happening during item creation</returns>
        public static int CreateItemFromClassEx(IPluginHost host, string path, string name, System.Type classType,
            bool? persistent, bool? historical, bool? synchronize,
            Dictionary<string, IItemFacade> facadeList, Dictionary<string, IItemHost> itemHostList,
            List<string> ignoreList, string licenseSalt = null, string licenseHash = null, int? maxCosts = null)
        {
            var count      = 0;
            var errorCount = 0;
            // GetMembers returns public members of every kind, so fields and methods with the
            // attribute become items as well.
            foreach (var memberInfo in classType.GetMembers())
            {
                //on server only export items with attrib ServerItemInfo
                if (!(memberInfo.GetCustomAttributes(typeof(ServerItemInfo), true) is ServerItemInfo[] att) ||
                    att.Length != 1)
                {
                    continue;
                }
                if (ignoreList != null && ignoreList.Contains(memberInfo.Name))
                {
                    continue;
                }

                System.Type dataType;
                var serverInfo = att[0];
                if (serverInfo.DataType != null)
                {
                    dataType = serverInfo.DataType;
                }
                else
                {
                    // Without an explicit DataType, a property uses its own type with Nullable<T>
                    // unwrapped to T, so int? becomes int. Every other member kind is created as
                    // string.
                    if (memberInfo.MemberType == System.Reflection.MemberTypes.Property)
                    {
                        //local variable cast required for further type checks
                        var memberProp = memberInfo as System.Reflection.PropertyInfo;
                        if (memberProp.PropertyType.IsNullableType())
                        {
                            dataType = System.Nullable.GetUnderlyingType(memberProp.PropertyType);
                        }
                        else
                        {
                            dataType = memberProp.PropertyType;
                        }
                    }
                    else
                    {
                        dataType = typeof(string);
                    }
                }
                // The count only includes members that become items, so the license limit applies
                // in creation order. With maxCosts 3, the fourth and later items get the license
                // entries.
                count++;
                var opts = new ItemCreateOptions()
                {
                    AccessRights = serverInfo.AccessRights,
                    Datatype     = dataType,
                    Description  = serverInfo.Description,
                    Unit         = serverInfo.Unit,
                    Historize    = historical ?? serverInfo.Historical,
                    Persistent   = persistent ?? serverInfo.Persistent,
                    Redundant    = synchronize ?? serverInfo.Synchronize
                };
                //check for license rights
                if (licenseSalt != null && licenseHash != null && maxCosts.HasValue && count > maxCosts.Value)
                {
                    opts.DescriptionSet["salt"]  = licenseSalt;
                    opts.DescriptionSet[licenseHash] = "0";
                }

                // Backslashes separate the segments of the item path: path\name\attributeName.
                var result = host.CreateItem($"{path}\\{name}\\{serverInfo.Name}", opts);
                if (result.ResultCode != CreateItemResultCodes.Success)
                {
                    // A failure is logged and counted, and creation continues with the remaining
                    // members.
                    host.WriteLog(LogLevel.Error, $"Unable to create {serverInfo.Name} for {name}");
                    errorCount++;
                }
                else
                {
                    //add to item list if dictionaries exist
                    if (facadeList != null)
                    {
                        // The dictionaries are keyed by the member name, not by the server item
                        // name. SetItemFromObject matches on these keys.
                        facadeList[memberInfo.Name] = result.ItemFacade;
                    }
                    if (itemHostList != null)
                    {
                        itemHostList[memberInfo.Name] = result.ItemHost;
                    }
                }
            }
            return errorCount;
        }

        /// <summary>
        /// Subcribe items in the node tree and store data in a dictionary
        /// keys are the variable names from the enumeration - IDs are from a second dictionary
        /// this API requires all the dictionaries to exist - you can pass null if you don't want to store it
        /// </summary>
        /// <param name="host">Plugin host</param>
        /// <param name="enumType">Enumeration with key names to subscribe (names only, not values in the format Name1,Name2,...NameN so it could be parsed a enumeration - for instance if you pass IOManagerIODevicesXXX and a member is DiscreteInput, then you need to have a dictionary entry at key DiscreteInput with the item ID in it as the value, otherwise it will not be processed and the there is a result entry "XXX: no item ID" but not "XXX: not existing"</param>
        /// <param name="observer">Observer for this item</param>
        /// <param name="itemIds">Key is the member name of the enum,the value is the ID string in the node tree to subscribe</param>
        /// <param name="itemFaceList">Dictionary where the results should be stored</param>
        /// <param name="fallback">fallback, the facade list will contain the facade for all types - if not assigned only when succeeding, otherwise only the ones with an ID or the fallback</param>
        /// <param name="ignoreMissing">If true then it will not require a mapping from key to item ID, false list a missing mapping</param>
        /// <returns>List with failed requests</returns>
        public static List<string> SubscribeItemsFromEnum(IPluginHost host, System.Type enumType,
            ItemObserver observer, Dictionary<string, string> itemIds, Dictionary<string, IItemFacade> itemFaceList,
            IItemFacade fallback, bool ignoreMissing)
        {
            var retVal   = new List<string>();
            // Only the enum names are used; the numeric values play no part.
            var enumList = System.Enum.GetNames(enumType).ToList();
            foreach (var mem in enumList)
            {
                // Every name needs an entry in itemIds; itemFaceList may be null.
                if (!itemIds.ContainsKey(mem))
                {
                    if (!ignoreMissing)
                    {
                        retVal.Add($"{mem}: no item ID");
                    }
                }
                else
                {
                    // A false result means the item was not found and no fallback was given.
                    if (!SubscribeItem(host, itemIds[mem], observer, mem, itemFaceList, fallback))
                    {
                        retVal.Add($"{mem}: {itemIds[mem]} not existing");
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Subscribe single item 
        /// </summary>
        /// <param name="host">Plugin host</param>
        /// <param name="itemId">Item ID, for instance PropertyTree$XXXX</param>
        /// <param name="observer">Observer for this item</param>
        /// <param name="itemFaceList">Dictionary where the results should be stored</param>
        /// <param name="key">Key into the dictionary to store</param>
        /// <param name="fallback">fallback, the facade list will contain the facade for all types - if not assigned only when succeeding, otherwise only the ones with an ID or the fallback</param>
        /// <returns>true if no item ID specified or the node exists, otherwise false</returns>
        public static bool SubscribeItem(IPluginHost host, string itemId, ItemObserver observer, string key,
                                         Dictionary<string, IItemFacade> itemFaceList, IItemFacade fallback)
        {
            // A null or empty ID is treated as success and stores nothing, not even the fallback.
            if (itemId.IsNullOrEmpty())
            {
                return true;
            }

            IItemFacade facade = null;
            if (itemId.HasData())
            {
                //subscribe
                var itemResult = host.GetItem(itemId);

                if (itemResult != null && GetItemResultCodes.Success == itemResult.ResultCode)
                {
                    facade = itemResult.ItemFacade;
                    facade.RegisterObserver(observer);
                    //save index in dictionary to facade
                    facade.SetFacadeTag(key);
                }
            }
            // When the item is missing, the fallback facade is stored instead, so callers can rely
            // on the key being present.
            if (facade == null && fallback == null)
            {
                return false;
            }
            if (itemFaceList != null)
            {
                itemFaceList[key] = facade ?? fallback;
            }
            return true;
        }

        /// <summary>
        /// Copies properties of an instance back to the item node
        /// </summary>
        /// <param name="Object">Instance</param>
        /// <param name="items">Dictionary of facades as in CreateItemFromClassEx</param>
        public static void SetItemFromObject(object Object, Dictionary<string, IItemFacade> items)
        {
            IItemFacade currentNode;
            foreach (var info in Object.GetType().GetProperties())
            {
                // Only properties that have a facade under the same name are written; all others
                // are ignored.
                if (items.TryGetValue(info.Name, out currentNode))
                {
                    var val = info.GetValue(Object, null);
                    if (null != val)
                    {
                        currentNode.SetValue(new UpdateRequest(val, ItemChangeReason.Plugin));
                    }
                    else
                    {
                        // A null property value resets the item; it does not write null.
                        currentNode.ResetValue(new ResetRequest());
                    }
                }
            } //of foreach
        }
    }


    //Helpers to for handling facades dictionaries
    public static class ItemFacadeExtension
    {
        /// <summary>
        /// Set a value only if its actually changed
        /// </summary>
        /// <param name="request">Update request</param>
        /// <param name="dataType">Expected datatype</param>
        public static bool SetValueOnChange(this IItemFacade self, IUpdateRequest request, System.Type dataType)
        {
            //if currently have quality value, check if there's a change
            var oldVal = self.GetValue();
            var newVal = request.Value();
            // The write is skipped only when the current value has good quality and is equal to
            // the new one. A null current value is always written.
            if ((self.Quality == ItemQuality.Value) && oldVal != null && oldVal.Equals(newVal))
            {
                // An unchanged value counts as a successful write.
                return true;
            }
            //otherwise set value
            return self.SetValue(request);
        }


        /// <summary>
        /// Get variant only if quality is value and timestamp is less than validity
        /// </summary>
        /// <param name="self">facade</param>
        /// <param name="validity">TimeSpan</param>
        /// <returns>value or null</returns>
        public static object GetValidValue(this IItemFacade self, System.TimeSpan validity)
        {
            if (self.Quality != ItemQuality.Value)
            {
                return null;
            }
            // Local time is used. Items with an older timestamp than validity allows return null,
            // the same as bad quality.
            if ((System.DateTime.Now - self.TimeStamp) > validity)
            {
                return null;
            }
            return self.GetValue();
        }

        /// <summary>
        /// Get variant only if quality is value and timestamp is less than validity, using maximum duration
        /// </summary>
        /// <param name="self">facade</param>
        /// <returns>value or null</returns>
        public static object GetValidValue(this IItemFacade self)
        {
            // With TimeSpan.MaxValue the check can never trigger, so only quality decides.
            return self.GetValidValue(System.TimeSpan.MaxValue);
        }

        /// <summary>
        /// Get the item facade based on a key from the dictionary, return null if the key does not exist or is null
        /// </summary>
        /// <param name="self">dictionary to use</param>
        /// <param name="key">key value</param>
        /// <returns>item facade or null</returns>
        public static IItemFacade GetValueOrNull<TK>(this Dictionary<TK, IItemFacade> self, TK key)
        {
            // A null key returns null here instead of letting the dictionary throw.
            if (key == null)
            {
                return null;
            }
            if (!self.ContainsKey(key))
            {
                return null;
            }
            return self[key];
        }

        /// <summary>
        /// Evaluates if one of the keys in an dictionary has a value that evals to true
        /// Does not assure valid status of the value as it is only based on the given value, use GetFaultState &amp; value.Quality for full info
        /// </summary>
        /// <param name="self">Dictionary to use</param>
        /// <param name="keys">Keys to check in the dictionary (all entries with nullable bool values</param>
        /// <returns>false if all keys exist and eval to false/don't have a null value set, true otherwise</returns>
        public static bool GetFaultState<TK>(this Dictionary<TK, IItemFacade> self, params TK[] keys)
        {
            // Keys that are missing are skipped and do not count as faults.
            foreach (var key in keys)
            {
                if (self.ContainsKey(key))
                {
                    var item = self[key];
                    // Bad quality or a value that is not a bool counts as a fault, the same as
                    // true.
                    if (GetValidValue(item) is bool val)
                    {
                        if (val == true)
                        {
                            return true;
                        }
                    } else
                    {
                        //if does not have quality: fault
                        return true;
                    }
                }
            }
            return false;
        }
    }


    class ServerItemAttribute
    {
        public ServerItemAttribute() { }
    }

    public class ServerItemInfo : System.Attribute
    {
        /// <summary>
        /// Defaults: read-only, not persistent, not historised, synchronised.
        /// </summary>
        public ServerItemInfo(string name, string description, string unit = "", System.Type dataType = null,
            ItemAccess accessRights = ItemAccess.ReadOnly, bool persistent = false, bool historical = false, bool synchronize = true)
        {
            Name         = name;
            Description  = description;
            Unit         = unit;
            DataType     = dataType;
            AccessRights = accessRights;
            Persistent   = persistent;
            Historical   = historical;
            Synchronize  = synchronize;
        }
        public string     Name { get; protected set; }
        public string     Description { get; protected set; }
        public string     Unit { get; protected set; }
        public System.Type DataType { get; protected set; }
        public ItemAccess AccessRights { get; protected set; }
        public bool       Persistent { get; protected set; }
        public bool       Historical { get; protected set; }
        public bool       Synchronize { get; protected set; }
    }
}
