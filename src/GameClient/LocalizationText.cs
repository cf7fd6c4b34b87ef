/*
 * Fills the sibling Text component with the translation of key from LocalizationService.Current on
 * Start and on each enable, so a re-enabled label picks up the current strings; an empty key
 * leaves the text untouched.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
    [RequireComponent(typeof(Text))]
    public class LocalizationText : MonoBehaviour
    {
        public string key;
        private Text label;

        /// <summary>
        /// Null or empty values are dropped, so the label keeps its previous text.
        /// </summary>
        public string value { set { if (!string.IsNullOrEmpty(value)) label.text = value; } }

        void Awake()
        {
            label = GetComponent<Text>();
        }

        void OnEnable()
        {
            OnLocalize();
        }

        void Start()
        {
            OnLocalize();
        }

        public void OnLocalize()
        {
            if (string.IsNullOrEmpty(this.key))
            {
                return;
            }

            var localization = LocalizationService.Current;
            if (localization == null)
            {
                Debug.LogErrorFormat("Failed to localize text due to no localization service being registered. Key: {0}", this.key);
                return;
            }

            // Uses the default changeOnFallback, so a missing key shows as the key wrapped in
            // arrow markers.
            this.value = localization.Get(this.key);
        }
    }
}
