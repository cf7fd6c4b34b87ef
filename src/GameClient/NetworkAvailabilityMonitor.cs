/*
 * Polls device reachability every 5 seconds from a Unity coroutine, and also checks when the task
 * scheduler unpauses. It counts consecutive failures. Once the count exceeds the tolerance it
 * shows an "internet unreachable" dialog and stops re-checking. The dialog's confirmation retries
 * the check and, on success, asks the ResyncService for a resync.
 */
using System;
using System.Collections;
using Turbine;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using FeedServiceClient;
using GameShared;
using Turbine.Logging;

namespace GameClient
{
    [Turbine.ComponentModel.ServiceAttribute()]
    public class NetworkAvailabilityMonitor : DisposableObject
    {
        /// <summary>
        /// Failures 1 to 3 return false silently; the 4th shows the dialog.
        /// </summary>
        private const int networkFailureCountTolerance = 3;

        #region Members
        int networkFailureCount;
        /// <summary>
        /// One WaitForSeconds instance reused for every loop pass.
        /// </summary>
        WaitForSeconds networkMonitorDelay = new WaitForSeconds(5.0f);
        #endregion

        #region Constructor
        public NetworkAvailabilityMonitor(ILogManager logManager, IUnityTaskScheduler taskScheduler)
        {
            TaskScheduler = taskScheduler;
            TaskScheduler.Unpaused += OnUnpaused;
            Log = logManager.GetLogger<NetworkAvailabilityMonitor>();
        }


        #endregion

        #region Properties

        public static NetworkAvailabilityMonitor Current
        {
            get
            {
                return ServiceProvider.Current.GetRequiredService<NetworkAvailabilityMonitor>();
            }
        }

        private IUnityTaskScheduler TaskScheduler { get; set; }

        private ILogger Log { get; set; }

        #endregion Properties

        #region DisposableObject members

        protected override void OnDisposed()
        {
            TaskScheduler.Unpaused -= OnUnpaused;

            base.OnDisposed();
        }

        #endregion DisposableObject members

        #region Network Monitoring

        /// <summary>
        /// Endless iterator meant to be run as a Unity coroutine. The try/catch keeps one failed
        /// check from ending the loop.
        /// </summary>
        public IEnumerator MonitorNetwork()
        {
            while (true)
            {
                yield return networkMonitorDelay;

                try 
                {
                    CheckNetworkAvailability();
                } 
                catch (Exception ex) 
                {
                    Log.Warn("Exception occurred while checking device network availability: \n{0}", ex);
                }
            }
        }

        #endregion Network monitoring
        
        #region Network Availability

        /// <summary>
        /// Checks for network connection
        /// </summary>
        /// <returns>True if there is a network connection; otherwise false.</returns>
        public bool CheckNetworkAvailability()
        {
            // Above the tolerance the dialog is already up, so no check runs until its
            // confirmation lowers the count.
            if (networkFailureCount > networkFailureCountTolerance)
            {
                return false;
            }
            else if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                // The feed reconnection is started but not awaited; any success resets the failure
                // count to 0.
                if(null != FeedService.Current)
                    FeedService.Current.EnsureConnectedDeferred();

                networkFailureCount = 0;
                return true;
            }

            networkFailureCount++;
            if (networkFailureCount <= networkFailureCountTolerance)
            {
                return false;
            }
            // Show the UI if the player can close it and try again.
            eGameMode currentGameMode = GameModeManager.Current.CurrentMode;
            if (currentGameMode == eGameMode.FTUE)
            {
                FTUEEmergencyDialog.ShowDialog(LocalizationService.Current.Get("INTERNET_UNREACHABLE", true),
                    InternetUnreachableDialogConfirmation);
            }
            else
            {
                DialogUtils.InfoDialog(LocalizationService.Current.Get("INTERNET_UNREACHABLE", true), InternetUnreachableDialogConfirmation);
            }

            return false;
        }

        /// <summary>
        /// Triggered by dialog to check for network availability.
        /// </summary>
        void InternetUnreachableDialogConfirmation()
        {
            //If the network is still unreachable, process the confirmation.
            networkFailureCount = networkFailureCountTolerance;            
            
            if (!CheckNetworkAvailability())
            {
                return;
            }

            ResyncService resyncService = ServiceProvider.Current.GetRequiredService<ResyncService>();
            resyncService.RequestResync(this, ResyncReason.InternetReachability);
        }

        #endregion Network availability

        #region Event Handlers

        /// <summary>
        /// Checks once more when the game resumes, without waiting for the next 5-second tick.
        /// </summary>
        void OnUnpaused(object sender, EventArgs args)
        {
            CheckNetworkAvailability();
        }

        #endregion Event Handlers
    }
}
