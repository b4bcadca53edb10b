using System;

namespace Dalnonix.Lorlatix.Client.Utils
{
    /// <summary>
    /// Member names are the accepted spellings for ParseVariantIndexingStrategy, so renaming one
    /// breaks any stored configuration strings.
    /// </summary>
    public enum VariantIndexingStrategy
    {
        SeparateDocuments,
        VariantAttributesRollUp,
        VariantAsChildOfParent
    }

    public static class StringExtensionsForVariantIndexingStrategy
    {
        /// <summary>
        /// Parses a string into its corresponding variant indexing strategy enum value.
        /// </summary>
        /// <param name="strategy">Variant indexing strategy string value intended to be used as a case insensitive argument for converting to its corresponding variant indexing strategy enum value.</param>
        public static VariantIndexingStrategy ParseVariantIndexingStrategy(this string strategy)
        {
            // The match ignores case, so "separatedocuments" parses. Enum.TryParse also accepts
            // numeric strings such as "1", even ones outside the defined members.
            if (Enum.TryParse(strategy, true, out VariantIndexingStrategy variantIndexingStrategy))
            {
                return variantIndexingStrategy;
            }
            
            // A null, empty or unknown value ends up here instead of falling back to a default
            // strategy.
            throw new NotSupportedException("The provided variant indexing strategy '" + strategy + "' is not a valid strategy.");
        }
    }
}
