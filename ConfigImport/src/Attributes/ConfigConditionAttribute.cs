/*
 * Attribute pairing a read-or-write direction with a condition, and testing a value against that
 * condition. Evaluate sends strings to a string-specific check and handles every other value with
 * a null test. As a result, HasData means non-empty only for strings.
 */
using System;

namespace ConfigImport.Attributes
{
    public class ConfigConditionAttribute : Attribute
    {
        public enum ConfigConditonMethod
        {
            None,
            NotNull,
            HasData
        }
        public enum ConfigMethod
        {
            Read,
            Write
        }

        public ConfigConditionAttribute(ConfigMethod method, ConfigConditonMethod condition)
        {
            Method = method;
            ConfigConditon = condition;
        }


        public ConfigMethod Method { get; set; }
        public ConfigConditonMethod ConfigConditon { get; protected set; }

        protected bool EvaluateString(string data)
        {
            switch (ConfigConditon)
            {
                case ConfigConditonMethod.NotNull: return (data != null);
                case ConfigConditonMethod.HasData: return !string.IsNullOrEmpty(data);
            }
            return true; // if not a valid method, just continue.
        }

        public bool Evaluate(object data)
        {
            // A null string fails the 'is string' test and falls to the switch below, which gives
            // the same result EvaluateString would: false for NotNull and HasData, true for None.
            if(data is string)
            {
                return EvaluateString(data as string);
            }
            switch (ConfigConditon)
            {
                case ConfigConditonMethod.NotNull:
                // For non-string values HasData reduces to NotNull, so a boxed 0 or an empty list
                // passes.
                case ConfigConditonMethod.HasData: return (data != null);
            }
            return true; // if not a valid method, just continue.
        }
    }
}
