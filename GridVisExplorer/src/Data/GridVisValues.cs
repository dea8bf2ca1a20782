/*
 * Deserializes a JSON "valuetype" array into value records and adapts each one for TreeviewElement
 * use. A record is identified by Value and Type joined with a dot, while the readable ValueName
 * and TypeName only affect the display text. PollingInterval has no JsonProperty attribute, so
 * Newtonsoft maps it by its property name, and it is shown as meta text with an " s" suffix.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GridVisExplorer.ViewModel.Data
{
    public class GridVisValues
    {
        [JsonProperty("valuetype")]
        public List<GridVisValue> Values { get; set; }
    }

    public class GridVisValue : TreeviewElement
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Unit
        /// </summary>
        [JsonProperty("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// valueName
        /// </summary>
        [JsonProperty("valueName")]
        public string ValueName { get; set; }

        /// <summary>
        /// typeName
        /// </summary>
        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        /// <summary>
        /// Polling Interval
        /// </summary>
        public int PollingInterval { get; set; }

        #region TreeviewElement

        #region Properties

        public override string ViewName
        {
            // Example: Value "x" and Type "y" with both names empty give "x.y"; with ValueName "v"
            // and an empty TypeName the long form "x.y: v." is used, because either name being
            // non-empty selects it.
            get { return (string.IsNullOrEmpty(ValueName) && string.IsNullOrEmpty(TypeName) ? Value + "." + Type : Value + "." + Type + ": " + ValueName + "." + TypeName ); }
        }

        public override string Key
        {
            // Unit, the names and the interval are not part of the key, so Update can change them
            // without changing identity.
            get { return (Value + "." + Type); }
        }

        public override string Meta
        {
            // Zero, the default when the JSON omits the interval, shows as "0 s".
            get { return string.Format("{0} s", PollingInterval); }
        }

        #endregion Properties

        #region Methods

        public override object Clone()
        {
            return new GridVisValue {
                Value = Value,
                Type = Type,
                Unit = Unit,
                ValueName = ValueName,
                TypeName = TypeName,
                PollingInterval = PollingInterval,
            };
        }

        public override void Update(object other)
        {
            // A null argument or one of another type leaves this object unchanged; Value and Type
            // are never copied, which keeps Key stable.
            var member = other as GridVisValue;

            if (member != null)
            {
                Unit = member.Unit;
                ValueName = member.ValueName;
                TypeName = member.TypeName;
                PollingInterval = member.PollingInterval;
            }
        }

        #endregion Methods

        #endregion TreeviewElement
    }
}
