/*
 * Reads a style sheet into its rules in order: each selector with its property and value pairs.
 * A rule with several selectors (a, b { ... }) gives one entry per selector.
 */
namespace Core.Utility.CSS
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Parses style sheet text into an ordered list of selector entries, each paired with its
    /// declarations, and gives keyed views of them. Read strips comments, matches each brace block
    /// and appends one entry per comma-separated selector. Classes and Elements fold those entries
    /// into dictionaries in order, so later declarations override earlier ones.
    /// </summary>
    public class CSSParser : List<KeyValuePair<string, List<KeyValuePair<string, string>>>>, ICSSParser
    {
        public CSSParser()
        {
        }

        public CSSParser(string styleSheet)
        {
            Read(styleSheet);
        }

        public string StyleSheet { get; set; }

        public IEnumerable<KeyValuePair<string, List<KeyValuePair<string, string>>>> Styles => this;

        /// <summary>
        /// A class selector starts with a dot; every other selector, ids included, goes to
        /// Elements.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Classes => Select(rule => rule.Key.StartsWith("."));

        public Dictionary<string, Dictionary<string, string>> Elements => Select(rule => !rule.Key.StartsWith("."));

        /// <summary>
        /// Entries are appended to those already held, and a null sheet reads as empty.
        /// </summary>
        public void Read(string CascadingStyleSheet)
        {
            StyleSheet = CascadingStyleSheet ?? string.Empty;
            var css = Regex.Replace(StyleSheet, @"/\*.*?\*/", string.Empty, RegexOptions.Singleline);
            // A match needs a selector and a body with no braces inside them; group 1 is the
            // selector text, group 2 the declarations.
            foreach (Match rule in Regex.Matches(css, @"([^{}]+)\{([^{}]*)\}"))
            {
                // Each declaration splits at its first colon only, so a value like url(a:b) keeps
                // its colon; pieces without a colon, such as the empty text after a trailing
                // semicolon, are dropped.
                var properties = rule.Groups[2].Value.Split(';')
                    .Select(declaration => declaration.Split(new[] { ':' }, 2))
                    .Where(pair => pair.Length == 2)
                    .Select(pair => new KeyValuePair<string, string>(pair[0].Trim(), pair[1].Trim()))
                    .ToList();
                foreach (var selector in rule.Groups[1].Value.Split(','))
                {
                    Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(selector.Trim(), properties));
                }
            }
        }

        public void ReadCSSFile(string Path)
        {
            Read(File.ReadAllText(Path));
        }

        /// <summary>
        /// Example: .a{color:red} followed by .a{color:blue;margin:0} gives Classes[".a"] with
        /// color blue and margin 0.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> Select(System.Func<KeyValuePair<string, List<KeyValuePair<string, string>>>, bool> which)
        {
            var result = new Dictionary<string, Dictionary<string, string>>();
            foreach (var rule in this.Where(which))
            {
                if (!result.TryGetValue(rule.Key, out var properties))
                {
                    result[rule.Key] = properties = new Dictionary<string, string>();
                }
                foreach (var property in rule.Value)
                {
                    properties[property.Key] = property.Value;
                }
            }
            return result;
        }
    }
}
