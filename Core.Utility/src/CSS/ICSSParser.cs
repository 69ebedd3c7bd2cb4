/*
 * Contract for a style-sheet parser that reads CSS text or a file and exposes the result as
 * selector entries, each holding a list of property and value pairs.
 */
using System.Collections;
using System.Collections.Generic;

namespace Core.Utility.CSS
{
    public interface ICSSParser : IEnumerable<KeyValuePair<string, List<KeyValuePair<string, string>>>>, IEnumerable
    {
        string StyleSheet { get; set; }

        IEnumerable<KeyValuePair<string, List<KeyValuePair<string, string>>>> Styles { get; }

        /// <summary>
        /// Classes and Elements are dictionaries of name to property dictionaries, so a repeated
        /// key keeps one value, unlike the list pairs in Styles.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> Classes { get; }

        Dictionary<string, Dictionary<string, string>> Elements { get; }

        void Clear();

        void Read(string CascadingStyleSheet);

        void ReadCSSFile(string Path);
    }
}
