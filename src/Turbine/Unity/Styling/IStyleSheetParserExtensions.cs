/*
 * Builds or fills style sheets from a TextAsset, a Stream or a string; every path ends in the
 * parser's PopulateFromString. The From methods create a new StyleSheet with the given name and
 * return it, while the Populate methods add to a sheet the caller already holds.
 */
using System.IO;
using Turbine;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    public static class IStyleSheetParserExtensions
    {
        public static IStyleSheet FromTextAsset(this IStyleSheetParser styleSheetParser, TextAsset textAsset)
        {
            Guard.Argument.IsNotNull(styleSheetParser, "styleSheetParser");
            Guard.Argument.IsNotNull(textAsset, "textAsset");

            // The asset's name becomes the style sheet's name.
            return styleSheetParser.FromString(textAsset.text, textAsset.name);
        }

        public static IStyleSheet FromStream(this IStyleSheetParser styleSheetParser, Stream stream, string name = null)
        {
            Guard.Argument.IsNotNull(styleSheetParser, "styleSheetParser");
            Guard.Argument.IsNotNull(stream, "stream");
            
            // The whole stream is read as text at once, and disposing the StreamReader also closes
            // the stream that was passed in, so the caller cannot reuse it afterwards.
            using (var sourceReader = new StreamReader(stream))
            {
                return styleSheetParser.FromString(sourceReader.ReadToEnd(), name);
            }
        }

        public static IStyleSheet FromString(this IStyleSheetParser styleSheetParser, string source, string name = null)
        {
            Guard.Argument.IsNotNull(styleSheetParser, "styleSheetParser");
            Guard.Argument.IsNotNull(source, "source");

            // A null name is passed through unchanged, and the new sheet is filled before it is
            // returned.
            var styleSheet = new StyleSheet(name);
            styleSheetParser.PopulateFromString(styleSheet, source);

            return styleSheet;
        }

        public static void PopulateFromTextAsset(this IStyleSheetParser styleSheetParser, IStyleSheet styleSheet, TextAsset textAsset)
        {
            Guard.Argument.IsNotNull(styleSheetParser, "styleSheetParser");
            Guard.Argument.IsNotNull(styleSheet, "styleSheet");
            Guard.Argument.IsNotNull(textAsset, "textAsset");

            // Unlike FromTextAsset, this ignores the asset's name, so the existing sheet keeps its
            // own.
            styleSheetParser.PopulateFromString(styleSheet, textAsset.text);
        }

        public static void PopulateFromStream(this IStyleSheetParser styleSheetParser, IStyleSheet styleSheet, Stream stream)
        {
            Guard.Argument.IsNotNull(styleSheetParser, "styleSheetParser");
            Guard.Argument.IsNotNull(styleSheet, "styleSheet");
            Guard.Argument.IsNotNull(stream, "stream");

            // As in FromStream, the stream is closed once reading is done.
            using (var sourceReader = new StreamReader(stream))
            {
                styleSheetParser.PopulateFromString(styleSheet, sourceReader.ReadToEnd());
            }
        }
    }
}
