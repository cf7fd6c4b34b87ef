/*
 * Backs a customer support page with bindable text: the player's last support ticket reference, a
 * contact phone number, the support hours in local time, and whether support is open now. Each
 * OnEnable calls Refresh, which resets the fields to placeholders and starts two deferred requests
 * on ISupportTicketService. The request callbacks fill the fields through the Unity task
 * scheduler. A failure is only logged, and the placeholders stay. Two lazily built commands open
 * FAQ and known-issues links taken from the localization table.
 */
using GameClient;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Mgp.SupportTickets;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using Turbine.WebUtils;
using UnityEngine;

class SupportServiceModel : NotificationMonoBehaviour
{
    #region Private Vars
    private Turbine.Logging.ILogger Log;

    private string previousTicketNumber;

    private string contactPhoneNumber;

    private string nextTimeWindowStart;

    private string nextTimeWindowEnd;

    private string currentStatus;

    private ICommand openFAQCommand;

    private ICommand openKnownIssuesCommand;

    #endregion

    #region Properties

    public string PreviousTicketNumber
    {
        get
        {
            return previousTicketNumber;
        }
        set
        {
            // Empty input becomes the localized NO_TICKET text, so the empty string set by Refresh
            // shows a placeholder while loading.
            if (string.IsNullOrEmpty(value))
            {
                value = LocalizationService.Current.Get("NO_TICKET");
            }
            SetProperty(ref previousTicketNumber, value);

        }
    }

    public string ContactPhoneNumber
    {
        get
        {
            return contactPhoneNumber;
        }
        set
        {
            // The same placeholder rule applies here, using NO_PHONE.
            if (string.IsNullOrEmpty(value))
            {
                value = LocalizationService.Current.Get("NO_PHONE");
            }
            SetProperty(ref contactPhoneNumber, value);
        }
    }

    public string NextTimeWindowStart
    {
        get
        {
            return nextTimeWindowStart;
        }
        set
        {
            // Both start and end fall back to NO_TIME.
            if (string.IsNullOrEmpty(value))
            {
                value = LocalizationService.Current.Get("NO_TIME");
            }

            SetProperty(ref nextTimeWindowStart, value);

        }
    }

