namespace GameShared {
	/// <summary>
	/// Interface for developing tutorial conditions
	/// </summary>
	public interface ITutorialConditionLogic {
		/// <summary>
		/// Determines if the condition has been met
		/// </summary>
		bool MeetsCondition( string[] parameters );
	}

}
