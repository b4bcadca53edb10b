/*
 * Builds a LorlatixSettings object by filling its public properties from appSettings, trying a
 * language key before the default key, and lists the engine languages from one comma-separated
 * key. Each found string is parsed into the property's type, with a separate case for
 * VariantIndexingStrategy.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using Dalnonix.Lorlatix.Client.Utils;

namespace Dalnonix.Lorlatix.Connector.Configuration
{
    /// <summary>
    /// Reads the settings from appSettings: "Lorlatix:Languages" lists the engine languages,
    /// "Lorlatix:&lt;Property&gt;" gives each default and "Lorlatix:&lt;language&gt;:&lt;Property&gt;"
    /// overrides it for one language.
    /// </summary>
    public class LorlatixSettingsProvider : ILorlatixSettingsProvider
    {
        private const string Prefix = "Lorlatix:";

        public LorlatixSettings GetSettings(CultureInfo culture = null)
        {
            var settings = new LorlatixSettings();
            foreach (var property in typeof(LorlatixSettings).GetProperties())
            {
                // For culture sv-SE and a property P the keys tried are "Lorlatix:sv-SE:P" and
                // then "Lorlatix:P"; with no culture only the second is tried.
                var value = (culture == null ? null : ConfigurationManager.AppSettings[Prefix + culture.Name + ":" + property.Name])
                            ?? ConfigurationManager.AppSettings[Prefix + property.Name];
                // A property with neither key keeps the value LorlatixSettings gives it when
                // constructed.
                if (value != null)
                {
                    property.SetValue(settings, Parse(value, property.PropertyType));
                }
            }

            return settings;
        }

        public List<string> GetAllEngineLanguages()
        {
            // A missing key gives an empty list; " en, sv,,de" gives ["en", "sv", "de"].
            return (ConfigurationManager.AppSettings[Prefix + "Languages"] ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .ToList();
        }

        private static object Parse(string value, Type type)
        {
            if (type == typeof(VariantIndexingStrategy))
            {
                return value.ParseVariantIndexingStrategy();
            }

            // The invariant culture makes "1.5" parse the same whatever the server culture.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
