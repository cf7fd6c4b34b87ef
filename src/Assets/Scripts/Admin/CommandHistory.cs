/*
 * Keeps a bounded, newest-first list of submitted commands with a cursor for stepping through
 * them, persisted to PlayerPrefs as newline-separated text. Initialize puts a blank entry at the
 * front and loads saved commands after it. AddCommand inserts each new command just behind that
 * blank, so index 0 is the empty prompt and higher positions hold older commands. Position clamps
 * to the list and moves currentNode node by node from where it already is.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Scripts.Admin
{
	public class CommandHistory
	{
		public const string kHistoryKey = "CommandHistory";

		LinkedListNode<string> currentNode;
		int position = 0;
		LinkedList<string> commands;

		
		public CommandHistory(int size)
		{
			MaxSize = size;
			commands = new LinkedList<string>();
		}

		public int MaxSize { get; private set; }
		public int Count { get { return commands.Count; } }

		public int Position
		{
			get { return position; }
			set
			{
				// Out-of-range values clamp: anything at or below 0 selects the blank front entry,
				// and anything past the end selects the oldest command.
				if (value <= 0)
				{
					position = 0;
					currentNode = commands.First;
				}
				else if (value >= commands.Count)
				{
					position = commands.Count - 1;
					currentNode = commands.Last;
				}
				else
				{
					// In-range moves walk relative to currentNode, so currentNode must already
					// match position.
					if (Position > value)
					{
						// We're going to count backwards / do the min difference adjustment from position
						for (int i = (Position - value); i > 0; --i)
						{
							currentNode = currentNode.Previous;
						}
					}
					else
					{
						// We're going to count forwards / do the min difference adjustment from position
						for (int i = (value - Position); i > 0; --i)
						{
							currentNode = currentNode.Next;
						}
					}
					position = value;
				}
			}
		}

		public void AddCommand(string command)
		{
			command = command.Trim();
			if (command == string.Empty)
				return;

			// Inserting after First keeps the blank prompt at index 0; with history ["", a],
			// adding b gives ["", b, a].
			commands.AddAfter(commands.First, command);
			TrimSize();
		}

		void TrimSize()
		{
			// Removes the oldest entries from the end until Count is within MaxSize.
			while (commands.Count > MaxSize)
				commands.RemoveLast();
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var command in commands)
			{
				// The blank front entry is written as a leading empty line.
				sb.AppendFormat("{0}\n", command);
			}
			return sb.ToString();
		}

		public void FromString(string str)
		{
			// RemoveEmptyEntries drops that leading empty line, so reloading does not add a second
			// blank.
			foreach (string command in str.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
				commands.AddLast(command);

			TrimSize();
		}

		public void Initialize()
		{
			commands.AddFirst(string.Empty);

			if (PlayerPrefs.HasKey(CommandHistory.kHistoryKey))
			{
				FromString(PlayerPrefs.GetString(CommandHistory.kHistoryKey));
			}

			Position = 0;
		}

		public void HistoryUpAction(InputField input)
		{
			// Up will give you older commands
			if (input && Count > 0)
			{
				input.text = GetOlderCommand();
			}
		}

		public void HistoryDownAction(InputField input)
		{
			// Down gives you the newer commands.  
			if (input && Count > 0)
			{
				input.text = GetNewerCommand();
			}
		}

		public string GetOlderCommand()
		{
			// Up moves toward older commands: with ["", b, a], starting at 0 gives "b", then "a",
			// then "a" again because the setter clamps.
			Position += 1;
			return currentNode.Value;
		}

		public string GetNewerCommand()
		{
			// Down clamps at 0, which returns the blank entry and so clears the field.
			Position -= 1;
			return currentNode.Value;
		}

		public void Save()
		{
			PlayerPrefs.SetString(CommandHistory.kHistoryKey, this.ToString());
		}
	}
}
