/*
 * A pooled item icon that flies from its spawn point to HUDItemDisplay.Current while its scale
 * tween runs from double size down to zero. When the position tween completes, it fires the HUD's
 * item particles, returns the object to its pool and deactivates it.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;

public class ItemGainBox : NotificationMonoBehaviour
{
    private PositionTween posTween;
    private ScaleTween scaleTween;
    private GameShared.Item itemGained;

    public GameShared.Item ItemGained
    {
        get { return itemGained; }
        set { SetProperty(ref itemGained, value); }
    }

    private void Awake()
    {
        posTween = GetComponent<PositionTween>();
        scaleTween = GetComponent<ScaleTween>();
    }

    public void Initialize(GameShared.Item item)
    {
        // Paired with the removal in the finally block of the completion handler.
        posTween.OnComplete += PositionTween_OnComplete;
        scaleTween.From = new Vector3(2f, 2f, 2f);
        scaleTween.To = Vector3.zero;

        ItemGained = item;
        posTween.From = gameObject.transform.position;
        posTween.To = HUDItemDisplay.Current.transform.position;
        gameObject.SetActive(true);

    }

    public void PositionTween_OnComplete()
    {
        try
        {
            HUDItemDisplay.Current.TriggerParticles();
            GetComponent<PooledGameObject>().Pool.ReturnObject(this.gameObject);
            gameObject.SetActive(false);
        }
        finally
        {
            posTween.OnComplete -= PositionTween_OnComplete;
        }
    }
}
