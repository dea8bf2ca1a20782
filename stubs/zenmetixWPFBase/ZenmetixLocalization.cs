// Stand-in for the maker's WPF base library (Localization): the texts are the string resources of the running
// application, copied once so that worker threads may read them too.
using System.Collections.Generic;
using System.Windows;

namespace zenmetixWPFBase.Localization
{
    public class ZenmetixLocalization
    {
        private static ZenmetixLocalization sInstance__;
        private readonly Dictionary<string, string> mTexts__ = new Dictionary<string, string>();

        private ZenmetixLocalization()
        {
            var resources = Application.Current?.Resources;
            if (resources == null)
            {
                return;
            }
            foreach (var key in resources.Keys)
            {
                if (resources[key] is string text)
                {
                    mTexts__[key.ToString()] = text;
                }
            }
        }

        public static ZenmetixLocalization Instance => sInstance__ ?? (sInstance__ = new ZenmetixLocalization());

        /// <summary>
        /// The text for a key, or null for an unknown key.
        /// </summary>
        public string GetLanguage(string key)
        {
            return mTexts__.TryGetValue(key, out var text) ? text : null;
        }
    }
}
