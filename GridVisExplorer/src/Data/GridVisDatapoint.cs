/*
 * The ConfigCsv indices 0 to 9 fix each property's column within the line, in the order the
 * properties are declared.
 */
using ConfigImport;
using ConfigImport.Attributes;

namespace nxaPlugin.GridVis.Data
{
    /// <summary>
    /// A polled value of a server's device, one line of xio.GridVis.DatapointDefinitions.dat.
    /// </summary>
    public class GridVisDatapoint : ConfigBase
    {
        [ConfigCsv(0)]
        public string ServerName { get; set; }

        [ConfigCsv(1)]
        public string ProjectName { get; set; }

        /// <summary>
        /// DeviceId is an int? while PollingIntervalInSec in column 7 is a plain int, so only the
        /// device id can hold no value.
        /// </summary>
        [ConfigCsv(2)]
        public int? DeviceId { get; set; }

        [ConfigCsv(3)]
        public string DeviceName { get; set; }

        [ConfigCsv(4)]
        public string Value { get; set; }

        [ConfigCsv(5)]
        public string Type { get; set; }

        [ConfigCsv(6)]
        public string Unit { get; set; }

        [ConfigCsv(7)]
        public int PollingIntervalInSec { get; set; }

        [ConfigCsv(8)]
        public string ValueName { get; set; }

        [ConfigCsv(9)]
        public string TypeName { get; set; }
    }
}
