using System;

namespace GameShared {

	/// <summary>
	/// Interface to develop logic for tutorial actions
	/// </summary>
	public interface ITutorialActionLogic {
		/// <summary>
		/// The logic is handed a finish callback for signalling completion, so the action may end
		/// after Run returns.
		/// </summary>
		void Run( string[] parameters, Action finish );
	}

}
