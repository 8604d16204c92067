/*
 * Maps the "api" child element of the configuration section, whose url and key attributes give
 * APIClient its base address and key.
 */
using System;
using System.Configuration;

namespace Elvomex.Config
{
    internal class ElvomexConfigurationAPIElement : ConfigurationElement
    {
        private static ConfigurationProperty url;
        private static ConfigurationProperty key;
        private static ConfigurationPropertyCollection properties;

        static ElvomexConfigurationAPIElement()
        {
            // Both attributes are required, so configuration loading fails if either is missing.
            url = new ConfigurationProperty("url", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            key = new ConfigurationProperty("key", typeof(string), null, ConfigurationPropertyOptions.IsRequired);

            properties = new ConfigurationPropertyCollection();
            properties.Add(url);
            properties.Add(key);
        }
        
        [ConfigurationProperty("url", IsRequired = true)]
        internal string Url
        {
            get 
            { 
                // Convert.ToString turns a null stored value into an empty string rather than
                // null.
                return Convert.ToString(this[url]); 
            }
        }

        [ConfigurationProperty("key", IsRequired = true)]
        internal string Key
        {
            get 
            {
                return Convert.ToString(this[key]); 
            }
        }
    }
}
