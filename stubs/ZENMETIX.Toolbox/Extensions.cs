// Stand-in for the Toolbox's Data.Extensions (the maker's library): only the members this project calls.
using System;

namespace ZENMETIX.Toolbox.Data.Extensions
{
    public static class DataExtensions
    {
        public static bool IsNullableType(this Type self)
        {
            return self.IsGenericType && self.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public static bool IsNullOrEmpty(this string self)
        {
            return string.IsNullOrEmpty(self);
        }

        public static bool HasData(this string self)
        {
            return !string.IsNullOrEmpty(self);
        }

        public static string Append(this string self, string text)
        {
            return self + text;
        }

        public static string RemoveEndIfPresent(this string self, string end)
        {
            return self.EndsWith(end, StringComparison.Ordinal) ? self.Substring(0, self.Length - end.Length) : self;
        }
    }
}
