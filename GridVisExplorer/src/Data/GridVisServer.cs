using ConfigImport;
using ConfigImport.Attributes;

namespace nxaPlugin.GridVis.Data
{
    /// <summary>
    /// A measurement server, one line of xio.GridVis.ServerDefinitions.dat.
    /// </summary>
    public class GridVisServer : ConfigBase
    {
        [ConfigCsv(0)]
        public string Name { get; set; }

        [ConfigCsv(1)]
        public string Url { get; set; }
    }
}
