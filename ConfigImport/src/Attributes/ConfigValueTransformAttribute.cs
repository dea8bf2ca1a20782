/*
 * Attribute holding a pair of object-to-object transforms, one for reading a value and one for
 * writing it. The transforms come either from a built-in style enum, which GetDelegate maps to
 * private instance methods, or from public methods looked up by name on supplied types. A
 * direction that is not given falls back to an identity delegate that returns its input unchanged.
 * The built-in string transforms pass null, empty and non-string input through untouched.
 */
using System;

namespace ConfigImport.Attributes
{
    public class ConfigValueTransformAttribute : Attribute
    {
        public enum ConfigValueTransform
        {
            None,
            ToUpper,
            ToLower,
            FirstUpElseDown,
            BoolToBmsString
        };

        public delegate object TransformDelegate(object invalue);

        public ConfigValueTransformAttribute(ConfigValueTransform readConvert, ConfigValueTransform writeConvert)
        {
            this.ReadTransform = GetDelegate(readConvert);
            this.WriteTransform = GetDelegate(writeConvert);
        }

        /// <summary>
        /// GetMethod looks up a public method by name and throws if several overloads share that
        /// name. If the method is missing, or its signature doesn't match TransformDelegate,
        /// CreateDelegate throws.
        /// </summary>
        public ConfigValueTransformAttribute(Type readType, string readName, Type writeType, string writeName)
        {
            if(readType != null && !string.IsNullOrEmpty(readName) )
            {
                ReadTransform = (TransformDelegate)Delegate.CreateDelegate(typeof(TransformDelegate), readType.GetMethod(readName));
            }
            else
            {
                // A null type or an empty name leaves this direction as an identity transform.
                ReadTransform = delegate (object invalue) { return invalue; };
            }
            if (writeType != null && !string.IsNullOrEmpty(writeName))
            {
                WriteTransform = (TransformDelegate)Delegate.CreateDelegate(typeof(TransformDelegate), writeType.GetMethod(writeName));
            }
            else
            {
                WriteTransform = delegate (object invalue) { return invalue; };
            }
        }

        private object ToUpper(object inValue)
        {
            string s = inValue as string;
            if (!string.IsNullOrEmpty(s))
            {
                return s.ToUpperInvariant();
            }
            return inValue;
        }
        private object ToLower(object inValue)
        {
            string s = inValue as string;
            if (!string.IsNullOrEmpty(s))
            {
                return s.ToLowerInvariant();
            }
            return inValue;
        }
        private object FirstUpElseDown(object inValue)
        {
            string s = inValue as string;
            if (!string.IsNullOrEmpty(s))
            {
                // Lowercasing before taking the first character turns "hELLO" into "H" plus
                // "ello", giving "Hello"; a one-character "x" yields just "X".
                string first = s.ToLowerInvariant().Substring(0, 1).ToUpperInvariant();
                if (s.Length > 1)
                {
                    return first + s.ToLowerInvariant().Substring(1);
                }
                else
                {
                    return first;
                }
            }
            return inValue;
        }

        private object BoolToBmsString(object inValue)
        {
            // Only a boxed bool becomes "T" or "F"; any other value, including null, fails the
            // nullable cast and is returned as is.
            bool? b = inValue as bool?;
            if (!b.HasValue)
            {
                return inValue;
            }
            if (b.Value)
            {
                return "T";
            }
            return "F";
        }

        /// <summary>
        /// None and any unlisted enum value map to a fresh identity delegate. The other cases are
        /// bound to this instance's private methods.
        /// </summary>
        protected TransformDelegate GetDelegate(ConfigValueTransform transformStyle)
        {
            switch (transformStyle)
            {
                case ConfigValueTransformAttribute.ConfigValueTransform.ToLower:
                    return ToLower;
                case ConfigValueTransformAttribute.ConfigValueTransform.ToUpper:
                    return ToUpper;
                case ConfigValueTransformAttribute.ConfigValueTransform.FirstUpElseDown:
                    return FirstUpElseDown;
                case ConfigValueTransformAttribute.ConfigValueTransform.BoolToBmsString:
                    return BoolToBmsString;
                default:
                    return delegate (object invalue) { return invalue; };
            }
        }


        public TransformDelegate ReadTransform { get; protected set; }
        public TransformDelegate WriteTransform { get; protected set; }
    }
}
