/*
 * Turns style sheet text into StyleRule objects and appends them to an IStyleSheet.
 * PopulateFromString pulls tokens from a StyleSheetReader. It skips whitespace and comments, logs
 * and skips @-rules, and hands every other token to ReadStyleRule, which consumes one rule,
 * normally through its closing brace. ReadStyleRule first builds selectors from type names,
 * #names, .classes, [component] lists and combinators, and checks that every selector ends with
 * the same component type. It then reads key: value definitions for that type. Type names are
 * resolved through the current StyleSystem, and problems are logged with line and column and then
 * skipped over.
 */
namespace Turbine.Unity.Styling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Turbine.Collections;
    using Turbine.Unity.Styling.Selectors;

    public class StyleSheetParser
        : IStyleSheetParser
    {
        public static IStyleSheetParser Default = new StyleSheetParser();
        
        #region Properties

        /// <summary>
        /// Initialised per instance with a logger for StyleSheetParser itself, so subclasses log
        /// under this class's name unless they replace it.
        /// </summary>
        public Turbine.Logging.ILogger Logger
        {
            get;
            set;
        } = Turbine.Logging.ILogManagerExtensions.GetLogger<StyleSheetParser>(Turbine.Logging.LogManager.Current);

        #endregion //Properties
        
        #region Constructors

        public StyleSheetParser()
        {
        }

        #endregion //Constructors

        #region IStyleSheetParser

        /// <summary>
        /// Appends to styleSheet.Rules without clearing what is already there. The reader sits on
        /// the first token of a rule when ReadStyleRule is called and is normally left on that
        /// rule's closing brace, so the next Read moves past it.
        /// </summary>
        public void PopulateFromString(IStyleSheet styleSheet
            , string source
            )
        {
            using (var reader = new StyleSheetReader(source))
            {
                while (reader.Read() != StyleSheetTokenType.None)
                {
                    switch (reader.TokenType)
                    {
                        case StyleSheetTokenType.Whitespace:
                        case StyleSheetTokenType.Comment:
                            break;
                        case StyleSheetTokenType.AtKeyword:
                            this.ReadAtKeywordRule(styleSheet
                                , reader);
                            break;
                        default: 
                            this.ReadStyleRule(styleSheet
                                , reader);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for unknown names; both callers log that as an unrecognized type and fail
        /// the rule. The resolver is taken from StyleSystem.Current at each call.
        /// </summary>
        protected virtual Type ResolveElementType(string elementName
            )
        {
            return StyleSystem.Current.StyleElementTypeResolver.ResolveElementType(elementName);
        }

        #endregion //IStyleSheetParser

        /// <summary>
        /// Only reports the @-rule: it skips to the next opening brace and then to the next closing
        /// brace, discarding the block's contents.
        /// </summary>
        protected virtual void ReadAtKeywordRule(IStyleSheet stylesheet
            , StyleSheetReader reader
            )
        {
            this.Logger.Error("@{0} rule is not supported. Skipping definition."
                , reader.RawValue);

            reader.ReadTo(StyleSheetTokenType.CurlyBracketOpen);
            reader.ReadTo(StyleSheetTokenType.CurlyBracketClose);
        }

        /// <summary>
        /// Works in two phases. The selector phase reads tokens until '{', building the selector in
        /// progress and moving it into selectors at each comma. After validation, the definition
        /// phase reads key: value pairs until '}' and adds one StyleRule whose element type is the
        /// type that every selector ends with. line and column mark where the rule began, for error
        /// messages.
        /// </summary>
        protected virtual void ReadStyleRule(IStyleSheet stylesheet
            , StyleSheetReader reader
            )
        {
            int line = reader.CurrentLine
                , column = reader.CurrentColumn;

            bool hasError = false;
            // selectorElements holds the selector being built, and selectors holds the finished
            // ones, one per comma-separated part.
            List<ISelectorElement> selectorElements = new List<ISelectorElement>();
            List<ISelector> selectors = new List<ISelector>();
            // Set by whitespace that follows a selector part; the next part then gets a descendant
            // step inserted in front of it.
            bool needsDescendant = false;
            // True when the class reader has already moved onto the next token, so the loop
            // condition must inspect the current token instead of reading another.
            bool skipRead = false;

            do
            {
                skipRead = false;

                switch (reader.TokenType)
                {
                    case StyleSheetTokenType.Identifier:
                    case StyleSheetTokenType.Hash:
                    case StyleSheetTokenType.Delimiter:
                        // A descendant step is inserted only before a type, a #name or a '.'
                        // class. A '>' after whitespace just clears the flag and becomes a child
                        // step instead. Examples: '#menu Button' gives Name, SelfOrDescendant,
                        // Type; '#menu .big' gives Name, NoopDescendant, Styles; 'Panel Button'
                        // gives Type, Descendant, Type.
                        if (needsDescendant
                            && (reader.TokenType != StyleSheetTokenType.Delimiter || reader.RawValue.Equals(".")))
                        {
                            bool lastIdentifier = reader.TokenType == StyleSheetTokenType.Identifier;
                            bool lastDelimiter = reader.TokenType == StyleSheetTokenType.Delimiter;

                            var lastSelector = selectorElements.LastOrDefault();

                            bool lastName = lastSelector is NameSelectorElement;
                            
                            if ((lastSelector is StylesSelectorElement || lastName)
                                && lastIdentifier)
                            {
                                selectorElements.Add(SelfOrDescendantSelectorElement.Instance);
                            }
                            else if (lastName && lastDelimiter)
                            {
                                selectorElements.Add(NoopDescendantSelectorElement.Instance);
                            }
                            else
                            {
                                selectorElements.Add(DescendantSelectorElement.Instance);
                            }
                        }
                        needsDescendant = false;
                        break;
                }

                switch (reader.TokenType)
                {
                    case StyleSheetTokenType.Hash:
                        selectorElements.Add(new NameSelectorElement((string)reader.Value));
                        break;
                    case StyleSheetTokenType.Identifier:
                        Type identifierType = this.ResolveElementType((string)reader.Value);
                        if (identifierType == null)
                        {
                            this.Logger.Error("{0}({1},{2}): Unrecognized type \"{3}\" found while processing selectors for style rule at ({4},{5})."
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , reader.RawValue
                                , line
                                , column);

                            hasError = true;
                            // In a do-while, continue jumps to the loop condition, which stops at
                            // once because hasError is now set.
                            continue;
                        }

                        selectorElements.Add(new TypeSelectorElement(identifierType));
                        break;
                    case StyleSheetTokenType.Delimiter:
                        switch (reader.RawValue)
                        {
                            // Reads a run such as '.big.red' into one StylesSelectorElement
                            // holding both names, and each '.' must be followed directly by an
                            // identifier. The inner loop stops on the first token that is not
                            // another '.', which leaves the reader on that token and is why
                            // skipRead is set.
                            case ".":
                                List<string> classes = new List<string>();

                                do
                                {
                                    if (reader.Read() != StyleSheetTokenType.Identifier)
                                    {
                                        hasError = true;
                                        break;
                                    }

                                    // Class names are taken from RawValue, whereas type names and
                                    // #names use Value.
                                    classes.Add(reader.RawValue);
                                }
                                while (reader.Read() == StyleSheetTokenType.Delimiter && reader.RawValue.Equals("."));

                                if (!hasError)
                                {
                                    selectorElements.Add(new StylesSelectorElement(classes));
                                }

                                skipRead = true;
                                break;
                            case ">":
                                selectorElements.Add(ChildSelectorElement.Instance);
                                break;
                            default:
                                hasError = true;
                                // As with the unknown type, this continue ends the selector loop
                                // because hasError is set.
                                continue;
                        }
                        break;
                    case StyleSheetTokenType.SquareBracketOpen:
                        // Reads a bracketed list such as '[Image, Button]' into one
                        // HasComponentsSelectorElement, skipping whitespace and requiring each
                        // name to resolve to a type. An empty list, a leading or trailing comma,
                        // or the end of input is an error.
                        List<Type> components = new List<Type>();

                        bool nextWillBeComponent = true;

                        while (true)
                        {
                            reader.Read();

                            if (reader.TokenType == StyleSheetTokenType.Whitespace)
                            {
                                continue;
                            }

                            if (reader.TokenType == StyleSheetTokenType.None)
                            {
                                hasError = true;
                                break;
                            }

                            if (nextWillBeComponent && reader.TokenType == StyleSheetTokenType.Identifier)
                            {
                                Type next = this.ResolveElementType((string)reader.Value);
                                if (next == null)
                                {
                                    this.Logger.Error("{0}({1},{2}): Unrecognized type \"{3}\" found while processing selectors for style rule at ({4},{5})."
                                        , stylesheet.Name
                                        , reader.CurrentLine
                                        , reader.CurrentColumn
                                        , reader.RawValue
                                        , line
                                        , column);

                                    hasError = true;
                                    break;
                                }

                                components.Add(next);
                                nextWillBeComponent = false;
                            }
                            else if (nextWillBeComponent)
                            {
                                hasError = true;
                                break;
                            }
                            else
                            {
                                if (reader.TokenType == StyleSheetTokenType.SquareBracketClose)
                                {
                                    break;
                                }
                                else if (reader.TokenType == StyleSheetTokenType.Comma)
                                {
                                    nextWillBeComponent = true;
                                }
                            }
                        }

                        // The breaks inside the while loop only leave that loop, so an error has
                        // to leave the switch here without adding the element.
                        if (hasError)
                        {
                            break;
                        }

                        selectorElements.Add(new HasComponentsSelectorElement(components));
                        break;
                    // Closes the current selector. Resetting needsDescendant stops 'A ,B' from
                    // starting the next selector with a descendant step, since the space before
                    // the comma had set the flag.
                    case StyleSheetTokenType.Comma:
                        if (selectorElements.Count > 0)
                        {
                            selectors.Add(new Selector(selectorElements));
                        }

                        selectorElements = new List<ISelectorElement>();
                        needsDescendant = false;
                        break;
                    // A ':name' part is read and dropped; it adds no selector element.
                    case StyleSheetTokenType.Colon:
                        if (reader.Read() != StyleSheetTokenType.Identifier)
                        {
                            hasError = true;
                        }
                        break;
                    case StyleSheetTokenType.Whitespace:
                        // Set only after a part of the current selector, not after a ">", so the
                        // next part is checked for a descendant step; the check clears it again.
                        needsDescendant = selectorElements.Count > 0 && !(selectorElements.LastOrDefault() is ChildSelectorElement);
                        break;
                    case StyleSheetTokenType.None:
                        this.Logger.Error("{0}({1},{2}): Unexpected end of file while processing selectors for style rule at ({3},{4})."
                            , stylesheet.Name
                            , reader.CurrentLine
                            , reader.CurrentColumn
                            , line
                            , column);
                        
                        hasError = true;
                        break;
                    case StyleSheetTokenType.Comment:
                        break;
                    // Reachable only as the first token of a rule, because every later '{' ends
                    // the loop in its condition; it adds nothing.
                    case StyleSheetTokenType.CurlyBracketOpen:
                        break;
                    default:
                        this.Logger.Error("{0}({1},{2}): Unexpected \"{3}\" token while processing selectors for style rule at ({4},{5})."
                            , stylesheet.Name
                            , reader.CurrentLine
                            , reader.CurrentColumn
                            , reader.RawValue
                            , line
                            , column);

                        hasError = true;
                        break;
                }
            }
            // Stops on an error, at end of input, or when the next token is '{' (after a class
            // run, the token already read is checked instead).
            while (!hasError
                && !reader.IsEndOfStream
                && (skipRead ? reader.TokenType != StyleSheetTokenType.CurlyBracketOpen : reader.Read() != StyleSheetTokenType.CurlyBracketOpen));

            // The last selector has no trailing comma, so it is added here; after an error the
            // partial selector is dropped.
            if (!hasError && selectorElements.Count > 0)
            {
                selectors.Add(new Selector(selectorElements));
            }

            // Also reached when every selector failed, so this error is logged in addition to the
            // one already reported.
            if (selectors.Count == 0)
            {
                hasError = true;

                this.Logger.Error("{0}({1},{2}): Style rule at ({3},{4}) has no selectors specified."
                    , stylesheet.Name
                    , reader.CurrentLine
                    , reader.CurrentColumn
                    , line
                    , column
                    );
            }

            // After a selector error the parser skips to the body, and if a '{' is found the body
            // is skipped as well so parsing resumes after its '}'.
            if (hasError)
            {
                reader.ReadTo(StyleSheetTokenType.CurlyBracketOpen);
            }

            // No '{' means the input ended, so nothing more is read for this rule.
            if (reader.TokenType != StyleSheetTokenType.CurlyBracketOpen)
            {
                return;
            }

            if (hasError)
            {
                reader.ReadTo(StyleSheetTokenType.CurlyBracketClose);
                return;
            }

            // Each selector must end with a type in its final part, and all selectors must end
            // with the same type, which becomes the rule's element type. Example: '#ok Button,
            // Button' gives Button for both selectors, while 'Button, Label' is rejected.
            TypeSelectorElement last = FindLastTypeSelected(selectors[0]);
            if (last == null) 
            {
                hasError = true;

                this.Logger.Error("{0}({1},{2}): Selector 1 for style rule at ({3},{4}) must end with a component type."
                    , stylesheet.Name
                    , reader.CurrentLine
                    , reader.CurrentColumn
                    , line
                    , column
                    );
            }

            for (int i = 1; i < selectors.Count; i++)
            {
                TypeSelectorElement nextLast = FindLastTypeSelected(selectors[i]);
                if (nextLast == null)
                {
                    hasError = true;

                    this.Logger.Error("{0}({1},{2}): Selector {3} for style rule at line {4}, column {5} must end with a component type."
                        , stylesheet.Name
                        , reader.CurrentLine
                        , reader.CurrentColumn
                        , i
                        , line
                        , column
                        );
                }
                
                if (last != null && nextLast != null && !last.Type.Equals(nextLast.Type))
                {
                    hasError = true;

                    this.Logger.Error("{0}({1},{2}): Selector {3} for style rule at line {4}, column {5} must end with the same component type \"{6}\" as the other selectors for the style rule."
                        , stylesheet.Name
                        , reader.CurrentLine
                        , reader.CurrentColumn
                        , i
                        , line
                        , column
                        , last.Type
                        );
                }
            }

            Type elementType = last != null ? last.Type : null;
            if (elementType == null)
            {
                hasError = true;

                this.Logger.Error("{0}({1},{2}): Error parsing style rule at ({3},{4}). The selector{5} reference unknown component type \"{6}\"."
                    , stylesheet.Name
                    , reader.CurrentLine
                    , reader.CurrentColumn
                    , line
                    , column
                    , Turbine.StringUtils.Pluralize(selectors.Count)
                    , elementType);
            }

            // Any validation failure drops the whole rule, including its body.
            if (hasError)
            {
                reader.ReadTo(StyleSheetTokenType.CurlyBracketClose);

                this.Logger.Trace("{0}({1},{2}): Resuming at curly brace after errors were found while parsing the selectors for style rule at ({3},{4})."
                    , stylesheet.Name
                    , reader.CurrentLine
                    , reader.CurrentColumn
                    , line
                    , column);

                return;
            }

            // Definitions follow the pattern key identifier, then ':' whose value is read raw. A
            // ';' is required before the next key but may be left out before '}'.
            bool expectKey = true;
            bool expectColon = false;
            bool expectPostDefinition = false;
            
            string key = "";

            // Position after the previous token; it is copied into valueStartLine and
            // valueStartColumn when a key is read, so errors point near where the definition
            // began.
            int definitionLine = reader.CurrentLine;
            int definitionColumn = reader.CurrentColumn;

            int valueStartLine = 0;
            int valueStartColumn = 0;

            NotifyList<IStyleRuleDefinition> definitions = new NotifyList<IStyleRuleDefinition>();

            while (!hasError && reader.Read() != StyleSheetTokenType.CurlyBracketClose)
            {
                switch (reader.TokenType)
                {
                    case StyleSheetTokenType.Identifier:
                        if (expectKey)
                        {
                            key = (string)reader.Value;

                            expectKey = false;
                            expectColon = true;

                            valueStartLine = definitionLine;
                            valueStartColumn = definitionColumn;
                        }
                        else
                        {
                            hasError = true;

                            this.Logger.Error("{0}({1},{2}): Unexpected \"{3}\" token while processing definitions for style rule at ({4},{5})."
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , reader.RawValue
                                , line
                                , column
                                );
                        }
                        break;
                    case StyleSheetTokenType.Colon:
                        hasError = !expectColon;
                        if (hasError)
                        {
                            this.Logger.Error("{0}({1},{2}): Unexpected \"{3}\" token while processing definition at ({4},{5}) for style rule at ({6},{7})."
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , reader.RawValue
                                , valueStartLine
                                , valueStartColumn
                                , line
                                , column
                                );
                        
                            break;
                        }

                        // The value after the colon is read as one raw token instead of being
                        // tokenised, and it is trimmed before use.
                        if (reader.ReadRawDefinitionValue() != StyleSheetTokenType.RawDefinitionValue)
                        {
                            hasError = true;
                            this.Logger.Error("{0}({1},{2}): Failed to read value for definition at ({3},{4}) for style rule at ({5},{6}). Got: {7}"
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , valueStartLine
                                , valueStartColumn
                                , line
                                , column
                                , reader.RawValue
                                );
                            break;
                        }

                        // A definition that fails to build is logged and left out, but hasError
                        // stays false, so the remaining definitions are still read.
                        try
                        {
                            var definition = new StyleRuleDefinition(elementType
                                , key
                                , reader.RawValue.Trim()
                                );

                            definitions.Add(definition);
                        }
                        catch (Exception definitionEx)
                        {
                            this.Logger.Error("{0}({1},{2}): Failed to parse definition at ({3},{4}) for style rule at ({5},{6}): {7}"
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , valueStartLine
                                , valueStartColumn
                                , line
                                , column
                                , definitionEx.Message);
                        }

                        expectColon = false;
                        expectPostDefinition = true;
                        break;
                    case StyleSheetTokenType.SemiColon:
                        hasError = !expectPostDefinition;
                        if (hasError)
                        {
                            this.Logger.Error("{0}({1},{2}): Unexpected \"{3}\" token while processing definition at ({4},{5}) for style rule at ({6},{7})."
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , reader.RawValue
                                , valueStartLine
                                , valueStartColumn
                                , line
                                , column
                                );
                        }

                        expectPostDefinition = false;
                        expectKey = true;
                        break;
                    case StyleSheetTokenType.Whitespace:
                        break;
                    default:
                        hasError = true;
                        this.Logger.Error("{0}({1},{2}): Unexpected \"{3}\" token while processing definition at ({4},{5}) for style rule at ({6},{7})."
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , reader.RawValue
                                , valueStartLine
                                , valueStartColumn
                                , line
                                , column
                                );
                        break;
                }

                // Try to recover from any definition parse error
                if (hasError)
                {
                    // Skips to the next ';' and resumes with the next definition. If '}' or the
                    // end of input comes first, hasError stays set, so the outer loop stops
                    // without reading past the brace. The rule is still added below with the
                    // definitions collected so far.
                    do
                    {
                        reader.Read();

                        if (reader.TokenType == StyleSheetTokenType.None)
                        {
                            this.Logger.Trace("{0}({1},{2}): End of file reached while attempting to recover from errors processing style definitions for style rule at ({3},{4})."
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , line
                                , column);
                            break;
                        }
                        else if (reader.TokenType == StyleSheetTokenType.SemiColon)
                        {
                            this.Logger.Trace("{0}({1},{2}): Semicolon found to recover from style definition parsing errors for style rule at ({3},{4})."
                                , stylesheet.Name
                                , reader.CurrentLine
                                , reader.CurrentColumn
                                , line
                                , column);

                            hasError = false;
                            break;
                        }
                    }
                    while (reader.TokenType != StyleSheetTokenType.CurlyBracketClose);

                    if (reader.TokenType == StyleSheetTokenType.CurlyBracketClose)
                    {
                        this.Logger.Trace("{0}({1},{2}): End of style rule found while attempting to recover from definition parsing errors for style rule at ({3},{4})."
                            , stylesheet.Name
                            , reader.CurrentLine
                            , reader.CurrentColumn
                            , line
                            , column);
                    }
                }

                definitionLine = reader.CurrentLine;
                definitionColumn = reader.CurrentColumn;
            }

            ISelectorBase outerSelector;

            // Several selectors are wrapped in a read-only SelectorList, and a single selector is
            // used directly.
            if (selectors.Count != 1)
            {
                outerSelector = new SelectorList(selectors.ToReadOnlyList());
            }
            else
            {
                outerSelector = selectors[0];
            }
            
            var rule = new StyleRule(outerSelector
                , elementType
                , definitions
                );

            stylesheet.Rules.Add(rule);
        }

        /// <summary>
        /// Walks back from the last element and returns the first TypeSelectorElement it meets, but
        /// gives up with null at a HierarchySelectorElement, so the type has to sit in the
        /// selector's final part. A selector with no type at all, such as '#ok', also gives null.
        /// </summary>
        private TypeSelectorElement FindLastTypeSelected(ISelector selector
            )
        {
            for (int i = selector.Elements.Count - 1; i >= 0; i--)
            {
                var el = selector.Elements[i];

                if (el is HierarchySelectorElement)
                {
                    return null;
                }

                if (el is TypeSelectorElement)
                {
                    return (TypeSelectorElement)el;
                }
            }

            return null;
        }
    }
}
