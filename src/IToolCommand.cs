/// <summary>
/// Tool Command is bound to an action via the Do() function to perform or execute at
/// a later time and the the same Undo() function to undo the same action. 
/// </summary>
internal interface IToolCommand
{
	/// <summary>
	/// Uses the command to undo the action you have told it to do.
	/// </summary>
	void Undo();
	
	/// <summary>
	/// Uses the command to do an action until told otherwise.
	/// </summary>
	void Do();
}
