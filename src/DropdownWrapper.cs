/*
 * Mirrors a UI Dropdown's options and selected index as notifying properties, and keeps a
 * localized string for the selected option. Awake seeds both from the Dropdown itself. Later index
 * changes, through StoreValueChange or SelectedOption, push the index back to the Dropdown and
 * look the string up again through LocalizationService.
 */
#region

using GameClient;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

#endregion

[RequireComponent(typeof(Dropdown))]
class DropdownWrapper : NotificationMonoBehaviour
{
    #region Private Vars

    private Dropdown dropdown;

    private int selectedOption;

    private List<Dropdown.OptionData> issueOptions;

    private string selectedOptionString;

    #endregion

    #region Properties

    #region Public Properties

    public void Awake()
    {
        dropdown = GetComponent<Dropdown>();

        IssueOptions = dropdown.options;
        SelectedOption = 0;
    }
    public int SelectedOption
    {
        set
        {
            // The Dropdown is written only when SetProperty reports a change, but the string below
            // is refreshed on every set.
            if (SetProperty(ref selectedOption, value))
            {
                dropdown.value = value;

            }

            try
            {
                // The option text is used as a localization key. With no options, issueOptions
                // stays null, so the indexer throws; an out-of-range index throws too. Both cases
                // are caught and logged.
                SelectedOptionString = LocalizationService.Current.Get(IssueOptions[value].text);
            }
            catch
            {
                LogManager.Current.GetLogger<DropdownWrapper>().Error("Failed to set SelectedOptionString for gameObject {0}", gameObject);
            }
        }
        get
        {
            return selectedOption;
        }
    }

    public List<Dropdown.OptionData> IssueOptions
    {
        set
        {
            // A null or empty list is ignored, and the previous options stay in place.
            if (value != null && value.Count != 0)
            {
                if (SetProperty(ref issueOptions, value))
                {
                    dropdown.options = value;
                }
            }
        }
        get
        {
            return issueOptions;
        }
    }
    #endregion

    #endregion
    public void StoreValueChange(int index)
    {
        SelectedOption = index;
    }

    public string SelectedOptionString
    {
        set
        {
            SetProperty(ref selectedOptionString, value);
        }
        get
        {
            return selectedOptionString;
        }
    }

}
