/*
 * Batches cached analytics events into multipart POST requests to an ingestion endpoint. SendEvent
 * puts each event in EventCachingUtils and starts a coroutine that calls ProcessEvents every
 * updateIntervalSec until the cache is empty. ProcessEvents gets a session token, builds a body
 * from cached events that are not yet in flight, posts it, and marks the sent ids completed when a
 * response arrives. queuedGuids keeps overlapping requests from sending the same event twice.
 * Create needs RegisterGameObject to be called first.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using Avro.Generic;

using Turbine;
using Turbine.IO;
using Turbine.Unity;
using Turbine.Mgp.Accounts;
using Turbine.Logging;
using Turbine.Net;
using Turbine.Threading.Deferrable;



namespace GameClient
{
    public class EventService : MonoBehaviour {

        private Turbine.Logging.ILogger Log;

        public float updateIntervalSec { get; set; }

        /// <summary>
        /// Zero means no limit; any other value caps how many events MakeMultipartBody puts in one
        /// request.
        /// </summary>
        public uint maxEventsPerCall = 0;

        private string mAnalyticsUserId;
        private Uri mServiceUri;
        private string mPlatform;
        private bool mEventLoopRunning;
        /// <summary>
        /// Ids of cached events that belong to a request still in flight. MakeMultipartBody adds
        /// ids here, and the Always step of ProcessEvents removes that request's ids whether it
        /// succeeded or failed.
        /// </summary>
        private HashSet<string> queuedGuids = new HashSet<string>();

        /// <summary>
        /// Static and shared by every instance; Create attaches each new service to this object.
        /// </summary>
        private static GameObject sGameObject = null;
        public static void RegisterGameObject(GameObject gameObject) {
            sGameObject = gameObject;
        }

        /// <summary>
        /// A missing GameObject throws, but a null URI only logs and returns null, so callers must
        /// handle a null result.
        /// </summary>
        public static EventService Create(string analyticsUserId, string platform, Uri eventIngestionUrl) {
            if(sGameObject == null) {
                throw new NullReferenceException("Turbine.EventService needs a valid GameObject");
            }
            if (null == eventIngestionUrl) {
                LogManager.GetLogger<EventService>().Error("Turbine.EventService needs a valid BI endpoint!");
                return null;
            }
            EventService new_service = sGameObject.AddComponent<EventService>();
            new_service.Initialize(analyticsUserId, platform, eventIngestionUrl);
            return new_service;
        }

        private void Awake() {
            Log = LogManager.GetLogger("EventService");
        }

        /// <summary>
        /// Reusable lists for the ids sent in each request; lists are taken from the front and
        /// returned by the Always step.
        /// </summary>
        private List<List<string>> stringListPool = new List<List<string>>();
        private List<string> GetStringListFromPool() {
            if (stringListPool.Count > 0) {
                List<string> return_list = stringListPool[0];
                stringListPool.RemoveAt(0);
                return_list.Clear();
                return return_list;
            }
            return new List<string>();
        }

        /// <summary>
        /// The caller's reference is set to null through ref, so the caller cannot keep using a
        /// list that is now in the pool.
        /// </summary>
        private void ReturnStringListToPool(ref List<string> returningList) {
            returningList.Clear();
            stringListPool.Add(returningList);
            returningList = null;
        }

        private void Initialize(string analyticsUserId, string platform, Uri eventIngestionUri) {
            updateIntervalSec = 1.0f;
            mAnalyticsUserId = analyticsUserId;
            mServiceUri = eventIngestionUri;
            mPlatform = platform;
        }

        public void SendEvent(EventData data) {
            if (data.data == null) {
                return;
            }
            EventCachingUtils.AddEventToCache(data);

            //return the event data back to the pool now we have cached it
            EventCachingUtils.ReturnToPool(ref data);

            // Coroutines cannot start on an inactive GameObject, so one send attempt is made right
            // away and no loop is started.
            if (!gameObject.activeInHierarchy) {
                ProcessEvents();
                return;
            }

            // The flag allows only one loop coroutine at a time; the loop clears it when it ends.
            if (!mEventLoopRunning) {
                mEventLoopRunning = true;
                StartCoroutine(EventLoop());
            }
        }

        public bool HasActiveEvents {
            get { return EventCachingUtils.GetNumberOfCachedEvents() != 0; }
        }

        private IEnumerator EventLoop() {

            // Processes at least once before the first wait. Events in flight still count as
            // cached, so the loop keeps running until their requests complete.
            do {
                ProcessEvents();
                yield return new WaitForSeconds(updateIntervalSec);
            } while ( EventCachingUtils.GetNumberOfCachedEvents() > 0 );

            mEventLoopRunning = false;
        }

        /// <summary>
        /// Marks each id that went into the request as completed in the cache; this is what lets
        /// the loop end.
        /// </summary>
        private void HandleCompletedRequest(string eventName, List<String> responseEventGuids) {
            foreach (string eventGuid in responseEventGuids) {
                EventCachingUtils.EventCompleted(eventGuid);
            }
        }

        /// <summary>
        /// Logs at trace level, and adds the server's Date header when it is present.
        /// </summary>
        private void LogResponse(IWebResponse response, bool succeeded, string eventName, string responseMessage) {
            WebHeaderCollection headers = response.Headers;
            string responseTime = headers.Get("Date");
            if (!String.IsNullOrEmpty(responseTime)) {
                Log.Trace("TurbineEventIngestion Event name(s): {0} \t Time of request completion: {1} \t Response succeeded: {2} \t Response text: {3} \t HTTP Response Date: {4}",
                     eventName, System.DateTime.Now, succeeded, responseMessage, responseTime);
            }
            else {
                Log.Trace("TurbineEventIngestion Event name(s): {0} \t Time of request completion: {1} \t Response succeeded: {2} \t Response text: {3}",
                     eventName, System.DateTime.Now, succeeded, responseMessage);
            }
        }

        private void ProcessEvents() {
            // Returns when every cached event is already in a pending request; for example, 5
            // cached and 5 queued gives 0.
            if (EventCachingUtils.GetNumberOfCachedEvents() - queuedGuids.Count <= 0) {
                return;
            }

            if (null == mServiceUri) {
                Log.Error("Can't process events! Service URI is null!");
                return;
            }
            
            // A new GUID in "N" format (32 hex digits, no hyphens) serves as the multipart
            // boundary.
            String boundaryString = GenerateRandomString();
            String eventName = String.Empty;
            List<String> sentEventIds = null;
            byte[] postData = null;

            IWebRequest webRequest = null;
            IAccountService accountService = ServiceProvider.Current.GetRequiredService<IAccountService>();
            // Steps run in order: token, then body and headers, then writing the body, then
            // reading the response. The body is built only after the token arrives, so events
            // cached while waiting are included.
            Deferred.StartWaitFor(() => accountService.GetSessionTokenDeferred() )
                .ThenWaitFor((sessionToken) => {
                        postData = MakeMultipartBody(boundaryString, out eventName, out sentEventIds);
                        var webRequestFactory = ServiceProvider.Current.GetRequiredService<Turbine.Net.IWebRequestFactory>();

                        String requestUri = String.Format("{0}?platform={1}&uid={2}", mServiceUri.ToString(), mPlatform, mAnalyticsUserId);
                        webRequest = webRequestFactory.Create(requestUri);
                        webRequest.Method = "POST";

                        // The Authorization header is sent only when a non-empty token is
                        // available.
                        if ( sessionToken != null && !String.IsNullOrEmpty( sessionToken.RawToken ) ) {
                            webRequest.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + sessionToken.RawToken;
                        }
                        webRequest.Accept = "application/json";
                        webRequest.ContentType = String.Format("multipart/mixed; boundary=\"{0}\"", boundaryString);
                        webRequest.ContentLength =  postData.Length;

                        return webRequest.GetRequestStreamDeferred();
                })
                .ThenWaitFor((requestStream) => {
                    requestStream.Write(postData, 0, postData.Length);
                    return webRequest.GetResponseDeferred() ;
                })
                .Then((response) => {
                    // Completion is recorded before the response body is read, so a failure while
                    // reading does not cause the events to be sent again.
                    HandleCompletedRequest(eventName, sentEventIds);

                    var responseStream = response.GetResponseStream();
                    byte[] responseData = responseStream.ReadToEnd();
                    string responseMessage = Encoding.UTF8.GetString(responseData);
                    LogResponse(response, true, eventName, responseMessage);
                })
                .Catch<WebResponseException>((exc) => {
                    LogResponse(exc.WebResponse, false, eventName, exc.Message);
                })
                .Catch((exc) => {
                })
                .Always((exc) => {
                    // sentEventIds is null when a failure came before the body was built, for
                    // example when getting the token failed; then nothing was queued.
                    if (sentEventIds != null) {
                        queuedGuids.ExceptWith(sentEventIds);
                        ReturnStringListToPool(ref sentEventIds);
                    }
                });

        }

        private static string GenerateRandomString() {
            return Guid.NewGuid().ToString("N");
        }

        private byte[] MakeMultipartBody(String boundaryString, out String eventNamesString, out List<String> sentEventGuids) {
            byte[] returnVal = null;
            eventNamesString = String.Empty;
            sentEventGuids = GetStringListFromPool();
            using (MemoryStream outputStream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(outputStream, Encoding.UTF8)) {
                    UInt32 num_events = 0;
                    foreach (CachedEventWrapper event_wrapper in EventCachingUtils.GetCachedEvents()) {
                        // Skips events already in another request, and stops once the cap is
                        // reached.
                        if (queuedGuids.Contains(event_wrapper.Id)) {
                            continue;
                        }
                        if (0 != maxEventsPerCall && num_events >= maxEventsPerCall) {
                            break;
                        }

                        long fingerprint = event_wrapper.Fingerprint;
                        // BinaryWriter writes little-endian, so on little-endian hosts the bytes
                        // are reversed first; 0x0102030405060708 then goes out as 01 02 03 04 05
                        // 06 07 08, most significant byte first.
                        if (BitConverter.IsLittleEndian) {
                            byte[] bytes = BitConverter.GetBytes(fingerprint);

                            System.Array.Reverse(bytes);
                            fingerprint = BitConverter.ToInt64(bytes, 0);
                        }

                        // Each part is a boundary line, three header lines and a blank line, then
                        // the 8-byte fingerprint followed by the event data and a newline.
                        writer.Write(Encoding.UTF8.GetBytes(String.Format("--{0}\n", boundaryString)));
                        writer.Write(Encoding.UTF8.GetBytes(String.Format("Content-Disposition: form-data; name=\"{0}\"\n", event_wrapper.Name)));
                        writer.Write(Encoding.UTF8.GetBytes("Content-Type: application/binary\n"));
                        writer.Write(Encoding.UTF8.GetBytes("Content-Transfer-Encoding: 8bit\n\n"));
                        writer.Write(fingerprint);
                        writer.Write(event_wrapper.Data);
                        writer.Write(Encoding.UTF8.GetBytes("\n"));

                        // Names are joined with ", " for logging, for example "a, b".
                        eventNamesString = String.IsNullOrEmpty(eventNamesString) ? event_wrapper.Name : String.Format("{0}, {1}", eventNamesString, event_wrapper.Name);

                        ++num_events;

                        queuedGuids.Add(event_wrapper.Id);
                        sentEventGuids.Add(event_wrapper.Id);
                    }

                    // The closing boundary ends with "--" and is written even when no part was
                    // added.
                    writer.Write(Encoding.UTF8.GetBytes(String.Format("--{0}--\n", boundaryString)));
                }

                // Disposing the writer flushes it into the stream; ToArray still works on the
                // closed MemoryStream.
                returnVal = outputStream.ToArray();
            }

            return returnVal;
        }

    }
}
