/*
 * Shows the details of one rally and closes itself when that rally is destroyed. Initialize
 * receives the rally as its argument and asks the RallyModel to refresh it if it is marked Dirty.
 * Awake subscribes to the model's RallyDestroyed event and OnDestroy unsubscribes, so the handler
 * is attached for the view's lifetime.
 */
using GameClient.Rallies;
using GameShared;
using Turbine;


namespace GameClient
{
	public class RallyDetailsPanelView : PanelView, IInitializable
	{
		#region Variables

		private Rally selectedRally = null;

		#endregion

		#region Public Methods

		public RallyDetailsPanelView ()
		{

		}

		public void Initialize (object arg, object panelType)
		{
			// The argument is cast directly, so anything other than a Rally throws
			// InvalidCastException.
			SelectedRally = (Rally)arg;

			if (SelectedRally.Dirty)
			{
				ServiceProvider.Current.GetRequiredService<RallyModel>().UpdateIfVisible(SelectedRally);
			}
		}

		#endregion

		#region Private Methods

		private void Awake()
		{
			ServiceProvider.Current.GetRequiredService<RallyModel>().RallyDestroyed += RallyModel_RallyDestroyed;
		}

		protected override void OnDestroy()
		{
			ServiceProvider.Current.GetRequiredService<RallyModel>().RallyDestroyed -= RallyModel_RallyDestroyed;
			base.OnDestroy();
		}

		private void RallyModel_RallyDestroyed(Rally rally)
		{
			// Inactive panels ignore the event.
			if(!gameObject.activeInHierarchy)
			{
				return;
			}
			
			// Rallies are matched by OwnerMarchID, not by reference.
			if(SelectedRally.OwnerMarchID == rally.OwnerMarchID)
			{
				SelectedRally = null;
				PanelViewService.Current.PanelViewQueue.ClosePanel();
			}
		}

		#endregion

		#region Properties

		public Rally SelectedRally
		{
			get { return selectedRally; }
			set { SetProperty(ref selectedRally, value); }
		}

		#endregion
	}
}
