/*
 * Attribute recording a ushort index, set through the constructor and publicly readable.
 */
using System;

namespace ConfigImport.Attributes
{
    public class ConfigCsvAttribute : Attribute
    {

        public ConfigCsvAttribute(ushort index, ushort count = 0 )
        {
            Index = index;
        }
        public ushort Index { get; protected set; }

    }
}
