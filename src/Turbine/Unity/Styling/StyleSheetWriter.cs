/*
 * Serializes style sheets to CSS-like text on a TextWriter. A sheet writes each rule, and a rule
 * writes indentation, its selector, braces and definitions. Selectors go either to a list or to a
 * sequence of elements, and each element emits its own CssText. Whitespace and separators come
 * from Settings; when Settings or a nested settings object is null, each choice falls back to a
 * hard-coded value: tab, Environment.NewLine, one newline, no optional spaces, one definition
 * indent level. IndentationLevel is shared state that prefixes rule lines, and the writer never
 * changes it itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using static Turbine.Guard;
namespace Turbine.Unity.Styling
{
    /// <summary>Provides methods for serializing a <see cref="IStyleSheet"/> to string.</summary>
    public class StyleSheetWriter : DisposableObject
    {
        /// <summary>
        /// By default the writer owns the TextWriter and disposes it on disposal; pass false to
        /// keep it open.
        /// </summary>
        public StyleSheetWriter(TextWriter writer, bool disposeBaseWriter = true)
        {
            Argument.IsNotNull(writer, "writer");

            this.writer = writer;
            this.disposeBaseWriter = disposeBaseWriter;
        }

        /// <summary>
        /// The constructor leaves this null, so the fallbacks apply until it is set. These
        /// fallbacks differ from StyleSheetWriterSettings.Default, which writes 2 newlines between
        /// rules instead of 1.
        /// </summary>
        public StyleSheetWriterSettings Settings
        {
            get;
            set;
        }

        public int IndentationLevel
        {
            get;
            set;
        }

        public static string GetSelectorString(ISelectorBase selector)
        {
            using (var stringWriter = new StringWriter())
            {
                // False keeps the StringWriter from being disposed through the inner writer; the
                // using block disposes it after ToString. With Settings null, list entries are
                // joined by a bare comma, so two selectors rendering as X and Y give "X,Y".
                var styleSheetWriter = new StyleSheetWriter(stringWriter, false);

                styleSheetWriter.Write(selector);

                return stringWriter.ToString();
            }
        }

        protected override void OnDisposed()
        {
            if (disposeBaseWriter)
            {
                writer.Dispose();
            }

            base.OnDisposed();
        }

        #region Write methods

        public void WriteIndentation(int level = -1)
        {
            // The default of -1 means "use IndentationLevel"; an explicit 0 writes nothing.
            if (level < 0)
            {
                level = IndentationLevel;
            }

            for (int i = 0; i < level; ++i)
            {
                // The indentation string is written once per level; with a tab and level 2 that is
                // two tabs.
                writer.Write(Settings?.Indentation ?? "\t");
            }
        }

        public void WriteNewLine()
        {
            writer.Write(Settings?.NewLine ?? Environment.NewLine);
        }

        public void Write(IStyleSheet styleSheet)
        {
            for (int i = 0; i < styleSheet.Rules.Count; ++i)
            {
                StyleRule styleRule = styleSheet.Rules[i];

                Write(styleRule);

                int newLinesToWrite;

                // A rule ends at its closing brace with no newline, so these counts include the
                // line terminator. With Default settings and three rules, the first two are each
                // followed by 2 newlines (one blank line) and the last by 1. An empty sheet writes
                // nothing.
                if (i >= styleSheet.Rules.Count - 1)
                {
                    newLinesToWrite = Settings?.EmptyLinesAfterLastStyleRule ?? 1;
                }
                else
                {
                    newLinesToWrite = Settings?.NewLinesLinesBetweenStyleRules ?? 1;
                }

                for (int j = 0; j < newLinesToWrite; ++j)
                {
                    WriteNewLine();
                }
            }
        }

        public void Write(IStyleRule styleRule)
        {
            WriteIndentation();

            Write(styleRule.SelectorBase);

            // A brace on a new line takes priority; the space option is only consulted when that
            // is off.
            if (Settings?.StyleRuleSettings?.PlaceCurlyBracketOnNewLine == true)
            {
                WriteNewLine();
                WriteIndentation();
            }
            else if (Settings?.StyleRuleSettings?.WriteSpaceBeforeCurlyBracket == true)
            {
                writer.Write(' ');
            }

            writer.Write('{');

            WriteNewLine();

            for (var i = 0; i < styleRule.Definitions.Count; ++i)
            {
                IStyleRuleDefinition styleRuleDefinition = styleRule.Definitions[i];

                // A definition is indented by IndentationLevel plus DefinitionIndentation levels.
                // For example, level 1 plus 1 with tab indentation gives two tabs.
                WriteIndentation();
                WriteIndentation(Settings?.StyleRuleSettings?.DefinitionIndentation ?? 1);

                Write(styleRuleDefinition);

                int newLinesToWrite;

                // The default of one newline after the last definition puts the closing brace on
                // its own line. A rule with no definitions produces "{", a newline, then "}".
                if (i >= styleRule.Definitions.Count - 1)
                {
                    newLinesToWrite = Settings?.StyleRuleSettings?.NewLinesToWriteAfterLeastDefinition ?? 1;
                }
                else
                {
                    newLinesToWrite = Settings?.StyleRuleSettings?.NewLinesToWriteBetweenDefinitions ?? 1;
                }

                for (var j = 0; j < newLinesToWrite; ++j)
                {
                    WriteNewLine();
                }
            }

            WriteIndentation();
            // No newline follows the brace; Write(IStyleSheet) adds the separating newlines.
            writer.Write('}');
        }

        public void Write(ISelectorBase selectorBase)
        {
            // The list test comes first, so an object implementing both interfaces is written as a
            // list. Any other ISelectorBase produces no output.
            if (selectorBase is IList<ISelectorBase> selectorList)
            {
                Write(selectorList);
                return;
            }

            if (selectorBase is ISelector selector)
            {
                Write(selector);
                return;
            }
        }

        public void Write(IList<ISelectorBase> selectorList)
        {
            for (int i = 0; i < selectorList.Count; ++i)
            {
                ISelectorBase selectorBase = selectorList[i];
                // Entries are written recursively, so nested lists are flattened into the same
                // comma-separated output.
                Write(selectorBase);

                // Separators go only between entries. Putting each selector on its own line
                // overrides the space-after-comma option.
                if (i < selectorList.Count - 1)
                {
                    if (Settings?.SelectorSettings?.WriteSpaceBeforeComma == true)
                    {
                        writer.Write(' ');
                    }

                    writer.Write(',');

                    if (Settings?.SelectorSettings?.WriteSelectorsOnIndividualLines == true)
                    {
                        WriteNewLine();
                        WriteIndentation();
                    }
                    else if (Settings?.SelectorSettings?.WriteSpaceAfterComma == true)
                    {
                        writer.Write(' ');
                    }
                }
            }
        }

        public void Write(ISelector selector)
        {
            // Elements are concatenated with no separator; combinators supply their own space
            // through CssText.
            for (var i = 0; i < selector.Elements.Count; ++i)
            {
                ISelectorElement selectorElement = selector.Elements[i];
                Write(selectorElement);
            }
        }

        public void Write(ISelectorElement selectorElement)
        {
            writer.Write(selectorElement.CssText);
        }

        public void Write(IStyleRuleDefinition definition)
        {
            writer.Write(definition.PropertyName);

            if (Settings?.StyleRuleDefinitionSettings?.PlaceSpaceBeforeColon == true)
            {
                writer.Write(' ');
            }

            writer.Write(':');

            if (Settings?.StyleRuleDefinitionSettings?.PlaceSpaceAfterColon == true)
            {
                writer.Write(' ');
            }

            // The raw value is written verbatim. For example, "color" and "red" with both
            // colon-space options off give "color:red;".
            writer.Write(definition.RawValue);
            writer.Write(';');
        }

        #endregion

        private TextWriter writer;
        private bool disposeBaseWriter;
    }
}
