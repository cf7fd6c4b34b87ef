using GameShared;
using Turbine.Unity;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Commands
{
	public partial class TutorialCommandAnalytics : TutorialCommandBase
	{
		/// <summary>
		/// A tutorial command with no added behaviour here.
		/// </summary>
		public TutorialCommandAnalytics()
			: base()
		{
		}
	}
}
