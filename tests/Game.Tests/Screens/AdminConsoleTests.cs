/*
 * Builds the overlay's admin console in code: a log label, an autocompleter with an entry
 * template, and an input object that carries both an InputField and an AdminInputBox. Each test
 * then submits a line and reads the rich-text log. Because commands write player prefs, the
 * constructor saves the keys involved and Dispose puts them back or deletes them. Dispose also
 * destroys the console objects, so each test starts from a fresh console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Admin;
using Game.Tests.Turbine.Unity;
using GameClient;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using UnityObject = UnityEngine.Object;

namespace Game.Tests.Screens
{
    /// <summary>
    /// GameClient: the admin console of the overlay scene. A typed line goes from the console's
    /// InputField through AdminInputBox to the TopLevelAdminCommand named by its first word; the
    /// console writes the command's answer and status on top of its log label.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class AdminConsoleTests : IDisposable
    {
        /// <summary>
        /// These are the prefs the tests can change: the current profile, the profile the profile
        /// set command creates, and the command history.
        /// </summary>
        private static readonly string[] PrefKeys = { "profile", "fake_profile_screentester", CommandHistory.kHistoryKey };

        /// <summary>
        /// Only keys present before the test are stored here. Any other key is deleted on Dispose.
        /// </summary>
        private readonly Dictionary<string, string> savedPrefs = new Dictionary<string, string>();
        private readonly List<GameObject> objects = new List<GameObject>();
        private readonly AdminInputBox console;
        private readonly InputField input;
        private readonly Text log;
        private readonly AdminBoxAutoCompleter autoCompleter;

        public AdminConsoleTests()
        {
            foreach (var key in PrefKeys)
            {
                if (PlayerPrefs.HasKey(key))
                    savedPrefs[key] = PlayerPrefs.GetString(key);
            }

            // The overlay's console: an input line carrying the AdminInputBox, its log label and the
            // autocomplete list filled from a clickable entry template.
            var entryTemplate = UnityPlayerLoop.CreatePrefab("AdminBoxAutoCompleteEntry");
            entryTemplate.AddComponent<Text>();
            entryTemplate.AddComponent<Button>();
            // The template is tracked so that Dispose destroys it along with the console.
            objects.Add(entryTemplate);

            var overlay = new GameObject("AdminConsole");
            objects.Add(overlay);
            // The log and the autocompleter sit under the overlay, so destroying the overlay
            // removes them too.
            log = new GameObject("Log").AddComponent<Text>();
            log.transform.SetParent(overlay.transform);
            autoCompleter = new GameObject("AutoComplete").AddComponent<AdminBoxAutoCompleter>();
            autoCompleter.transform.SetParent(overlay.transform);
            autoCompleter.AdminBoxAutoCompleteEntry = entryTemplate;

            var inputObject = new GameObject("Input");
            inputObject.transform.SetParent(overlay.transform);
            input = inputObject.AddComponent<InputField>();
            // AdminInputBox sits on the same object as the InputField whose text Submit sets.
            console = inputObject.AddComponent<AdminInputBox>();
            console.Log = log;
            console.autocompleter = autoCompleter;
            // One frame runs so that the components' Start callbacks are done before any line is
            // submitted.
            UnityPlayerLoop.RunFrame();
        }

        public void Dispose()
        {
            foreach (var gameObject in objects)
                UnityObject.Destroy(gameObject);
            // Unity destroys objects only at the end of a frame, so a frame is run to finish the
            // destruction.
            UnityPlayerLoop.RunFrame();

            foreach (var key in PrefKeys)
            {
                if (savedPrefs.TryGetValue(key, out var value))
                    PlayerPrefs.SetString(key, value);
                else
                    PlayerPrefs.DeleteKey(key);
            }
            // Save writes the restored values to storage.
            PlayerPrefs.Save();
        }

        private string Submit(string line)
        {
            input.text = line;
            // Submits the line just as pressing enter would, then returns the whole log text, with
            // the newest output at the start.
            console.OnSubmit(true);
            return log.text;
        }

        [Fact]
        public void Help_ListsEveryRegisteredCommand_AndTheConsoleOffersThemForCompletion()
        {
            var output = Submit("help");

            // The input line is cleared after a command runs.
            Assert.Equal(string.Empty, input.text);
            // The log starts with the typed line echoed, then the status, then the command's
            // answer.
            Assert.StartsWith(">help <b><color=lime>SUCCESS</color></b>\n>Available Admin Commands:\n", output);
            Assert.Contains("><color=lime><b>help:</b> </color>help <commandName>: displays helpful text", output);
            Assert.Contains("><color=lime><b>pref:</b> </color>sets the given player pref to the given value.", output);
            Assert.Contains("><color=lime><b>profile:</b> </color>Type \"help\" profile to see a list of commands in this category.", output);

            // Every command of the game is listed once, in name order.
            var listed = Regex.Matches(output, @"^><color=lime><b>(\w+):</b>", RegexOptions.Multiline).Select(match => match.Groups[1].Value);
            // The names must match this exact sequence, so any added, removed or reordered command
            // fails the test.
            Assert.Equal(new[]
            {
                "bubbles", "clear", "disconnect", "feedservice", "flushreceipts", "help", "inventory", "kchat", "locdirect",
                "player", "pref", "profile", "rateappreset", "resync",
            }, listed);

            // The autocompleter holds one entry per command and per subcommand path.
            var entries = autoCompleter.GetComponentsInChildren<Text>(true).Select(text => text.text).ToList();
            Assert.Contains("help", entries);
            Assert.Contains("profile", entries);
            Assert.Contains("profile set", entries);
        }

        [Fact]
        public void ASubcommand_RunsItsExecuteWithTheTypedArguments()
        {
            var output = Submit("profile set screentester noreload");

            // The set subcommand stores a prefixed profile name under "profile"; both keys are
            // among those restored on Dispose.
            Assert.Equal("fake_profile_screentester", PlayerPrefs.GetString("profile"));
            Assert.StartsWith(">profile set screentester noreload <b><color=lime>SUCCESS</color></b>\n>New profile created: screentester\n", output);
        }

        [Fact]
        public void AnUnknownWord_IsReportedAsNotRegistered_AndNothingRuns()
        {
            var output = Submit("frobnicate now");

            // The unknown word gives only this error line in the log, with no echo or status line
            // before it.
            Assert.Equal("><b><color=red>ERROR:</color></b> The command [frobnicate] was not registered.\n", output);
            Assert.Equal(string.Empty, input.text);
        }
    }
}
