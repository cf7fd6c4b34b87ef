/*
 * Sorts the rally model's active rallies into two bindable lists, one for rallies still gathering
 * and one for rallies on the march, each with its own count. ViewingRallies points at whichever
 * list is on screen, and the two select commands switch between them. Handlers for the model's
 * update and destroy events are added in Awake and removed in OnDestroy. The lists are merged on
 * each update rather than rebuilt, so each rally is added or moved only as its march state
 * changes.
 */
using GameClient;
using System;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Unity;

namespace GameClient.Rallies
{
    public class ActiveRallyPanelview : PanelView
    {
        /// <summary>
        /// Makes the first enable fill the lists even when the model reports no dirty rallies.
        /// </summary>
        bool initialized = false;
        
        private NotifyList<Rally> rallyingRallies = new NotifyList<Rally>();
        private NotifyList<Rally> marchingRallies = new NotifyList<Rally>();

        public NotifyList<Rally> RallyingRallies
        {
            get { return rallyingRallies; }
            set { SetProperty(ref rallyingRallies, value); }
        }

        /// <summary>
        /// Each count is changed with every Add or Remove on its list, so the two must stay in
        /// step.
        /// </summary>
        private int rallyingRalliesCount = 0;
        public int RallyingRalliesCount
        {
            get { return rallyingRalliesCount; }
            set { SetProperty(ref rallyingRalliesCount, value); }
        }

        public NotifyList<Rally> MarchingRallies
        {
            get { return marchingRallies; }
            set { SetProperty(ref marchingRallies, value); }
        }

        private int marchingRalliesCount = 0;
        public int MarchingRalliesCount
        {
            get { return marchingRalliesCount; }
            set { SetProperty(ref marchingRalliesCount, value); }
        }

        private NotifyList<Rally> viewingRallies;
        public NotifyList<Rally> ViewingRallies
        {
            get { return viewingRallies; }
            set
            {
                // Each command's can-execute test compares against ViewingRallies, so both are
                // refreshed after it changes.
                SetProperty(ref viewingRallies, value);
                SelectRallyingRalliesCommand.SafeUpdate();
                SelectMarchingRalliesCommand.SafeUpdate();
            }
        }

        void Awake()
        {
            // Gathering rallies are the default tab, and going through the property creates and
            // refreshes both commands.
            ViewingRallies = RallyingRallies;

            Turbine.ServiceProvider.Current.GetRequiredService<RallyModel>().RalliesUpdated += RallyModel_RalliesUpdated;
            Turbine.ServiceProvider.Current.GetRequiredService<RallyModel>().RallyDestroyed += RallyModel_RallyDestroyed;
        }

        void OnEnable()
        {
            // A refresh runs whenever the model reports dirty rallies; if it reports none, the
            // refresh runs only on the first enable.
            if (Turbine.ServiceProvider.Current.GetRequiredService<RallyModel>().UpdateAllDirtyRallies())
            {
                RallyModel_RalliesUpdated();
            }
            else if (!initialized)
            {
                initialized = true;
                RallyModel_RalliesUpdated();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Any exception from resolving the service or removing the handlers is swallowed so
            // teardown carries on.
            try
            {
                Turbine.ServiceProvider.Current.GetRequiredService<RallyModel>().RalliesUpdated -= RallyModel_RalliesUpdated;
                Turbine.ServiceProvider.Current.GetRequiredService<RallyModel>().RallyDestroyed -= RallyModel_RallyDestroyed;
            }
            catch { }
        }

        void RallyModel_RallyDestroyed(Rally rally)
        {
            // A rally sits in at most one list, so the marching list is checked only when the
            // gathering list did not hold it.
            if(RallyingRallies.Remove(rally))
            {
                RallyingRalliesCount--;
            }
            else if(MarchingRallies.Remove(rally))
            {
                MarchingRalliesCount--;
            }
        }

        void RallyModel_RalliesUpdated()
        {
            // Only rallies with an owner march are sorted, by march state. RALLY_WAIT adds to
            // gathering, MARCHING moves a rally from gathering into marching, and RETURNING drops
            // it from marching. Other states change nothing, and rallies absent from the list stay
            // until RallyDestroyed removes them.
            NotifyList<Rally> activeRallies = Turbine.ServiceProvider.Current.GetRequiredService<RallyModel>().ActiveRallies;

            foreach (var rally in activeRallies)
            {
                if (rally.OwnerMarch == null)
                {
                    // This skips a rally without an owner march; rallies after it in the list
                    // are still processed.
                    continue;
                }

                switch (rally.OwnerMarch.March.state)
                {
                    case "RALLY_WAIT":
                        if (!RallyingRallies.Contains(rally))
                        {
                            RallyingRallies.Add(rally);
                            RallyingRalliesCount++;
                        }
                        break;
                    case "MARCHING":
                        if (RallyingRallies.Remove(rally))
                        {
                            RallyingRalliesCount--;
                        }

                        if (!MarchingRallies.Contains(rally))
                        {
                            InsertRallyIntoList(MarchingRallies, rally);
                            MarchingRalliesCount++;
                        }
                        break;
                    case "RETURNING":
                        if (MarchingRallies.Remove(rally))
                        {
                            MarchingRalliesCount--;
                        }
                        break;
                }
            }
        }

        void InsertRallyIntoList(NotifyList<Rally> rallyList, Rally rally)
        {
            // A rally goes before the first entry with a longer time until state change. A
            // non-participating rally is never placed directly ahead of a participating one.
            // Example: list [A participating 30s, B not 50s] and new rally C, not participating,
            // at 20s. It skips A and goes before B, giving [A, C, B]; if nothing qualifies, it is
            // appended.
            for (int i = 0; i < rallyList.Count; i++)
            {
                if (rally.OwnerMarch.March.TimeUntilStateChange < rallyList[i].OwnerMarch.March.TimeUntilStateChange)
                {
                    if (rally.AmIParticipating || (!rally.AmIParticipating && !rallyList[i].AmIParticipating))
                    {
                        rallyList.Insert(i, rally);
                        return;
                    }
                }
            }
            rallyList.Add(rally);
        }

        private ICommand selectRallyingRalliesCommand;
        public ICommand SelectRallyingRalliesCommand
        {
            get
            {
                if (selectRallyingRalliesCommand == null)
                {
                    // Created on first access; it switches to the gathering list and is disabled
                    // while that list is already shown.
                    selectRallyingRalliesCommand = new RelayCommand(
                        (arg) =>
                        {
                            SetViewingRallies(RallyingRallies);
                        },
                        (arg) =>
                        {
                            return ViewingRallies != RallyingRallies;
                        });
                }
                return selectRallyingRalliesCommand;
            }
        }

        private ICommand selectMarchingRalliesCommand;
        public ICommand SelectMarchingRalliesCommand
        {
            get
            {
                if (selectMarchingRalliesCommand == null)
                {
                    // Mirrors the gathering command for the marching list.
                    selectMarchingRalliesCommand = new RelayCommand(
                        (arg) =>
                        {
                            SetViewingRallies(MarchingRallies);
                        },
                        (arg) =>
                        {
                            return ViewingRallies != MarchingRallies;
                        });
                }
                return selectMarchingRalliesCommand;
            }
        }

        void SetViewingRallies(NotifyList<Rally> rallies)
        {
            ViewingRallies = rallies;
        }
    }
}
