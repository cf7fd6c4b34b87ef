/*
 * Filters characters as they are typed into the InputField on the same GameObject. Awake hooks
 * OnValidateInput into the field's per-character validation. Each added character is either
 * returned unchanged or replaced by the null character, which the field then drops.
 */
namespace GameClient
{
    using System.Globalization;
    using Turbine.Logging;
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(InputField))]
    public class InputFieldValidator : MonoBehaviour
    {
        private const char InvalidChar = '\0';
        private InputField inputField;
        private Turbine.Logging.ILogger log;

        private void Awake()
        {
            this.log = LogManager.GetLogger<InputFieldValidator>();
            this.inputField = GetComponent<InputField>();
            this.inputField.onValidateInput += this.OnValidateInput;
        }
        /// <summary>
        /// A space typed at index 0 is rejected, so the text cannot start with one. Other
        /// characters are classified by Unicode category. Control, format, surrogate halves (such
        /// as parts of emoji outside the Basic Multilingual Plane), private-use, other-symbol and
        /// unassigned characters are removed. Everything else passes through, and each decision is
        /// logged at debug level.
        /// </summary>
        private char OnValidateInput(string input, int charIndex, char addedChar)
        {
            if (addedChar == ' ' && charIndex == 0)
            {
                return InputFieldValidator.InvalidChar;
            }

            UnicodeCategory unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(addedChar);
            switch (unicodeCategory)
            {
                case UnicodeCategory.Control:
                case UnicodeCategory.Format:
                case UnicodeCategory.Surrogate:
                case UnicodeCategory.PrivateUse:
                case UnicodeCategory.OtherSymbol:
                case UnicodeCategory.OtherNotAssigned:
                    {
                        this.log.Debug("Added char in category {0}. Deleting.", unicodeCategory);
                        return InputFieldValidator.InvalidChar;
                    }
                default:
                    {
                        this.log.Debug("Added char in category {0}. OK", unicodeCategory);
                        return addedChar;
                    }
            }
        }
    }
}
