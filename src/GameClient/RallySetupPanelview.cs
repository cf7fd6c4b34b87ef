/*
 * Sets up a rally against the node chosen on the map. It shows the target's name, banner, tag,
 * level and avatar, lets the player pick a wait time, and then opens the army builder with a rally
 * request. Initialize copies the selection data and reads the target details either from a
 * seat-of-power entry, whose updates it then follows, or from the owner's player metadata. Awake
 * builds one RallyTimeButton per entry of rallyTimes. Each button writes its Time into WaitTime,
 * whose setter moves the Selected flag between buttons, and that flag disables the selected
 * button's command.
 */
using System.Collections.Generic;
using UnityEngine;
using GameClient.Map;
using GameClient.SeatsOfPower;
using GameShared;
using GameShared.Map;
using GameShared.Player;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using MarchServiceClient;

namespace GameClient
{
	public class RallySetupPanelview : PanelView, IInitializable
	{
		#region RallyTimeButton Class
		/// <summary>
		/// One wait-time choice bound to the UI; it holds a time and a back-reference to the panel
		/// it updates.
		/// </summary>
		public class RallyTimeButton : NotificationObject
		{
			#region Variables

			private int time;
			private bool selected;
			private RallySetupPanelview rallyPanelview;


			private ICommand setTimeCommand;

			#endregion

			#region Public Methods

			public RallyTimeButton(int time, RallySetupPanelview panelview)
			{
				Time = time;
				rallyPanelview = panelview;
			}

			#endregion

			#region Private Methods 

			private void SetTime()
			{
				rallyPanelview.WaitTime = Time;
			}

			private bool CanSetTime()
			{
				return !Selected;
			}


			#endregion

			#region Properties 

			public int Time
			{
				get { return time; }
				set { SetProperty(ref time, value); }
			}

			public bool Selected
			{
				get { return selected; }
				set
				{
					SetProperty(ref selected, value);
					// Re-evaluates the command's can-execute state so the selected button cannot
					// be pressed again.
					SetTimeCommand.SafeUpdate();
				}
			}

			public ICommand SetTimeCommand
			{
				get
				{
					// Created lazily on first read and reused afterwards.
					if(setTimeCommand == null)
					{
						setTimeCommand = new RelayCommand((object arg) => SetTime(),
						                                  (object arg) => CanSetTime());
					}
					return setTimeCommand;
				}
			}

			#endregion
		}
		#endregion


		#region Variables
		private SeatsOfPowerModelEntry seatEntry;
		/// <summary>
		/// The offered wait times; their order sets the button order, and the first entry is
		/// applied as the default in OnEnable.
		/// </summary>
		private List<int> rallyTimes = new List<int>{5, 10, 30, 60};

		private MapSelectionData selectionData;

		private string targetName = null;
		private BannerDesc targetBanner = null;
		private string targetTag = null;
		private int targetLevel = 0;

		private string avatarImage = null;

		private int waitTime = 0;

		NotifyList<RallyTimeButton> rallyTimeButtons = new NotifyList<RallyTimeButton>();

		private ICommand openArmyBuilderCommand;

		#endregion

		#region Public Methods 

		public RallySetupPanelview()
		{

		}

		public void Initialize(object arg, object panelType)
		{
			SelectionData = new MapSelectionData((MapSelectionData)arg);



			// Detach from any previous seat entry first, so a reinitialized panel stops following
			// the old seat's updates.
			if(seatEntry != null)
			{
				seatEntry.OnUpdated -= SeatsOfPowerModelEntry_OnUpdated;
			}

			MapObjectMetadataCache metadataCache = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();

			PlayerMetadata playerMetadata = null;
			// The cast requires the selected node to implement IOwnedMapNode. If the lookup fails,
			// playerMetadata stays null and the level falls back to 0.
			metadataCache.TryGetOwnerMetadata(((IOwnedMapNode)SelectionData.SelectedMapNode).Owner, out playerMetadata);

			if(playerMetadata != null)
			{
				TargetLevel = playerMetadata.Player.level;
			}
			else
			{

				TargetLevel = 0;
			}

			SeatOfPowerNode seatNode = SelectionData.SelectedMapNode as SeatOfPowerNode;

			if(seatNode != null)
			{

				seatEntry = SeatsOfPowerModel.Current.GetOrCreateEntry(seatNode.TypeID);
				seatEntry.OnUpdated += SeatsOfPowerModelEntry_OnUpdated;


				SeatsOfPowerModel.Current.InsertSeatAtFrontOfRequestList(seatNode.TypeID);

				AvatarImage = seatEntry.SoPStaticData.Thumbnail;

				// Run the handler once directly so the name, banner and tag appear immediately
				// rather than only after the entry's next update.
				SeatsOfPowerModelEntry_OnUpdated(seatEntry);
			}
			else
			{
				// A null seatEntry makes OpenArmyBuilder choose the "player-combat" target.
				seatEntry = null;

				// With no metadata, the name, banner, tag and avatar keep whatever values they
				// already held.
				if(playerMetadata != null)
				{
					TargetName = playerMetadata.Player.Name;
					TargetBanner = new BannerDesc(playerMetadata.Allegiance.Banner);
					TargetTag = playerMetadata.Allegiance.Tag;
					AvatarImage = playerMetadata.Player.AvatarDescription.Icon;

				}
			}

			OpenArmyBuilderCommand.SafeUpdate();
		}

