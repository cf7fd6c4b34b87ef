using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// What a notification panel shows: a title, a text, an icon, and how long it stays up.
    /// </summary>
    public class NotificationModel : NotificationObject
    {
        /// <summary>
        /// Seconds a notification stays up unless set otherwise (the slow toast time of DialogUtils).
        /// </summary>
        public const float DefaultDuration = 3f;

        private string titleText = string.Empty;
        public string TitleText
        {
            get { return titleText; }
            set { SetProperty(ref titleText, value, "TitleText"); }
        }

        private string descText = string.Empty;
        public string DescText
        {
            get { return descText; }
            set { SetProperty(ref descText, value, "DescText"); }
        }

        private string spriteName = string.Empty;
        public string SpriteName
        {
            get { return spriteName; }
            set { SetProperty(ref spriteName, value, "SpriteName"); }
        }

        private float duration = DefaultDuration;
        public float Duration
        {
            get { return duration; }
            set { SetProperty(ref duration, value, "Duration"); }
        }

        /// <summary>
        /// Called each time a view takes this model.
        /// </summary>
        public virtual void OnDisplayed(NotificationView view)
        {
        }
    }
}
