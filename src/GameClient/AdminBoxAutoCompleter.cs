/*
 * Builds and filters the admin box's clickable autocomplete list, and offers a helper that splits
 * a command line into its arguments. Populate flattens every command and its subcommands into
 * space-joined name paths and clones the template entry once per path. Each entry's button reports
 * its own entry to the click delegate. OnChange then shows only the entries whose text contains
 * the typed input, ignoring case.
 */
using System.Collections.Generic;
using System.Linq;
using Turbine;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
	public static class AdminCommandUtils
	{
		public static string[] GetArguments (string commandString)
		{
			// Splits on spaces, drops empty pieces, then skips the command name: "kchat hi  there"
			// yields [hi, there].
			return commandString.Split (new []{ ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
				.Skip (1)
				.ToArray ();
		}
	}

	public class AdminBoxAutoCompleter : MonoBehaviour
	{
		[Tooltip ("the template object we'll copy and instantiate the autocomplete entries from")]
		public GameObject AdminBoxAutoCompleteEntry;

		public delegate void ClickDelegate (GameObject go);

		void OnEnable ()
		{
			// Every string contains the empty string, so enabling shows all entries.
			this.OnChange (string.Empty);
		}

		public void OnDestroy ()
		{
			Button[] buttons = GetComponentsInChildren<Button> ();
			for (int i = 0; i < buttons.Length; ++i) {
				// Detaches the per-entry click lambdas that Populate added.
				buttons [i].onClick.RemoveAllListeners ();
			}
		}

		public void Populate (List<TopLevelAdminCommand> allCommands, ClickDelegate onClick)
		{
			var commandNames = GetAllCommandNames (allCommands);
			for (int i = 0; i < commandNames.Count; i++) {
				var go = Instantiate (AdminBoxAutoCompleteEntry);
				go.transform.SetParent (this.gameObject.transform);
				go.GetComponent<Text> ().text = commandNames [i];
				go.name = "AutoCompleteEntry " + commandNames [i];
				// The lambda captures this iteration's go, so each button passes its own entry.
				go.GetComponent<Button> ().onClick.AddListener (() => {
					onClick (go);
				});
			}
		}

		public void OnChange (string input)
		{
			// Passing true includes inactive children, so entries hidden by an earlier filter can
			// reappear.
			var texts = transform.GetComponentsInChildren<Text> (true);
			foreach (var text in texts) {
				var value = text.text.ToLower ();
				var result = value.Contains (input.ToLower ());
				text.gameObject.SetActive (result);
			}
		}

		List<string> GetAllSubCommandNames (IAdminBoxCommand command)
		{
			var current = string.Empty;
			return GetAllSubCommandNames (command, current);
		}

		List<string> GetAllSubCommandNames (IAdminBoxCommand command, string prepend)
		{
			var names = new List<string> ();
			// For example, parent "a" with subcommand "b" yields "a" and "a b".
			names.Add (string.Format ("{0}{1}", prepend, command.CommandName));

			// Only TopLevelAdminCommand nodes recurse into Subcommands; any other IAdminBoxCommand
			// is a leaf.
			if (command is TopLevelAdminCommand) {
				prepend = string.Format ("{0}{1} ", prepend, command.CommandName);
				foreach (var cmd in ((TopLevelAdminCommand)command).Subcommands.Values) {
					names.AddRange (GetAllSubCommandNames (cmd, prepend));
				}
			}

			return names;
		}

		List<string> GetAllCommandNames (List<TopLevelAdminCommand> commands)
		{
			List<string> names = new List<string> ();

			foreach (var cmd in commands) {
				names.AddRange (GetAllSubCommandNames (cmd));
			}

			return names;
		}
	}
}