		#endregion

		#region Private Methods 

		private void Awake()
		{
			// Awake runs once per object, so later Initialize calls do not duplicate the buttons.
			for(var i=0; i<rallyTimes.Count; i++)
			{
				RallyTimeButtons.Add(new RallyTimeButton(rallyTimes[i], this));
			}
		}

		private void OnEnable()
		{
			// Starting from 0, which matches no button, this selects the first button without
			// deselecting any other. If WaitTime already equals this value, the setter returns
			// early.
			WaitTime = rallyTimes[0];
		}

		private void SeatsOfPowerModelEntry_OnUpdated(SeatsOfPowerModelEntry seatEntry)
		{
			TargetBanner = seatEntry.OwnerBanner;
			TargetName = seatEntry.OwnerName;
			// The tag becomes empty when the seat has no owner metadata.
			TargetTag = seatEntry.OwnerMetadata != null ? seatEntry.OwnerMetadata.Allegiance.Tag : string.Empty;
		}

		#endregion

		#region Properties 

		public NotifyList<RallyTimeButton> RallyTimeButtons
		{
			get { return rallyTimeButtons; }
			set { SetProperty(ref rallyTimeButtons, value); }
		}

		public MapSelectionData SelectionData
		{
			get { return selectionData; }
			set { SetProperty(ref selectionData, value); }
		}

		public string TargetName
		{
			get { return targetName; }
			set { SetProperty(ref targetName, value); }
		}

		public BannerDesc TargetBanner
		{
			get { return targetBanner; }
			set { SetProperty(ref targetBanner, value); }
		}

		public string TargetTag
		{
			get { return targetTag; }
			set { SetProperty(ref targetTag, value); }
		}

		public int TargetLevel
		{
			get { return targetLevel; }
			set { SetProperty(ref targetLevel, value); }
		}

		public string AvatarImage
		{
			get { return avatarImage; }
			set { SetProperty(ref avatarImage, value); }
		}

		public int WaitTime
		{
			get { return waitTime; }
			set
			{
				// Returning early leaves the Selected flags untouched when the value is unchanged.
				if(WaitTime == value)
				{
					return;
				}

				//deselect old button
				foreach(RallyTimeButton rallyButton in RallyTimeButtons)
				{
					// This pass still sees the old WaitTime because waitTime is only assigned
					// below, so the order of these steps matters. Example: changing 5 to 30
					// deselects the 5 button, then selects the 30 button. A value not in the list
					// deselects the old button and selects none.
					if(rallyButton.Time == WaitTime)
					{
						rallyButton.Selected = false;
						break;
					}
				}

				SetProperty(ref waitTime, value);

				//select new button
				foreach(RallyTimeButton rallyButton in RallyTimeButtons)
				{
					if(rallyButton.Time == WaitTime)
					{
						rallyButton.Selected = true;
						break;
					}
				}
			}
		}

		public ICommand OpenArmyBuilderCommand
		{
			get
			{
				if(openArmyBuilderCommand == null)
				{
					openArmyBuilderCommand = new RelayCommand((arg) => OpenArmyBuilder());
				}
				return openArmyBuilderCommand;
			}
		}

		private void OpenArmyBuilder()
		{
			PanelOptions rallyArmyBuilder = new PanelOptions();   
			rallyArmyBuilder.panelType = PanelType.ArmyBuilder;   
              
			// The target string distinguishes a seat-of-power attack from combat against a player.
			var target = seatEntry == null ? "player-combat" : "sop-attack";   
			// WaitTime is multiplied by 60 for the request, so picking 10 passes 600. The other
			// request fields are null or 0.
			rallyArmyBuilder.ModelInitArg = new ArmyBuilderPanelView.ArmyBuilderInitializationData(new CreateRallyRequest(target, null, null, null, 0, WaitTime * 60), selectionData); 
            
			// The army builder is pushed deferred, then this panel is closed from the queue.
			PanelViewService.Current.PanelViewStack.PushPanelDeferred(rallyArmyBuilder);       
			PanelViewService.Current.PanelViewQueue.ClosePanel();  
		}

		#endregion
	}
}
