/*
 * Marker attribute with no members; only its presence carries meaning.
 */
using System;

namespace ConfigImport.Attributes
{
    public class ImportUpdateAttribute : Attribute
    {
        public ImportUpdateAttribute()
        {
        }
    }
}
