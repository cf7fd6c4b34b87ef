/*
 * Character-text step whose click hides the dialog and finishes the stage only once the hide has
 * completed.
 */
using GameClient;

namespace Assets.Scripts.Tutorial.Commands
{
	public class TutorialCommandCharacterTextFinal : TutorialCommandCharacterText
	{		
		public TutorialCommandCharacterTextFinal() : base()
		{
		}

		protected override void OnClick()
		{
			this.panelView.Hide(true, this.Finish);
		}
	}
}
