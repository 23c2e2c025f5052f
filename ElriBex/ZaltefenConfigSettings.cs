using System.Collections.Specialized;

namespace ElriBex
{
    public static class ZaltefenConfigSettings
    {
        /// <summary>
        /// Value of a setting (such as an appSettings key of App.config), or null when it is not there.
        /// </summary>
        public static string GetConfigValueAsString(NameValueCollection settings, string key)
        {
            // A null collection or a null or empty key gives null instead of throwing, the same
            // result as an absent key.
            if (settings == null || string.IsNullOrEmpty(key))
            {
                return null;
            }

            return settings[key];
        }
    }
}
