/*
 * Maps the "document" child element of the configuration section; ElvomexClient.CreateDocument
 * copies its two values into each new document in place of its built-in defaults.
 */
using System;
using System.Configuration;

namespace Elvomex.Config
{
    internal class ElvomexConfigurationDocumentElement : ConfigurationElement
    {
        private static ConfigurationProperty defaultPartSpace;
        private static ConfigurationProperty defaultCulture;
        private static ConfigurationPropertyCollection properties;

        static ElvomexConfigurationDocumentElement()
        {
            // Both attributes are required, so a section lacking either fails when configuration
            // is loaded.
            defaultPartSpace = new ConfigurationProperty("defaultPartSpace", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            defaultCulture = new ConfigurationProperty("defaultCulture", typeof(string), null, ConfigurationPropertyOptions.IsRequired);

            properties = new ConfigurationPropertyCollection();
            properties.Add(defaultPartSpace);
            properties.Add(defaultCulture);
        }
        
        [ConfigurationProperty("defaultPartSpace", IsRequired = true)]
        internal string DefaultPartSpace
        {
            get 
            { 
                // Returns an empty string rather than null when the stored value is null, through
                // Convert.ToString.
                return Convert.ToString(this[defaultPartSpace]); 
            }
        }

        [ConfigurationProperty("defaultCulture", IsRequired = true)]
        internal string DefaultCulture
        {
            get 
            {
                return Convert.ToString(this[defaultCulture]); 
            }
        }
    }
}
