// Stand-in for the Toolbox's BMS part (the maker's library): where the local server keeps its data files.
// The folder is taken from the environment variable ZENMETIX_DATA_DIR, else the folder "Data" beside the program.
using System;
using System.IO;

namespace ZENMETIX.Toolbox.BMS
{
    public static class ServerRegistrySettings
    {
        public enum BmsServerType { EmbeddedLocal }
    }

    public class BmsInfoProvider
    {
        /// <summary>
        /// Only the embedded local server is known here, so the type chooses nothing.
        /// </summary>
        public BmsInfoProvider(ServerRegistrySettings.BmsServerType serverType)
        {
        }

        /// <summary>
        /// The data folder, made when it is not there yet.
        /// </summary>
        public string GetDataFilesDirectory()
        {
            var directory = Environment.GetEnvironmentVariable("ZENMETIX_DATA_DIR");
            if (string.IsNullOrEmpty(directory))
            {
                directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            }
            return Directory.CreateDirectory(directory).FullName;
        }
    }
}
