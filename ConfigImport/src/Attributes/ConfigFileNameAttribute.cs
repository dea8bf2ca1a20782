/*
 * Attribute naming a file for a type, with a static helper that looks the attribute up on a given
 * type through reflection.
 */
using System;

namespace ConfigImport.Attributes
{
    public class ConfigFileNameAttribute : Attribute
    {
        public string FileName { get; }

        public ConfigFileNameAttribute(string fileName)
        {
            this.FileName = fileName;
        }

        /// <summary>
        /// Inherited attributes count too. Returns true with the first attribute in the returned
        /// array when one exists; otherwise returns false with a null out value.
        /// </summary>
        public static bool IsConfigFile(Type type, out ConfigFileNameAttribute configAtt)
        {
            object[] fileNames = type.GetCustomAttributes(typeof(ConfigFileNameAttribute), true);
            if (fileNames.Length == 0)
            {
                configAtt = null;
                return false;
            }
            configAtt = fileNames[0] as ConfigFileNameAttribute;
            return true;
        }
    }
}
