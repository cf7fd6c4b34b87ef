/*
 * Holds one tech's research state for the UI: its static Tech data, the player's level and item
 * id, and any running research timer copied from an inventory item. UpdateFromInventoryItem copies
 * an item in, or resets on null, and marks the entry initialized; after that, a level change
 * triggers quest, notification and tower particle effects. While research runs, the entry is
 * hooked to the Unity scheduler's Update event, which recomputes remaining seconds, finish-now
 * gold cost and progress ratio each frame. When time runs out, the entry removes itself from
 * ResearchModel's in-progress list and requests fresh research data from the server.
 */
using GameShared;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient
{
	public class ResearchModelEntry : DisposableNotificationObject, ITreeLayoutElement
	{
		public static string ResearchCompleteParticleAssetname = "city_building_research_rays_out.prefab";

		/// <summary>
		/// Pending server refresh started when the timer ran out; while it is set Update does
		/// nothing, and assigning ResearchInProgress clears it.
		/// </summary>
		private IPromise updatePromise;

		/// <summary>
		/// Stays false through the first UpdateFromInventoryItem, so the initial Level assignment
		/// raises no level-up effects.
		/// </summary>
		private bool initialized;

		private DataID dataID = DataID.Invalid;

		private long id;

		private bool isMaesterChain;

		private Tech techStaticData;

		private int level;

		private int nextLevel;

		private InProgress researchInProgress;

		private int timeRemaining;

		private long finishNowCost;

		private float timeRatio;

		private BuildingModelEntry maesterTower;

		private bool atMaxLevel;

		private ICommand setResearchFocusCommand;

		private ICommand openAccelerateCommand;

		public DataID DataID
		{
			get
			{
				return dataID;
			}
			private set
			{
				SetProperty(ref dataID, value, "DataID");
			}
		}

		public long ID
		{
			get
			{
				return id;
			}
			set
			{
				SetProperty(ref id, value, "ID");
			}
		}

		public bool IsMaesterChain
		{
			get
			{
				return isMaesterChain;
			}
			set
			{
				SetProperty(ref isMaesterChain, value, "IsMaesterChain");
			}
		}

		public Tech TechStaticData
		{
			get
			{
				return techStaticData;
			}
			set
			{
				SetProperty(ref techStaticData, value, "TechStaticData");
			}
		}

		public int Level
		{
			get
			{
				return level;
			}
			private set
			{
				// Side effects fire only on a real change after initialization, for example a
				// refresh taking level 2 to 3.
				if (SetProperty(ref level, value, "Level") && initialized)
				{
					ServiceProvider.Current.GetRequiredService<QuestModel>().ResearchChanged(this);
					PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new ResearchNotificationModel(this));
					BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.MaestersTower).CreateParticles(ResearchCompleteParticleAssetname);
				}
				// Runs on every set, so TechStaticData must already be assigned, which
				// InitializeFromTech does. Example: MaxRanks 5 and Level 5 give AtMaxLevel true
				// and NextLevel 6.
				NextLevel = Level + 1;
				AtMaxLevel = (Level == TechStaticData.MaxRanks);
			}
		}

		public int NextLevel
		{
			get
			{
				return nextLevel;
			}
			set
			{
				SetProperty(ref nextLevel, value, "NextLevel");
			}
		}

		public int Column => TechStaticData.Column;

		public int Row => TechStaticData.Row;

		public List<DataID> VisualRequirements => TechStaticData.VisualRequirements;

		public ulong ItemStamp
		{
			get;
			private set;
		}

		public InProgress ResearchInProgress
		{
			get
			{
				return researchInProgress;
			}
			private set
			{
				SetProperty(ref researchInProgress, value, "ResearchInProgress");
				updatePromise = null;
				if (ResearchInProgress != null)
				{
					// Removing before adding keeps a single subscription when research is assigned
					// to an entry that is already ticking.
					ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= Update;
					ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update += Update;
					return;
				}
				// Zeroing TimeRemaining also resets FinishNowCost through its setter.
				TimeRemaining = 0;
				ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= Update;
			}
		}

		public void Update(object sender, EventArgs args)
		{
			if (updatePromise != null)
			{
				return;
			}
			if (ResearchInProgress != null)
			{
				// Whole seconds left, truncated; TimeRatio is the elapsed fraction. Example: 600 s
				// total with 150 s left gives 1 - 150/600 = 0.75.
				TimeRemaining = (int)(ResearchInProgress.finish_time - DateTimeService.Current.UtcNow).TotalSeconds;
				TimeRatio = 1f - (float)((double)TimeRemaining / (ResearchInProgress.finish_time - ResearchInProgress.start_time).TotalSeconds);
			}
			if (TimeRemaining <= 0)
			{
				ResearchModel.Current.ResearchInProgress.Remove(this);
				if (ResearchModel.Current.ResearchInProgress.Count <= 0)
				{
					ResearchModel.Current.IsResearching = false;
				}
				// This setter unhooks Update and clears updatePromise, so the promise must be
				// stored after it.
				ResearchInProgress = null;
				updatePromise = ResearchModel.Current.GetResearchDeferred();
			}
		}

		public int TimeRemaining
		{
			get
			{
				return timeRemaining;
			}
			set
			{
				// The cost is recomputed only when the whole-second value changes.
				if (SetProperty(ref timeRemaining, value, "TimeRemaining"))
				{
					FinishNowCost = GoldConversionUtils.SecondsToGold(TimeRemaining);
				}
			}
		}

		public long FinishNowCost
		{
			get
			{
				return finishNowCost;
			}
			set
			{
				SetProperty(ref finishNowCost, value, "FinishNowCost");
			}
		}

		public float TimeRatio
		{
			get
			{
				return timeRatio;
			}
			set
			{
				SetProperty(ref timeRatio, value, "TimeRatio");
			}
		}

		/// <summary>
		/// True until InitializeFromTech assigns a tech.
		/// </summary>
		public bool IsEmpty => DataID.Equals(DataID.Invalid);

		public BuildingModelEntry MaestersTower
		{
			get
			{
				// Looked up on first use and cached for the life of the entry.
				if (maesterTower == null)
				{
					maesterTower = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.MaestersTower);
				}
				return maesterTower;
			}
		}

		public void InitializeFromTech(Tech tech)
		{
			TechStaticData = tech;
			DataID = tech.DID;
		}

		public void UpdateFromInventoryItem(InventoryItem item)
		{
			if (item != null)
			{
				ItemStamp = item.update_stamp;
				// Level is set before initialized becomes true, so the first call never triggers
				// the level-up effects.
				Level = item.level;
				ResearchInProgress = item.in_progress;
				ID = item.id;
			}
			else
			{
				ItemStamp = 0uL;
				Level = 0;
				ResearchInProgress = null;
				ID = 0L;
			}
			initialized = true;
		}

		protected override void OnDisposed()
		{
			base.OnDisposed();
			// Unhooks from the scheduler so a disposed entry stops ticking.
			ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= Update;
		}

		public bool AtMaxLevel
		{
			get
			{
				return atMaxLevel;
			}
			set
			{
				SetProperty(ref atMaxLevel, value, "AtMaxLevel");
			}
		}

		public ICommand SetResearchFocusCommand
		{
			get
			{
				if (setResearchFocusCommand == null)
				{
					setResearchFocusCommand = new RelayCommand(delegate
					{
						SetResearchFocus();
					});
				}
				return setResearchFocusCommand;
			}
		}

		public void SetResearchFocus()
		{
			PanelOptions panelOptions = new PanelOptions();
			panelOptions.panelType = PanelType.ResearchDetailsPanel;
			panelOptions.ModelInitArg = this;
			ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(panelOptions);
		}

		public ICommand OpenAccelerateCommand
		{
			get
			{
				if (openAccelerateCommand == null)
				{
					openAccelerateCommand = new RelayCommand(delegate
					{
						OpenAccelerate();
					});
				}
				return openAccelerateCommand;
			}
		}

		private void OpenAccelerate()
		{
			PanelOptions panelOptions = new PanelOptions();
			panelOptions.panelType = PanelType.AccelerationResearch;
			panelOptions.DataContext = new ResearchAccelerationModel();
			panelOptions.ModelInitArg = this;
			ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(panelOptions);
		}
	}
}
