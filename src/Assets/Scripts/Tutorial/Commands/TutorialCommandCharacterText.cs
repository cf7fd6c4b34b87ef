/*
 * Shows a character-text dialog and finishes when the player clicks the dialog box's button.
 * OnEnterStage looks up the text and requests the panel asynchronously. OnPanelViewReady stores
 * the panel, UpdateDialog initializes it with the text and shows it if needed, and
 * RegisterForButton hooks the click. These callbacks may run after Begin has returned, outside its
 * try/catch.
 */
using GameClient;
using GameShared;
using Turbine;
using UnityEngine;
using Turbine.Threading.Deferrable;

namespace Assets.Scripts.Tutorial.Commands
{
	public partial class TutorialCommandCharacterText : TutorialCommandBase
	{
		protected const string PropertyNameCurrentPanelType = "CurrentPanelType";
		/// <summary>
		/// This is a tag name, not a property: RegisterForButton searches for the object carrying
		/// this tag.
		/// </summary>
		private const string PropertyNameDialogBox = "CharacterTextDialogBox";
		/// <summary>
		/// Kept in a field so subclasses can reach the panel from OnClick.
		/// </summary>
		protected PanelView panelView;
		private GameShared.CharacterText charText;
		private UnityEngine.UI.Button target;

		public TutorialCommandCharacterText() : base()
		{
		}

		private void UpdateDialog(PanelView panelView)
		{
			IInitializable initializable = panelView as IInitializable;
			initializable.Initialize(this.charText, null);
			// UpdateDialog relies on OnPanelViewReady having set this.panelView to the same panel
			// it was passed.
			if (this.panelView.IsShowing)
			{
				this.RegisterForButton();
			}
			else
			{
				// The button is looked up only once the show has completed, because tag lookup
				// finds active objects only.
				this.panelView.Show(true, this.RegisterForButton);
			}
		}

		protected override void OnEnterStage()
		{
			// The string key names the character text; the dialog is reused when one exists.
			this.charText = StaticDataProvider.Get<CharacterTextTable>().Get((long)DataID.GetOrCreate(this.stage.StringKey));
			PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(PanelType.CharacterTextDialog, null).Then((pv) =>
			{
				this.OnPanelViewReady(pv);
			});
		}

		/// <summary>
		/// Hooks the button of the tagged dialog box; the stage finishes when it is clicked.
		/// </summary>
		private void RegisterForButton()
		{
			GameObject dialog = GameObject.FindGameObjectWithTag(PropertyNameDialogBox);
			this.target = dialog.GetComponent<UnityEngine.UI.Button>();
			this.target.onClick.AddListener(this.OnClick);
		}

		protected virtual void OnClick()
		{
			this.Finish();
		}


		protected override void OnFinishStage()
		{
			if (this.target != null)
			{
				// Unhooking stops a later click on the reused dialog from finishing this command
				// again.
				this.target.onClick.RemoveListener(this.OnClick);
			}
		}

		private void OnPanelViewReady(PanelView pv)
		{
			this.panelView = pv;
			this.UpdateDialog(panelView);
		}
	}
}
