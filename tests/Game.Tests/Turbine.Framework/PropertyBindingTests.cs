/*
 * Tests how a BindingsCollection attached to a target object keeps its registered target
 * properties in step with bindings made from a source and a path. Player raises change
 * notifications through SetProperty, so its changes reach the label at once. Scoreboard is a plain
 * object and needs an explicit UpdateBindings pass. Banner removes another binding of its own
 * collection from inside a setter, which checks that an update skips a binding removed during the
 * same pass. TextConverter turns values into text, and turns text back into whatever type the
 * binding passes for two-way writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Xunit;

namespace Game.Tests.Turbine.Framework
{
    /// <summary>
    /// Turbine.Bindings: a binding made from a path on a source keeps its target property in step with
    /// the source while it is set, and stops once it is cleared.
    /// </summary>
    public class PropertyBindingTests
    {
        public class Player : NotificationObject
        {
            private string name;
            private int level;
            private Player mentor;

            public string Name
            {
                get { return name; }
                // SetProperty is given the property's name, so listeners on Name learn of each
                // change and a bound label follows it without an explicit update.
                set { SetProperty(ref name, value, nameof(Name)); }
            }

            public int Level
            {
                get { return level; }
                set { SetProperty(ref level, value, nameof(Level)); }
            }

            public Player Mentor
            {
                get { return mentor; }
                // Because Mentor also notifies, a "Mentor.Name" path can move on to a replacement
                // mentor rather than keep reading the old one.
                set { SetProperty(ref mentor, value, nameof(Mentor)); }
            }
        }

        public class Label
        {
            public string Text { get; set; }
        }

        /// <summary>A plain object: its changes reach the targets when the bindings are updated.</summary>
        public class Scoreboard
        {
            public string Leader { get; set; }
        }

        /// <summary>A banner whose title, once shown, is no longer repeated in its subtitle.</summary>
        public class Banner
        {
            private string title;

            public BindingsCollection Bindings { get; set; }

            public string Title
            {
                get { return title; }
                set
                {
                    // The first assignment finds title still null and keeps the subtitle binding.
                    // From the second assignment on, the subtitle's binding is removed before the
                    // new title is stored.
                    if (title != null)
                        Bindings.SetBinding(SubtitleProperty, null);
                    title = value;
                }
            }

            public string Subtitle { get; set; }
        }

        /// <summary>Shows a value as text, and turns text back into the type the binding reports.</summary>
        public class TextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The value is formatted with the culture the binding supplies; for Level = 3 this
                // gives "3".
                return System.Convert.ToString(value, culture);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // targetType is the type of the source member being written back, so "4" becomes
                // the int 4 for Level, and "5" becomes an int for a List<int> element.
                return System.Convert.ChangeType(value, targetType, culture);
            }
        }

        /// <summary>
        /// Each registration names a settable property of a target class. These static targets are
        /// shared by every test in the class.
        /// </summary>
        private static readonly IBindingTarget TextProperty = PropertyBindingTarget.Register<Label>(nameof(Label.Text));
        private static readonly IBindingTarget TitleProperty = PropertyBindingTarget.Register<Banner>(nameof(Banner.Title));
        private static readonly IBindingTarget SubtitleProperty = PropertyBindingTarget.Register<Banner>(nameof(Banner.Subtitle));

        [Fact]
        public void TargetFollowsTheSourcePropertyUntilTheBindingIsCleared()
        {
            var player = new Player { Name = "Ann" };
            var label = new Label();
            var bindings = new BindingsCollection(label);

            bindings.SetBinding(TextProperty, Binding.Create(player, "Name"));
            Assert.Equal("Ann", label.Text);

            player.Name = "Bob";
            Assert.Equal("Bob", label.Text);

            // Setting null removes the binding. The label then reads null, neither "Bob" nor
            // "Cid", so clearing resets the target and the later change no longer reaches it.
            bindings.SetBinding(TextProperty, null);
            player.Name = "Cid";
            Assert.Null(label.Text);
        }

        [Fact]
        public void WritingBackThroughAConverter_GetsTheSourcePropertyType()
        {
            var player = new Player { Level = 3 };
            var label = new Label();
            var bindings = new BindingsCollection(label);
            var binding = Binding.Create(player, "Level", BindingMode.TwoWay, new TextConverter());
            bindings.SetBinding(TextProperty, binding);
            Assert.Equal("3", label.Text);

            // The write goes back through ConvertBack with the source member's type, int, so "4"
            // is stored in Level as the number 4.
            binding.SetValue("4");
            Assert.Equal(4, player.Level);
        }

        [Fact]
        public void WritingBackAnElementThroughAConverter_GetsTheElementType()
        {
            var levels = new List<int> { 1, 2, 3 };
            var label = new Label();
            var bindings = new BindingsCollection(label);
            // The "[1]" path indexes the list, so the element at index 1 (value 2) is shown, and
            // the element type int is used when "5" is written back.
            var binding = Binding.Create(levels, "[1]", BindingMode.TwoWay, new TextConverter());
            bindings.SetBinding(TextProperty, binding);
            Assert.Equal("2", label.Text);

            binding.SetValue("5");
            Assert.Equal(5, levels[1]);
        }

        [Fact]
        public void AnUpdateThatRemovesAnotherBindingOfTheCollection_LeavesTheRemovedOneOut()
        {
            var scoreboard = new Scoreboard { Leader = "Ann" };
            var banner = new Banner();
            var bindings = new BindingsCollection(banner);
            banner.Bindings = bindings;
            bindings.SetBinding(TitleProperty, Binding.Create(scoreboard, "Leader"));
            bindings.SetBinding(SubtitleProperty, Binding.Create(scoreboard, "Leader"));
            // Both bindings read Leader. Title was null when its binding first set it, so the
            // subtitle binding survived and got "Ann".
            Assert.Equal("Ann", banner.Subtitle);

            // Updating the title drops the subtitle's binding, which the same update then skips.
            scoreboard.Leader = "Bob";
            // Scoreboard raises no notification, so this explicit pass is the only thing that
            // carries "Bob" into the targets.
            bindings.UpdateBindings(new UpdateBindingsContext());
            Assert.Equal("Bob", banner.Title);
            Assert.Null(bindings.GetBinding(SubtitleProperty));
        }

        [Fact]
        public void PathThroughAnotherObject_FollowsAReplacedIntermediateAndFormatsNullForStrings()
        {
            var player = new Player { Mentor = new Player { Name = "Ann" } };
            var label = new Label();
            var bindings = new BindingsCollection(label);

            bindings.SetBinding(TextProperty, Binding.Create(player, "Mentor.Name"));
            Assert.Equal("Ann", label.Text);

            // Replacing the intermediate object re-evaluates the whole path, so the label shows
            // the new mentor's name.
            player.Mentor = new Player { Name = "Bob" };
            Assert.Equal("Bob", label.Text);

            // A string target gets "" rather than null when the bound value is null.
            player.Mentor.Name = null;
            Assert.Equal("", label.Text);
        }
    }
}
