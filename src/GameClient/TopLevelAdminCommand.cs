namespace GameClient
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using UnityEngine;
	

	/// <summary>
	/// Represets a top level type of admin command.
	/// For example, if we want to have the subcommands "Playerpref" with "Set" and "Get" as subcommands a TopLevelAdminCommand will represent "Playerpref",
	/// and the Set and Get will be subcommands stored by the Playerpref command.
	/// </summary>
	public abstract class TopLevelAdminCommand : IAdminBoxCommand
	{
		/// <summary>
		/// A dictionary of commands that are subcommands of this command.
		/// such as "playerpref get count" as so,
		/// Subcommands["get"] = instance of AdminCommandGetPlayerPref.
		/// </summary>
		private Dictionary<string, IAdminBoxCommand> m_subcommands = new Dictionary<string, IAdminBoxCommand>();

		public abstract string CommandName { get; }
		public Dictionary<string, IAdminBoxCommand> Subcommands { get { return m_subcommands; } }

		/// <summary>
		/// Gets the help message.
		/// </summary>
		/// <param name='verbose'>
		/// True when help is set to verbose, when this is true we return a string of all the subcommands that belong to this top level command.
		/// </param>
		public virtual string GetHelpMessage(bool verbose = false)
		{
			if(verbose)
			{
				StringBuilder helpMessage = new StringBuilder();
				foreach(var subcommand in m_subcommands.Values)
				{
					// Each line reads as "category subcommand: help", using the non-verbose help
					// of the subcommand.
					helpMessage.AppendFormat("\n><b><color=lime>{0} {1}: </color></b>{2}", CommandName, subcommand.CommandName, subcommand.GetHelpMessage());
				}

				return helpMessage.ToString();
			}
			else
			{
				return string.Format("Type \"help\" {0} to see a list of commands in this category.", CommandName);
			}
		}

		/// <summary>
		/// Executes the given command.
		/// </summary>
		/// <param name='i_command'>
		/// The raw command passed in by the player on console, typing in something such as "playerpref set test1 5"
		/// would cause this to receive "set test1 5".
		/// </param>
		/// <param name='i_ui'>
		/// The AdminInputBox ui element that wraps this command.
		/// </param>
		public virtual bool ExecuteCommand (string i_command, AdminInputBox i_ui)
		{
			string[] args = AdminCommandUtils.GetArguments(i_command);
			//parse the subcommand.
			IAdminBoxCommand subcommand;
			if (!TryParseSubcommand(args, i_ui, out subcommand))
			{
				return false;
			}
			
			//find the appropriate Execute command available and execute it.
			MethodInfo[] methods = subcommand.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
			var executeCommands = methods
				.Where(method => method.Name.Equals("Execute"));
			
			MethodInfo matchingMethod = null;
			
			//look through all public methods named 'Execute' and find the overload with the correct number of parameters.
			foreach (MethodInfo method in executeCommands) 
			{
				var parameters = method.GetParameters();
				
				//if the Execute command doesn't have the correct number of parameters, skip this one and continue looking through the list of 'Execute' methods.
				if (parameters.Length != args.Length)
				{
					continue;
				}
				
				// The loop returns on the first overload with a matching count, so no later
				// overload with the same count is ever tried.
				matchingMethod = method; //save this method as a candidate for a better method if there is a more correct match with the expected parameters.
				
				//prep the params list for invoking.
				object[] invokedArgs = new object[parameters.Length];
				for (int p = 0; p < parameters.Length; p++)
				{
					// An AdminInputBox parameter takes the console itself and still uses one
					// parameter slot.
					if (parameters[p].ParameterType.Equals(typeof(AdminInputBox))) 
					{
						invokedArgs[p] = i_ui; //if our parameter type is of input box, send the i_ui element in.
					}
					else
					{
						// Parameter p reads args[p + 1], so in "set test1 5" parameter 0 gets
						// "test1" and parameter 1 gets "5".
						var parameterIndex = p + 1; //skip the first argument, as when typing in "playerpref get <name>" we don't want playerpref for name.
						if (parameterIndex < args.Length)
						{
							//if we're reading in an argument in our list of arguments, convert it to its specified type.
							try 
							{
								// Convert.ChangeType works only for IConvertible targets such as
								// int, float, bool and string.
								invokedArgs[p] = Convert.ChangeType(args[p+1], parameters[p].ParameterType);
							}
							catch (Exception e)
							{
								//conversion failed, that means the parameter is improperly formed.
								i_ui.AddOutputText(string.Format("<b><color=red>Error</color></b> parsing argument {0} <b><color=cyan><{1}></color></b> for <b><color=lime>{2} {3}</color></b> command. Expected a <color=cyan>{4}</color> but got <color=cyan>\"{5}\"</color> instead." +
					                         "\n Try typing \"help {2} {3}\" for more info. Error: {6}\n{7}",
					                          p, parameters[p].Name, CommandName, subcommand.CommandName, parameters[p].ParameterType.Name, args[p+1], e,e.StackTrace), true);
								return false;
							}
						}
						else
						{
							// Parameters past the typed words get a fresh instance of their type
							// rather than a converted value.
							invokedArgs[p] = Activator.CreateInstance(parameters[p].ParameterType); //if we're not looking at the player's command line args, we just make up a parameter of that type.
						}
					}
				}
				
				try
				{
					//finding the method.
					//invoke the method and catch and rethrow any exceptions to make sure the stack trace gets logged for us.
					object executeValue = matchingMethod.Invoke(subcommand, invokedArgs);
					// The cast requires every reachable Execute overload to return bool.
					return (bool)executeValue;
				}
				catch(Exception e)
				{
					// Reflection wraps the command's exception in a TargetInvocationException;
					// rethrowing the inner one surfaces the command's own error.
					throw e.InnerException;
				}
			}
			
			// Reached only when no Execute overload has as many parameters as there are words.
			i_ui.AddOutputText("Failed to find matching Execute method.",false);
			return false;
		}

		/// <summary>
		/// Parses the subcommand from the given 
		/// </summary>
		/// <returns>
		/// Returns true when the subcommand is successfully parsed. When it's false it will output text error messages to the given ui element.
		/// </returns>
		/// <param name='stringArgs'>
		/// The string arguments the user typed in, such as "playerpref set test1 foobar" would lead to an array of length 4, where
		/// the firstString is "playerpref" and the next x - 1 of them are the args (we've already parsed the playerpref command at this point,
		/// this command will see just the "set test1 foobar" strings).
		/// </param>
		private bool TryParseSubcommand(string[] stringArgs, AdminInputBox i_ui, out IAdminBoxCommand subcommand)
		{
			//find the appropriate command, given the first string in the list.
			//if no admin commands were entered, output a help command message.
			if (stringArgs.Length < 1)
			{
				// Empty input lists every subcommand so the user sees the valid choices.
				i_ui.AddOutputText(string.Format("Error: No subcommand specified for {0} command. Here is a list of available subcommands for {0}:\n{1}", CommandName, GetHelpMessage(true)), true);
				subcommand = null;
				return false;
			}
			
			string subcommandString = stringArgs[0];
			//find the subcommand from the given command.
			if (!m_subcommands.TryGetValue(subcommandString, out subcommand))
			{
				i_ui.AddOutputText(string.Format("Error: {0} is not a subcommand of {1} command. Here is a list of available subcommands for {1}:\n{2}", subcommandString, CommandName, GetHelpMessage(true)), false);
				return false;
			}
			
			return true;
		}

		protected void AddSubCommand(IAdminBoxCommand subcommand)
		{
			// Dictionary.Add throws if two subcommands share a CommandName.
			m_subcommands.Add(subcommand.CommandName, subcommand);
		}

		protected void AddSubCommands(List<IAdminBoxCommand> subcommands)
		{
			foreach (var command in subcommands)
			{
				AddSubCommand(command);
			}
		} 
	}
}
