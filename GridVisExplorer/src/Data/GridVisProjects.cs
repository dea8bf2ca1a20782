/*
 * Deserializes a JSON "project" array into project records and adapts each one for TreeviewElement
 * use. The project name serves as both display text and key. ServerName is excluded from JSON and
 * has to be assigned in code after deserialization; Clone carries it over but Update does not.
 * Update refreshes only the device count, status texts and path, and leaves the name untouched so
 * the key stays the same.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GridVisExplorer.ViewModel.Data
{
    public class GridVisProjects
    {
        #region Properties
        
        /// <summary>
        /// Matches the JSON array named "project"; Projects stays null if that array is missing.
        /// </summary>
        [JsonProperty("project")]
        public List<GridVisProject> Projects { get; set; }

        #endregion Properties
    }

    public class GridVisProject : TreeviewElement
    {
        #region Properties

        /// <summary>
        /// Neither read from nor written to JSON, so it is null until code assigns it.
        /// </summary>
        [JsonIgnore]
        public string ServerName { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// number of GridVis.Devices
        /// </summary>
        [JsonProperty("numberOfDevices")]
        public long NumberOfDevices { get; set; }

        /// <summary>
        /// DisplayStatus of Project
        /// </summary>
        [JsonProperty("displayStatus")]
        public string DisplayStatus { get; set; }

        /// <summary>
        /// Status of Project
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Filepath of GridVis Project
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        #endregion Properties

        #region TreeviewElement

        #region Properties

        public override string ViewName
        {
            // A null Name yields null display text and a null key, whereas the device and value
            // types always build a string.
            get { return Name; }
        }

        public override string Key
        {
            get { return Name; }
        }

        public override string Meta
        {
            get { return ""; }
        }

        #endregion Properties

        #region Methods

        public override void Update(object other)
        {
            // A null argument or one of another type leaves this object untouched.
            var member = other as GridVisProject;

            if (member != null)
            {
                // Name and ServerName are left as they are, so Key is unchanged by an update.
                NumberOfDevices = member.NumberOfDevices;
                DisplayStatus = member.DisplayStatus;
                Status = member.Status;
                Path = member.Path;
            }
        }

        public override object Clone()
        {
            return new GridVisProject
            {
                ServerName = ServerName,
                Name = Name,
                NumberOfDevices = NumberOfDevices,
                DisplayStatus = DisplayStatus,
                Status = Status,
                Path = Path,
            };
        }

        #endregion Methods

        #endregion TreeviewElement
    }
}
