namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Defines the settings for writing a <see cref="IStyleRule"/>.
    /// </summary>
    public class StyleRuleWriterSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether to place the curly bracket on a new line.
        /// </summary>
        public bool PlaceCurlyBracketOnNewLine { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether to place a space before the curly bracket.
        /// </summary>
        public bool PlaceSpaceBeforeCurlyBracket { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to  write a space before the curly bracket.
        /// This property is only valid if <see cref="PlaceCurlyBracketOnNewLine"/> is set to <c>false</c>.
        /// </summary>
        public bool WriteSpaceBeforeCurlyBracket { get; set; } = true;

        /// <summary>
        /// Gets or sets the number of spaces to indent rule definitions.
        /// </summary>
        public int DefinitionIndentation { get; set; } = 1;

        /// <summary>
        /// Gets or sets the number of new lines to write between definitions.
        /// </summary>
        public int NewLinesToWriteBetweenDefinitions { get; set; } = 1;

        /// <summary>
        /// Gets or sets the number of new lines to write after the last definitions.
        /// This property is only taken into account if <see cref="NewLinesToWriteBetweenDefinitions"/> is zero or more.
        /// </summary>
        public int NewLinesToWriteAfterLeastDefinition { get; set; } = 1;
    }
}
