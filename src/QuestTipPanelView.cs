/*
 * Shows the recommended quest in a tip box and swaps the tip with a hide-then-show animation when
 * the recommendation changes. Claiming chains four steps: send the claim, wait for the chest-open
 * animation, hide the tip box, then show whatever quest is recommended by then. Recommendation
 * changes during a claim do not swap the tip; the claim's last step picks them up instead.
 */
using GameClient;
using System.Collections;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;

public class QuestTipPanelView : PanelView
{
    private QuestModelEntry _currentRecommendedQuest = null;
    public QuestModelEntry CurrentRecommendedQuest
    {
        get
        {
            return _currentRecommendedQuest;
        }

        set
        {
            // Only a real change starts a tip swap.
            if (SetProperty(ref _currentRecommendedQuest, value))
            {
                SetCurrentTipQuest(_currentRecommendedQuest);
            }
        }
    }

    private QuestModelEntry _currentTipQuest = null;
    public QuestModelEntry CurrentTipQuest
    {
        get
        {
            return _currentTipQuest;
        }

        set
        {
            SetProperty(ref _currentTipQuest, value);
        }
    }

    [SerializeField]
    private PanelView tipBoxPanel;
    /// <summary>
    /// The latest claim chain, which blocks tip swaps until it completes.
    /// </summary>
    IPromise questClaimPromise;

    private ICommand claimQuestCommand;
    public ICommand ClaimQuestCommand
    {
        get
        {
            if (claimQuestCommand == null)
            {
                claimQuestCommand = new PromiseCommand((arg) =>
                {
                    questClaimPromise = QuestModel.Current.ClaimQuestDeferred(CurrentTipQuest, 10, "hud")
                        .ThenWaitFor(() =>
                        {
                            Deferred deferred = new Deferred();
                            MonoBehaviourHost.Instance.StartCoroutine(DelayForAnimation(deferred));
                            return deferred.Promise;
                        })
                        .ThenWaitFor(() =>
                        {
                            return tipBoxPanel.Hide();
                        })
                        .Then(() =>
                        {
                            // Shows a recommendation that arrived while the claim was running; if
                            // there is none, the box stays hidden.
                            if (CurrentRecommendedQuest != null)
                            {
                                CurrentTipQuest = CurrentRecommendedQuest;
                                tipBoxPanel.Show();
                            }
                        });
                    return questClaimPromise;
                });
            }
            return claimQuestCommand;
        }
    }

    [SerializeField]
    private Animator chestAnimator;

    private void Awake()
    {
        // Starts hidden until a recommended quest arrives.
        tipBoxPanel.gameObject.SetActive(false);
    }

    private IEnumerator DelayForAnimation(Deferred deferred)
    {
        // The trigger is set first, then each frame is polled until the layer reaches ChestOpen,
        // then waits out that state's length. If the layer lacks that state, the deferred succeeds
        // at once so the claim chain never stalls.
        chestAnimator.SetTrigger("Open");

        int layerIndex = chestAnimator.GetLayerIndex("ChestOpenLayer");
        int targetStateId = Animator.StringToHash("ChestOpen");

        AnimatorStateInfo state = chestAnimator.GetCurrentAnimatorStateInfo(layerIndex);

        if(!chestAnimator.HasState(layerIndex, targetStateId))
        {
            deferred.Succeed();
            yield break;
        }

        while(state.shortNameHash != targetStateId)
        {
            state = chestAnimator.GetCurrentAnimatorStateInfo(layerIndex);
            yield return null;
        }

        yield return new WaitForSeconds(state.length);

        deferred.Succeed();
    }

    private void SetCurrentTipQuest(QuestModelEntry entry)        
    {
        // Ignored while a claim is running, since the claim's last step shows the current
        // recommendation.
        if (questClaimPromise != null && !questClaimPromise.IsCompleted)
        {
            return;
        }

        // Without a tip box there is nothing to animate, so the value is set directly.
        if (tipBoxPanel == null)
        {
            CurrentTipQuest = entry;
            return;
        }

        if (entry == null)
        {
            // A null entry hides the box but leaves CurrentTipQuest as it was.
            tipBoxPanel.Hide();
            return;
        }

        if (!tipBoxPanel.IsShowing)
        {
            CurrentTipQuest = entry;
            tipBoxPanel.Show();
        }
        else
        {
            // The content changes only once the box is hidden, so the old quest never visibly
            // turns into the new one.
            tipBoxPanel.Hide(true, () =>
            {
                CurrentTipQuest = entry;
                tipBoxPanel.Show();
            });
        }
    }
}
