/*
 * Default IConfigBase implementation. Its constructor starts each instance Enabled with an empty
 * comment rather than null.
 */
namespace ConfigImport
{
    public class ConfigBase : IConfigBase
    {
        public ConfigBase()
        {
            State = ConfigState.Enabled;
            Comment = "";
        }
        public ConfigState State { get; set; }
        public string Comment { get; set; }
    }
}
