/*
 * Mutable formatting options read by StyleSheetWriter. Defaults are tab indentation,
 * Environment.NewLine, two newlines between rules, one after the last rule, and fresh nested
 * settings objects.
 */
using System;

namespace Turbine.Unity.Styling
{
    /// <summary>Represents options for formatting <see cref="IStyleSheet"/>.</summary>
    public class StyleSheetWriterSettings
    {
        public StyleSheetWriterSettings()
        {
        }

        public string Indentation { get; set; } = "\t";

        public string NewLine { get; set; } = Environment.NewLine;

        public StyleRuleWriterSettings StyleRuleSettings { get; set; } = new StyleRuleWriterSettings();

        public int NewLinesLinesBetweenStyleRules { get; set; } = 2;

        public int EmptyLinesAfterLastStyleRule { get; set; } = 1;

        public StyleSheetSelectorWriterSettings SelectorSettings { get; set; } = new StyleSheetSelectorWriterSettings();

        public StyleRuleDefinitionWriterSettings StyleRuleDefinitionSettings { get; set; } = new StyleRuleDefinitionWriterSettings();

        /// <summary>
        /// Default is one shared mutable instance, so changing its properties changes what every
        /// holder of it sees.
        /// </summary>
        public static readonly StyleSheetWriterSettings Default = new StyleSheetWriterSettings();
    }
}