    public string NextTimeWindowEnd
    {
        get
        {
            return nextTimeWindowEnd;
        }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                value = LocalizationService.Current.Get("NO_TIME");
            }
            SetProperty(ref nextTimeWindowEnd, value);
        }
    }

    public string CurrentStatus
    {
        get
        {
            return currentStatus;
        }
        set
        {
            // This setter has no placeholder, so the status stays blank until contact details
            // arrive.
            SetProperty(ref currentStatus, value);
        }
    }

    public ICommand OpenFAQCommand
    {
        get
        {
            // The command is created on first read and cached, so bindings always get the same
            // instance.
            if (openFAQCommand == null)
            {
                openFAQCommand = new RelayCommand(arg => OpenFAQ());
            }
            return openFAQCommand;
        }
    }

    public ICommand OpenKnownIssuesCommand
    {
        get
        {
            if (openKnownIssuesCommand == null)
            {
                openKnownIssuesCommand = new RelayCommand(arg => OpenKnownIssues());
            }
            return openKnownIssuesCommand;
        }
    }

    #endregion

    #region Unity Callback Methods

    void Awake()
    {
        // Awake runs before OnEnable, so Log is set before Refresh starts any request.
        Log = LogManager.GetLogger<SupportServiceModel>();
    }

    void OnEnable()
    {
        Refresh();
    }

    #endregion

    #region Private Methods
    private void RetrieveLastTicket()
    {
        var supportService = ServiceProvider.Current.GetRequiredService<ISupportTicketService>();
        var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();
        supportService.GetLastTicketDeferred()
            .Then(scheduler, ticketRes =>
            {
                PreviousTicketNumber = ticketRes.ReferenceCode;
            })
            .Catch(exc =>
            {
                // Only HttpProblemException carries an HTTP status; an exception of any other type
                // is always logged.
                var mgpException = exc as HttpProblemException;

                // 404 is an expected result if the user has not yet submitted a ticket.
                if (mgpException == null || mgpException.HttpProblem.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    //if this fails we don't want to stop the whole page from filling in CS, so we don't have a ui prompt
                    Log.Error("Error retrieving last ticket: {0} : {1}", exc.Message, exc.InnerException != null ? exc.InnerException.Message : string.Empty);

                }
                // Both the expected 404 and real errors end with the NO_TICKET placeholder.
                PreviousTicketNumber = string.Empty;

            });
    }

    private void RetrieveCSInfo()
    {
        var supportService = ServiceProvider.Current.GetRequiredService<ISupportTicketService>();
        var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();
        // These are a fixed country code and language key. The response maps languages to details,
        // and only the entry under "en" is used.
        string defaultCountry = "NA";
        string regionalLang = "en";
        supportService.GetSupportContactDetailsDeferred(defaultCountry)
            .Then(scheduler, contactRes =>
            {
                if (!contactRes.TryGetValue(regionalLang, out SupportContactDetails details))
                {
                    //log that we failed to find languange redionality
                    Log.Error("No contact details found for prefered language: {0}", regionalLang);
                    // Without that entry, the phone number and hours keep their placeholders and
                    // the status stays blank.
                    return;
                }

                ContactPhoneNumber = details.PhoneNumber;
                var startTime = details.Hours.StartTime;
                var endTime = details.Hours.EndTime;
                //Converting utc to local time
                NextTimeWindowEnd = System.TimeZone.CurrentTimeZone.ToLocalTime(endTime).ToString();
                // The times are turned into text with DateTime's default ToString, so their format
                // follows the current culture.
                NextTimeWindowStart = System.TimeZone.CurrentTimeZone.ToLocalTime(startTime).ToString();

                // Support counts as open only when start < now < end, both comparisons strict.
                // With hours from 14:00 to 22:00 UTC, 15:30 gives OPEN, while exactly 22:00 or
                // 13:00 gives CLOSED.
                if (GameShared.DateTimeService.Current.UtcNow.CompareTo(endTime) < 0)
                {
                    if (GameShared.DateTimeService.Current.UtcNow.CompareTo(startTime) > 0)
                    {
                        CurrentStatus = LocalizationService.Current.Get("OPEN");
                        return;
                    }
                }
                CurrentStatus = LocalizationService.Current.Get("CLOSED");
            })
            .Catch(exc =>
            {
                //if this fails we don't want to stop the whole page from filling in CS, so we don't have a ui prompt
                Log.Error("Error retrieving support contact details: {0} : {1}", exc.Message, exc.InnerException != null ? exc.InnerException.Message : string.Empty);
            });
    }
    #endregion

    #region Public Methods

    public void OpenKnownIssues()
    {
        // The URL comes from the localization table, so each language can point to its own page;
        // Application.OpenURL hands it to the platform.
        var knownIssuesUrl = ServiceProvider.Current.GetRequiredService<LocalizationService>().Get("KNOWN_ISSUES_LINK");

        Application.OpenURL(knownIssuesUrl);
    }
    public void OpenFAQ()
    {
        var faqUrl = ServiceProvider.Current.GetRequiredService<LocalizationService>().Get("FAQ_LINK");
        Application.OpenURL(faqUrl);
    }
    private void Refresh()
    {
        // Resetting first means values from a previous visit are not shown while the new requests
        // are pending.
        PreviousTicketNumber = string.Empty;
        ContactPhoneNumber = string.Empty;
        NextTimeWindowEnd = string.Empty;
        NextTimeWindowStart = string.Empty;
        CurrentStatus = string.Empty;
        // The two requests run independently, and either one may finish first.
        RetrieveLastTicket();
        RetrieveCSInfo();
    }

    #endregion
}
