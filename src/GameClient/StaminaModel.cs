/*
 * Tracks the player's stamina and maximum stamina and turns them into fill fractions for a bar.
 * Stamina arrives from the stamina service through GetStaminaDeferred, or from an already fetched
 * response through UpdateFromCache. Maximum stamina is read live from a PropertyModel entry, and a
 * change to that entry recomputes the fraction. Every change to Stamina or the maximum recomputes
 * Percent. Percent invokes OnPercentChanged and stores the raw value for DisplayedPercentage,
 * which rescales it into a range that starts above zero.
 */
using System;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using StaminaServiceClient;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    [Service]
    public class StaminaModel : NotificationObject
    {
        ILogger Log;
        protected PropertyModelEntry maxStaminaProperty;
        public Action<float, float> OnPercentChanged;
        /// <summary>
        /// Buffer used twice by DisplayedPercentage: 2 × 0.062 = 0.124 is added as an offset, and
        /// the rest of the bar is 0.876.
        /// </summary>
        const float barBuffer = .062f;

        /// <summary>
        /// Needs PropertyModel to be registered. It subscribes to the max-stamina entry so that
        /// later changes refresh Percent and notify MaxStamina.
        /// </summary>
        public StaminaModel()
        {
            Log = LogManager.GetLogger<StaminaModel>();

            PropertyModel prop = ServiceProvider.Current.GetRequiredService<PropertyModel>();
            maxStaminaProperty = prop.GetPropertyModelEntry(ReservedDataID.Driven_MaxStamina);
            maxStaminaProperty.PropertyChanged += OnMaxStaminaChanged;
        }

        public static StaminaModel Current
        {
            get { return ServiceProvider.Current.GetRequiredService<StaminaModel>(); }
        }

        void OnMaxStaminaChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdatePercent();
            RaisePropertyChanged("MaxStamina");
        }

        public int MaxStamina
        {
            get 
            {
                // If the property is zero or negative, the current stamina is used when positive,
                // otherwise 1, so the divisor in UpdatePercent is never zero. Example: property 0
                // with stamina 5 gives a maximum of 5 and a Percent of 1; property 0 with stamina
                // 0 gives 1 and a Percent of 0.
                int maxStamina = (int)maxStaminaProperty.PropertyValue;
                if (maxStamina <= 0)
                {
                    maxStamina = Stamina > 0 ? Stamina : 1;
                }

                return maxStamina; 
            }
        }

        float percent;
        public float Percent
        {
            get { return percent; }
            set
            {
                // OnPercentChanged is handed to SetProperty. The raw fraction is then copied to
                // DisplayedPercentage, whose getter applies the buffer.
                SetProperty(ref percent, value, "Percent", OnPercentChanged);
                DisplayedPercentage = Percent;
            }
        }

        float displayedPercentage;
        public float DisplayedPercentage
        {
            get
            {
                float emptyAmt = barBuffer * 2f; //Buffer from 0, and 1
                float denom = 1f - emptyAmt;
                // Maps 0 to 0.124, 0.5 to 0.5 × 0.876 + 0.124 = 0.562, and 1 to 1.0. A Percent
                // above 1, when stamina exceeds the maximum, comes out above 1.
                return (displayedPercentage * denom) + emptyAmt;
            }
            private set { SetProperty(ref displayedPercentage, value, "DisplayedPercentage"); }
        }

        DateTime nextRegenTime;
        public DateTime NextRegenTime
        {
            get { return nextRegenTime; }
            private set { SetProperty(ref nextRegenTime, value, "NextRegenTime"); }
        }

        int stamina;
        public int Stamina
        {
            get { return stamina; }
            // Each stamina change runs OnStaminaChanged, which recomputes Percent.
            private set { SetProperty(ref stamina, value, "Stamina", OnStaminaChanged); }
        }

        void OnStaminaChanged(int oldValue, int newValue)
        {
            UpdatePercent();
        }

        void UpdatePercent()
        {
            // Uses the MaxStamina getter rather than the raw property, so its zero-or-negative
            // fallback applies.
            Percent = (float)stamina / (float)MaxStamina;
        }

        public IPromise GetStaminaDeferred()
        {
            var staminaClient = ServiceProvider.Current.GetRequiredService<StaminaServiceClient.StaminaService>();
            IUnityTaskScheduler unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            return staminaClient.GetDeferred()
            .Then(unityTaskScheduler, staminaResponse =>
            {
                // A null response is logged and leaves the state unchanged. Zero or negative
                // stamina is only logged at info level and is still applied.
                if (staminaResponse == null)
                {
                    Log.Error("Stamina response from server was null!");
                    return;
                }

                if (staminaResponse.Stamina <= 0)
                {
                    Log.Info("Stamina is at: {0}", staminaResponse.Stamina);
                }

                UpdateFromCache(staminaResponse);
            })
                .Catch(exc =>
                {
                    Log.Error("Get Stamina failed. Error = [{0}]", exc.ToString());
                    // Besides logging, the failure goes to the shared error handler.
                    CommonErrorHandler.Handle(exc);
                });
        }

        public void UpdateFromCache(StaminaResponse staminaResponse)
        {
            // A null response is ignored. Stamina is set first, so Percent is recomputed before
            // NextRegenTime changes.
            if (staminaResponse == null)
            { return; }
            Stamina = staminaResponse.Stamina;
            NextRegenTime = staminaResponse.NextRegenTime;
        }
    }
}
