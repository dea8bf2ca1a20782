/*
 * Marker attribute with no members or data; only its presence carries meaning.
 */
using System;

namespace ConfigImport.Attributes
{
    public class ConfigAttributeIsCommentCsv : Attribute
    {
        public ConfigAttributeIsCommentCsv()
        {
        }
    }
}
