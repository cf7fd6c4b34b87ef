/*
 * Keeps a seat's shield and cooldown timers fresh while either one is active. Awake binds
 * ActiveShield and ActiveCooldown to the ShieldShouldBeActive and ActiveCooldown values of
 * SeatModelEntry, so the flags follow whichever entry is assigned. Update then counts down, and
 * every half second while a flag is true it asks the entry to recompute its bubble and cooldown
 * time.
 */
using Turbine.Bindings;
using Turbine.Unity;
using UnityEngine;

namespace GameClient.SeatsOfPower
{
    /// <summary>
    ///  Brief: Little object that lives on the radial icon for SeatsOfPower items
    ///  And polls to see whether its timer should be updated.
    /// </summary>
    public class PollForActiveShield : NotificationMonoBehaviour
    {
        public static readonly IBindingTarget ActiveShieldProperty = PropertyBindingTarget.Register<PollForActiveShield>("ActiveShield");
        public static readonly IBindingTarget ActiveCooldownProperty = PropertyBindingTarget.Register<PollForActiveShield>("ActiveCooldown");
        /// <summary>
        /// Poll interval in seconds. With 0.2s frames the countdown goes 0.3, 0.1, -0.1, so a poll
        /// fires on the third frame.
        /// </summary>
        private const float SECONDS_BETWEEN_POLLS = .5f;
        private float timeLeftBeforePoll = 0;
        private bool activeShield = false;
        private bool activeCooldown = false;

        private BindingsCollection bindingsCollection;
        private SeatsOfPowerModelEntry seatModelEntry = null;
        public SeatsOfPowerModelEntry SeatModelEntry
        {
            get { return seatModelEntry; }
            // SetProperty raises the change notification that the SeatModelEntry-rooted bindings
            // created in Awake can observe.
            set { SetProperty(ref seatModelEntry, value); }
        }

        public bool ActiveShield
        {
            get { return activeShield; }
            set { SetProperty(ref activeShield, value); }
        }

        public bool ActiveCooldown
        {
            get { return activeCooldown; }
            set { SetProperty(ref activeCooldown, value); }
        }

        void Start()
        {
            timeLeftBeforePoll = SECONDS_BETWEEN_POLLS;
        }

        void Awake()
        {
            timeLeftBeforePoll = SECONDS_BETWEEN_POLLS;
            bindingsCollection = new BindingsCollection(this);

            BindingBase activeShieldBinding = Binding.Create(this, "SeatModelEntry.ShieldShouldBeActive");
            bindingsCollection.SetBinding(ActiveShieldProperty, activeShieldBinding);

            BindingBase activeCooldownBinding = Binding.Create(this, "SeatModelEntry.ActiveCooldown");
            bindingsCollection.SetBinding(ActiveCooldownProperty, activeCooldownBinding);
        }

        void Update()
        {

            // While both flags are false the countdown is not touched, so it keeps its value until
            // a shield or cooldown becomes active.
            if (activeShield || activeCooldown)
            {
                timeLeftBeforePoll -= Time.deltaTime;
                if (timeLeftBeforePoll <= 0)
                {
                    // Resets to the full interval and drops any overshoot, so polls land slightly
                    // later than every 0.5s.
                    timeLeftBeforePoll = SECONDS_BETWEEN_POLLS;
                    // With no entry assigned, the poll does nothing but the interval still resets.
                    if (seatModelEntry != null)
                    {
                        seatModelEntry.UpdateTimeRemainingOnBubble();
                        seatModelEntry.UpdateTimeRemainingOnCooldown();
                    }
                }
            }
        }
    }
}
