/*
 * Receives analytics events, serializes each one with a 64-bit fingerprint of its Avro schema, and
 * passes it to the current EventService. RegisterEventIngestor replaces the active service for a
 * new user id. The old service goes to an inactive list and stays there until UseTime finds it has
 * no cached events left.
 */
using System;
using System.Collections.Generic;

using GameShared;

using Turbine.Logging;
using Turbine.WebUtils;
using Turbine.Threading.Tasks;
using Turbine;
using Turbine.Unity;

namespace GameClient
{
    public class TurbineEventIngestionPlugin : Turbine.DisposableObject , IAnalyticsEventTarget {

        private ILogger Log { get; set; }

        public TurbineEventIngestionPlugin(string platform, Uri event_ingestion_uri, IUnityTaskScheduler unityTaskScheduler) {
            Log = LogManager.GetLogger<TurbineEventIngestionPlugin>();
            m_platform = platform;
            m_event_ingestion_uri = event_ingestion_uri;
            this.unityTaskScheduler = unityTaskScheduler;
        }

        public void RegisterEventIngestor(string analytics_user_id) {
            // The previous service is kept rather than destroyed, so it can finish sending its
            // cached events.
            if (null != m_activeEventService) {
                m_inactiveEventServices.Add(m_activeEventService);
                m_activeEventService = null;
            }
            EventService.RegisterGameObject(MonoBehaviourHost.Instance.gameObject);
            // Create returns null for a null URI; SendEvent then logs an error for every event.
            m_activeEventService = EventService.Create(analytics_user_id, m_platform, m_event_ingestion_uri);
        }

        public void SendEvent(IAnalyticEvent analyticEvent) {
            if (null == m_activeEventService) {
                Log.Error("Attempted to send event {0} but no active event service!", analyticEvent.EventName);
                return;
            }
            Log.Trace("Sending event {0}: {1}", analyticEvent.EventName, analyticEvent);
            EventData data = new EventData();
            data.name = analyticEvent.EventName;
            data.data = analyticEvent.SerializeToBinary();
            data.fingerprint = Avro.SchemaNormalization.ParsingFingerprint64(analyticEvent.Schema);
            if (unityTaskScheduler == null)
            {
                m_activeEventService.SendEvent(data);
            }
            else
            {
                // The lambda reads m_activeEventService when the task runs, so a service
                // registered in the meantime receives the event.
                unityTaskScheduler.QueueTask(() => m_activeEventService.SendEvent(data));
            }
        }

        public void UseTime() {        
            if(m_inactiveEventServices.Count > 0) {
                //go backwards as a deletion might happen!
                for(int i=m_inactiveEventServices.Count-1; i>=0; --i) {
                    EventService inactive_service = m_inactiveEventServices[i];
                    if(!inactive_service.HasActiveEvents) {
                        m_inactiveEventServices.RemoveAt(i);
                    }
                }
            }
        }

        private EventService m_activeEventService = null;
        private List<EventService> m_inactiveEventServices = new List<EventService>();
        
        private IUnityTaskScheduler unityTaskScheduler; 

        private string m_platform = null;
        private Uri m_event_ingestion_uri = null;
    }
}
