/*
 * Maps a JSON object whose "device" array holds device records into typed objects with
 * Newtonsoft.Json, and lets each record act as a TreeviewElement by supplying display text, a key,
 * empty meta text, a copy and an in-place update. The key is built from the id alone, so two
 * records with the same id share a key. Update copies every field except the id, which keeps an
 * existing record's key stable when newer data for it arrives.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GridVisExplorer.ViewModel.Data
{
    public class GridVisDevices
    {
        #region Properties

        /// <summary>
        /// The JSON array must be named "device"; if it is absent, Devices stays null after
        /// deserialization.
        /// </summary>
        [JsonProperty("device")]
        public List<GridVisDevice> Devices { get; set; }

        #endregion Properties
    }

    public class GridVisDevice : TreeviewElement
    {
        #region Properties

        /// <summary>
        /// deviceId
        /// </summary>
        [JsonProperty("id")]
        public int DeviceId { get; set; }

        /// <summary>
        /// deviceName
        /// </summary>
        [JsonProperty("name")]
        public string DeviceName { get; set; }

        /// <summary>
        /// serialNr
        /// </summary>
        [JsonProperty("serialNr")]
        public string SerialNr { get; set; }

        /// <summary>
        /// connectionString
        /// </summary>
        [JsonProperty("connectionString")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        #endregion Properties

        #region TreeviewElement

        #region Properties

        public override string ViewName
        {
            // Example: id 7 and name "Meter" give "7: Meter"; a null name gives "7: ", since
            // string.Format writes null arguments as empty text.
            get { return string.Format("{0}: {1}", DeviceId, DeviceName); }
        }

        public override string Key
        {
            // Only the id forms the key, so a renamed device keeps its key.
            get { return string.Format("{0}", DeviceId); }
        }

        public override string Meta
        {
            // Devices carry no meta text; an empty string is returned rather than null.
            get { return ""; }
        }

        #endregion Properties

        #region Methods

        public override object Clone()
        {
            // Builds a new object with the same field values; the strings are shared references,
            // which does no harm because strings are immutable.
            return new GridVisDevice {
                DeviceId = DeviceId,
                DeviceName = DeviceName,
                SerialNr = SerialNr,
                ConnectionString = ConnectionString,
                Description = Description,
                Type = Type,
            };
        }

        public override void Update(object other)
        {
            // Input of any other type, or null, makes the cast yield null, and this object is then
            // left unchanged.
            var member = other as GridVisDevice;

            if (member != null)
            {
                // DeviceId is not copied, so Key stays the same after an update.
                DeviceName = member.DeviceName;
                SerialNr = member.SerialNr;
                ConnectionString = member.ConnectionString;
                Description = member.Description;
                Type = member.Type;
            }
        }

        #endregion Methods

        #endregion TreeviewElement
    }
}
