/*
 * Checks style sheet selector matching and the sheet tokenizer inside the Unity player loop. The
 * constructor builds a StyleSystem and points StyleSystem.Locator at it, so every StyleSheets and
 * Styles component added in a test works with this instance; Dispose restores the default locator.
 * Each test builds a hierarchy under one root, attaches a sheet from a TextAsset, runs several
 * frames so the updater can apply the rules, and then reads the Banner properties.
 */
using System;
using Turbine.Reflection;
using Turbine.Unity.Styling;
using UnityEngine;
using Xunit;
using UnityObject = UnityEngine.Object;

namespace Game.Tests.Turbine.Unity
{
    /// <summary>A component that style sheets set, as they set the game's UI components.</summary>
    public class Banner : MonoBehaviour
    {
        /// <summary>
        /// White and 10 are the unstyled values the tests assert for components no rule matched.
        /// </summary>
        public Color Tint { get; set; } = Color.white;

        public float Size { get; set; } = 10f;
    }

    /// <summary>
    /// Turbine.Unity.Styling: a StyleSheets component holds a style sheet; each rule's selector picks
    /// components below it, and the style system (wired as RoninGame.InitializeStyleSystem wires it)
    /// applies the rule's definitions to them over the next frames. A child selector tried on the
    /// scene's root object (which has no parent) simply does not match.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class StyleSheetTests : IDisposable
    {
        /// <summary>
        /// Dots in the type name are escaped so they stay part of the name rather than starting
        /// class selectors. The tests expect ".title Banner" to match the Banner on the object
        /// whose Styles list "title", and "#Footer&gt;Banner" to match a Banner on a direct child
        /// of the object named Footer.
        /// </summary>
        private const string Sheet = @"
/* titles are red and large */
.title Game\.Tests\.Turbine\.Unity\.Banner {
    Tint: red;
    Size: 24;
}
#Footer>Game\.Tests\.Turbine\.Unity\.Banner {
    Size: 8;
}
";

        /// <summary>A class list right before its brace, a spaced child step, a space then a type and a name.</summary>
        private const string CompoundSheet = @"
Game\.Tests\.Turbine\.Unity\.Banner.big{
    Size: 30;
}
#Footer > Game\.Tests\.Turbine\.Unity\.Banner {
    Tint: red;
}
#Header Game\.Tests\.Turbine\.Unity\.Banner#Logo {
    Tint: red;
}
";

        /// <summary>
        /// Every test hangs its objects under this root, so destroying it in Dispose removes them
        /// all.
        /// </summary>
        private readonly GameObject root = new GameObject("Root");

        public StyleSheetTests()
        {
            // Accessors come from reflection, are wrapped for the Unity styling types, and are
            // cached.
            var accessorProvider = new CachingAccessorProvider(StyleSystem.CreateUnityStylingAccessorProvider(ReflectionAccessorProvider.Instance));
            var styleUpdater = new CoroutineStyleUpdater();
            // The updater spends at most 5 ms per frame, so applying a sheet can span several
            // frames; the tests run five.
            styleUpdater.MaxProcessingTime = TimeSpan.FromMilliseconds(5);
            var styleSystem = new StyleSystem(
                StyleSystemOptions.NotificationsOff,
                accessorProvider,
                styleUpdater,
                StyleSheetManager.Default,
                UnityComponentStyleElementTypeResolver.Default,
                StyleSheetParser.Default,
                StyleDefinitionParser.Default);
            // The locator is static, so it is replaced for the life of the test instance and put
            // back in Dispose.
            StyleSystem.Locator = () => styleSystem;
        }

        public void Dispose()
        {
            UnityObject.Destroy(root);
            // Unity carries out Destroy at the end of a frame, so a frame is run before the
            // locator is reset.
            UnityPlayerLoop.RunFrame();
            StyleSystem.Locator = StyleSystem.DefaultLocator;
        }

        private Banner AddBanner(GameObject gameObject, params string[] styleNames)
        {
            var banner = gameObject.AddComponent<Banner>();
            var styles = gameObject.AddComponent<Styles>();
            UnityPlayerLoop.RunFrame();
            foreach (var styleName in styleNames)
            {
                // Style names are the classes that selectors such as ".title" or ".big" match.
                styles.StyleNames.Add(styleName);
            }

            return banner;
        }

        private static GameObject NewChild(string name, GameObject parent)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent.transform);
            return gameObject;
        }

        [Fact]
        public void ARuleApplies_OnlyToTheComponentsItsSelectorMatches()
        {
            var styleSheets = root.AddComponent<StyleSheets>();
            // The root banner has no Footer parent and no "title" class, so no rule matches it.
            var rootBanner = AddBanner(root);
            var title = AddBanner(NewChild("Title", root), "title");
            var plain = AddBanner(NewChild("Plain", root));
            var footerBanner = AddBanner(NewChild("Note", NewChild("Footer", root)));

            styleSheets.StyleSheetAssets.Add(new TextAsset(Sheet) { name = "ui.style" });
            for (var frame = 0; frame < 5; frame++)
            {
                UnityPlayerLoop.RunFrame();
            }

            Assert.Equal(Color.red, title.Tint);
            Assert.Equal(24f, title.Size);
            Assert.Equal(Color.white, plain.Tint);
            Assert.Equal(10f, plain.Size);
            Assert.Equal(8f, footerBanner.Size);
            Assert.Equal(10f, rootBanner.Size);
        }

        [Fact]
        public void ANumberBeforeAUnitStartingWithE_IsReadApartFromTheUnit()
        {
            using (var reader = new StyleSheetReader("1.5em 2e3"))
            {
                Assert.Equal(StyleSheetTokenType.Number, reader.Read());
                // Here "e" is followed by "m", not a digit, so it is no exponent: the number ends
                // at 1.5 and "em" is read as an identifier.
                Assert.Equal(1.5, reader.Value);
                Assert.Equal(StyleSheetTokenType.Identifier, reader.Read());
                Assert.Equal("em", reader.RawValue);
                Assert.Equal(StyleSheetTokenType.Whitespace, reader.Read());
                Assert.Equal(StyleSheetTokenType.Number, reader.Read());
                // Here "e" is followed by a digit, so "2e3" is one number: 2 × 10³ = 2000.
                Assert.Equal(2000.0, reader.Value);
            }
        }

        [Fact]
        public void CompoundSelectors_MatchAsWritten()
        {
            var styleSheets = root.AddComponent<StyleSheets>();
            var big = AddBanner(NewChild("Big", root), "big");
            var footer = NewChild("Footer", root);
            var footerBanner = AddBanner(NewChild("Note", footer));
            var deepBanner = AddBanner(NewChild("Deep", NewChild("Inner", footer)));
            var logo = AddBanner(NewChild("Logo", NewChild("Header", root)));

            styleSheets.StyleSheetAssets.Add(new TextAsset(CompoundSheet) { name = "ui.style" });
            for (var frame = 0; frame < 5; frame++)
            {
                UnityPlayerLoop.RunFrame();
            }

            // The class is written right after the type with no space and the brace follows at
            // once, yet it still parses as one compound selector.
            Assert.Equal(30f, big.Size);
            // Spaces around ">" don't change it: the direct child Note matches, but the grandchild
            // under Inner does not.
            Assert.Equal(Color.red, footerBanner.Tint);
            Assert.Equal(Color.white, deepBanner.Tint);
            // Logo lies below Header and is itself named Logo, so the descendant step plus "#Logo"
            // on the type matches.
            Assert.Equal(Color.red, logo.Tint);
        }
    }
}
