/*
 * Declares the "elvomex" configuration section as two nested elements: "api" for the service
 * address and key used by APIClient, and "document" for the default part space and culture used by
 * ElvomexClient. Both readers fetch it anew through ConfigurationManager and treat a null result
 * as no section, falling back to their own defaults.
 */
using System.Configuration;

namespace Elvomex.Config
{
    /// <summary>
    /// The "elvomex" section read through ConfigurationManager; it needs both an "api" and a
    /// "document" child.
    /// </summary>
    internal class ElvomexConfigurationSection : ConfigurationSection
    {
        private static ConfigurationProperty api;
        private static ConfigurationProperty document;
        private static ConfigurationPropertyCollection properties;

        static ElvomexConfigurationSection()
        {
            // Each child is registered with its element type, so the configuration system builds
            // the matching element class from the corresponding XML child.
            api = new ConfigurationProperty("api", typeof(ElvomexConfigurationAPIElement), null, ConfigurationPropertyOptions.IsRequired);
            document = new ConfigurationProperty("document", typeof(ElvomexConfigurationDocumentElement), null, ConfigurationPropertyOptions.IsRequired);
            
            properties = new ConfigurationPropertyCollection();
            properties.Add(api);
            properties.Add(document);
        }
        
        [ConfigurationProperty("api", IsRequired = true)]
        internal ElvomexConfigurationAPIElement Api
        {
            get
            {
                // The cast matches the type given when the property was registered in the static
                // constructor.
                return (ElvomexConfigurationAPIElement)this[api];
            }
        }

        [ConfigurationProperty("document", IsRequired = true)]
        internal ElvomexConfigurationDocumentElement Document
        {
            get
            {
                return (ElvomexConfigurationDocumentElement)this[document];
            }
        }
    }
}
