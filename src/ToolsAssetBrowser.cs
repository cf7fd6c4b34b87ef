/*
 * Manages a row of tab toggles that open and close an animated asset browser. Selecting a tab
 * switches off every other toggle. If the browser is closed, it fires the intro trigger and opens.
 * If the browser is open and the already active tab is selected again, it fires the outro trigger
 * and closes.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class ToolsAssetBrowser : MonoBehaviour
{
    public int currentTabIndex;

    public Animator m_AssetBrowserAnimator;
    public string m_AssetBrowserAnimationTriggerIntro;
    public string m_AssetBrowserAnimationTriggerOutro;
    public bool m_AssetBrowserOpen;

    public Toggle[] m_TabToggleWidgets;
    public Toggle m_ActiveTabToggleWidget;

    private bool ignoreTabChange;


    // Use this for initialization
    void Start ()
    {
        m_AssetBrowserOpen = false;
	}

    public void TabOpenCallback(bool toggle)
    {
        Debug.Log(toggle);
    }

    private void ResetTabs(Toggle onWidget)
    {
        // The flag stays set while other toggles are switched off, so any TabIndexChangedCallback
        // those changes raise skips ChangeTab.
        ignoreTabChange = true;
        for (int i = 0; i < m_TabToggleWidgets.Length; ++i)
        {
            if (m_TabToggleWidgets[i] != onWidget)
            {
                m_TabToggleWidgets[i].isOn = false;
            }
        }
        ignoreTabChange = false;
    }

    public void TabIndexChangedCallback(Toggle widget)
    {
        // Only do this when the value is not changing due to a mutual exclusion change.
        if (!ignoreTabChange)
        {
            ChangeTab(widget);
        }

        // This is recorded even when ChangeTab is skipped, so it always names the last toggle
        // passed in.
        m_ActiveTabToggleWidget = widget;
    }

    private void ChangeTab(Toggle widget)
    {
        ResetTabs(widget);

        if (m_AssetBrowserOpen)
        {
            // m_ActiveTabToggleWidget still holds the previous tab here, because
            // TabIndexChangedCallback updates it only after ChangeTab returns.
            if (widget == m_ActiveTabToggleWidget)
            {
                m_AssetBrowserAnimator.SetTrigger(m_AssetBrowserAnimationTriggerOutro);
                m_AssetBrowserOpen = false;
            }
        }
        else
        {
            m_AssetBrowserAnimator.SetTrigger(m_AssetBrowserAnimationTriggerIntro);
            m_AssetBrowserOpen = true;
        }
    }

}
