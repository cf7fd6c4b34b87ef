namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Defines the settings for writing a <see cref="IStyleRuleDefinition"/>.
    /// </summary>
    public class StyleRuleDefinitionWriterSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether to write a space before the colon character.
        /// </summary>
        public bool PlaceSpaceBeforeColon { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether to write a space after the colon character.
        /// </summary>
        public bool PlaceSpaceAfterColon { get; set; } = true;
    }
}
