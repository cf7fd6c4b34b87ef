/*
 * Runs an in-game admin console. At Start it collects the non-abstract types that match
 * TopLevelAdminCommand from every loaded assembly, creates one instance of each and keys it by
 * CommandName, hands them to the autocompleter, and loads the saved history. On submit, the first
 * word of the input selects a command, which receives the whole line plus this box so it can write
 * output. Results and exceptions are prepended to the Log label. A CommandHistory, saved on
 * destroy, backs the arrow keys and the history buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Assets.Scripts.Admin;
using GameClient;
using Turbine;
using Turbine.Bindings;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class AdminInputBox : NotificationMonoBehaviour
{
	[Tooltip ("the ui label that contains the log text")]
	public Text Log;

	/// <summary>
	/// Captures the first run of word characters after optional leading whitespace; for example, "
	/// clear all" yields "clear".
	/// </summary>
	Regex m_commandRegex;
	Dictionary<string, TopLevelAdminCommand> m_hCommands;
	InputField m_input;
	/// <summary>
	/// Fed line by line by AddOutputText with the newest lines first, and emptied by ClearLogText.
	/// </summary>
	LinkedList<string> m_labelText = new LinkedList<string> ();
	const int maxHistoryCount = 25;
	/// <summary>
	/// The 25-entry cap includes the blank entry that Initialize puts at the front.
	/// </summary>
	CommandHistory m_history = new CommandHistory (maxHistoryCount);
	[Tooltip ("the go that manages autocomplete options")]
	public AdminBoxAutoCompleter autocompleter;
	readonly char[] separators = new char[] {
		'\n',
		'\r'
	};

	IAccountService accountService {
		get { return ServiceProvider.Current.GetRequiredService<IAccountService> (); }
	}

	public Guid PlayerId {
		// Reading Value on an empty nullable throws InvalidOperationException, so this needs a
		// player id to be set.
		get { return accountService.PlayerId.Value; }
	}

	public string ProfileName {
		get {
			if (PlayerPrefs.HasKey ("profile")) {
				return PlayerPrefs.GetString ("profile");
			}
			return "default";
		}
	}

	void Start ()
	{
		m_input = this.GetComponent<InputField> ();
		m_commandRegex = new Regex (@"^\s*(\w+)");
		m_hCommands = new Dictionary<string, TopLevelAdminCommand> ();
		// Commands have to be registered before Populate, because the autocompleter builds its
		// entries once from this snapshot.
		AddCommandsFromAssemblies ();
		this.autocompleter.Populate (new List<TopLevelAdminCommand> (m_hCommands.Values), OnAutoCompletionClicked);
		// Initialize seeds the blank front entry that AddCommand inserts after, so it has to run
		// before the first submit.
		m_history.Initialize ();
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		m_history.Save ();
	}

	public void DoHelp ()
	{
		StringBuilder helpMessage = new StringBuilder (2048);
		helpMessage.Append ("Available Admin Commands:\n");
		List<string> commandNames = new List<string> (m_hCommands.Keys);
		commandNames.Sort ();
		foreach (string command in commandNames) {
			helpMessage.Append ("><color=lime><b>" + m_hCommands [command].CommandName + ":</b> </color>");
			helpMessage.Append (m_hCommands [command].GetHelpMessage ());
			helpMessage.Append ("\n");
		}
		AddOutputText (helpMessage.ToString ());
	}

	public void OnSubmit (bool submitOverride)
	{
		// Only proceeds when Enter or keypad Enter went down this frame, or when the caller forces
		// submission.
		if (!Input.GetKeyDown (KeyCode.KeypadEnter) && !Input.GetKeyDown (KeyCode.Return) && !submitOverride) {
			return;
		}

		string commandString = m_input.text;
		m_history.AddCommand (commandString);
		// Resetting to 0 realigns currentNode with the blank entry, since the new command now sits
		// at index 1 and any older node/position pairing would be off by one.
		m_history.Position = 0;
		// insert the command to the local histories
		m_input.text = string.Empty;

		Match match = m_commandRegex.Match (commandString);
		if (!match.Success) {
			AddOutputText ("The command [" + commandString + "] was not valid! Couldn't find the command name", true);
			m_input.ActivateInputField ();
			m_input.Select ();
			return;
		}

		// The lowercased first word is the lookup key, so typing "CLEAR" and "clear" looks up the
		// same key.
		string commandName = match.Groups [1].Value.ToLower ();
		if (!m_hCommands.ContainsKey (commandName)) {
			var text = string.Format ("<b><color=red>ERROR:</color></b> The command [{0}] was not registered.", commandName);
			AddOutputText (text, true);
			m_input.ActivateInputField ();
			m_input.Select ();

			return;
		}

		try {
			// The command receives the raw line with its name still included; a false result is
			// reported as a failure and logged as an error.
			bool result = m_hCommands [commandName].ExecuteCommand (commandString, this);

			string status = result ? " <b><color=lime>SUCCESS</color></b>" : " <b><color=red>CMD FAILED</color></b>";
			AddOutputText (commandString + status, !result);
		} catch (Exception e) {
			// Shows the exception text and stack trace, then the usual failure line, both as
			// errors.
			AddOutputText (string.Format ("{0}{1}\n{2}", e, e.Message, e.StackTrace), true);
			AddOutputText (commandString + " <b><color=red>CMD FAILED</color></b>", true);
		}
	}

	void AddCommandsFromAssemblies ()
	{
		var types = AppDomain.CurrentDomain.GetAssemblies ().SelectMany (assembly => assembly.GetTypes ())
			.Where (type => type.IsAssignableTo<TopLevelAdminCommand> () && !type.IsAbstract);
		foreach (var kvp in types) {
			var cmd = (TopLevelAdminCommand)System.Activator.CreateInstance (kvp);
			// Dictionary.Add throws if two commands share a CommandName.
			m_hCommands.Add (cmd.CommandName, cmd);
		}
	}

	public bool TryGetCommand (string cmdName, out TopLevelAdminCommand cmd)
	{
		return m_hCommands.TryGetValue (cmdName, out cmd);
	}

	public void ClearLogText ()
	{
		Log.text = string.Empty;
		m_labelText.Clear ();
	}

	public void AddOutputText (string text, bool isError = false)
	{
		if (isError) {
			Debug.LogError (text);
		} else {
			Debug.Log (text);
		}
		var currentLog = Log.text;

		// add the text one line at a time
		string[] lines = text.Split (separators);
		// Walking backwards with AddFirst keeps the lines in their original order at the front:
		// "a\nb" adds "b" first, then "a" ahead of it.
		for (int i = lines.Length; i > 0; --i) {
			m_labelText.AddFirst (lines [i - 1]);
		}

		// New output goes above the existing log, so the newest text shows at the top.
		currentLog = ">" + text + "\n" + currentLog;

		Log.text = currentLog;
	}

	public void HistoryUpOnClick ()
	{
		if (m_input != null) {
			m_history.HistoryUpAction (m_input);
		}
	}

	public void HistoryDownOnClick ()
	{
		if (m_input != null) {
			m_history.HistoryDownAction (m_input);
		}
	}

	public void Update ()
	{
		// The arrow keys step through history just like the buttons; Select keeps focus on the
		// field.
		if (Input.GetKeyDown (KeyCode.DownArrow)) {
			m_history.HistoryDownAction (m_input);
			m_input.Select ();
		}
		if (Input.GetKeyDown (KeyCode.UpArrow)) {
			m_history.HistoryUpAction (m_input);
			m_input.Select ();
		}
	}

	public void ClearInput ()
	{
		this.GetComponent<InputField> ().text = string.Empty;
	}

	public void OnAutoCompletionClicked (GameObject go)
	{
		var text = go.GetComponent<Text> ().text;
		// The trailing space lets arguments be typed straight after the chosen name.
		m_input.text = text + " ";
		m_input.Select ();
	}
}
