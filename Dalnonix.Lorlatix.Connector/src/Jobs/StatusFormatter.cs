/*
 * Builds the HTML fragments that the indexing jobs append to their status reports. The language
 * start and end markers and FormatReport wrap text in the same styled pre block. AddDetails
 * indents three spaces per level of the report tree and adds one level for each nesting.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Jobs
{
    public class StatusFormatter
    {
        public static string FormatReport(IndexingReport report)
        {
            var result = "<pre style=\"width:800px;margin:0;padding:7px;\">" + report.Message;
            
            foreach (var indexingReport in report.Details)
            {
                // Top-level details start at depth 1, so each one is indented by three spaces
                // inside its own div.
                result += "<div>" + AddDetails(indexingReport, 1) + "</div>";
            }

            return result + "</pre>";
        }

        private static string AddDetails(IndexingReport report, int depth)
        {
            // Depth 1 gives three spaces and depth 2 gives six, so a child line sits three spaces
            // further in than its parent.
            var result = string.Concat(Enumerable.Repeat("   ", depth));
            result += report.Message + "\n";
            depth += 1;

            foreach (var indexingReport in report.Details)
            {
                result += AddDetails(indexingReport, depth);
            }

            return result;
        }

        public static string FormatTicks(long ticks)
        {
            // Ticks are Stopwatch ticks, so they are divided by Stopwatch.Frequency to get
            // seconds. With a frequency of 10,000,000, 15,000,000 ticks give 1.5 seconds, shown as
            // "00:00:01:500".
            return $"{TimeSpan.FromSeconds((double)ticks / Stopwatch.Frequency):hh\\:mm\\:ss\\:fff}";
        }

        public static string FormatLanguageIndexingStart(CultureInfo culture)
        {
            var result = "Indexing for language: " + culture.DisplayName + " started.";
            return "<pre style=\"width:800px;margin:0;padding:7px;\">" + result + "</pre>";
        }

        public static string FormatLanguageIndexingEnd(CultureInfo culture)
        {
            var result = "Indexing for language: " + culture.DisplayName + " finished.";
            return "<pre style=\"width:800px;margin:0;padding:7px;\">" + result + "</pre>";
        }
    }
}
