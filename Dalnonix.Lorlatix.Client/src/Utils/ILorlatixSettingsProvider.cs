using System.Collections.Generic;
using System.Globalization;

namespace Dalnonix.Lorlatix.Client.Utils
{
    /// <summary>
    /// A null culture asks for the default resolution. Implementations decide how a culture maps to
    /// an engine.
    /// </summary>
    public interface ILorlatixSettingsProvider
    {
        /// <summary>
        /// Gets the settings, resolved for the given language.
        /// </summary>
        LorlatixSettings GetSettings(CultureInfo culture = null);

        /// <summary>
        /// Get all the resolved engine languages keys supported in the configuration
        /// for example: en-us,en-gb
        /// </summary>
        List<string> GetAllEngineLanguages();
    }
}
