/*
 * Makes a UI pointer bob up and down by moving its vertical anchors between their starting values
 * and those values plus bounceAmount, one leg every bounceTime seconds.
 */
using UnityEngine;

public class FTUEPointerBounce : MonoBehaviour
{
    [SerializeField]
    private float bounceTime = 0.5f;

    /// <summary>
    /// In anchor units, a fraction of the parent's height; -0.1 moves anchors at 0.5–0.6 down to
    /// 0.4–0.5.
    /// </summary>
    [SerializeField]
    private float bounceAmount = -0.1f;

    private float time;

    private RectTransform rectTransform;
    private Vector2 initialVertical;
    private Vector2 finalVertical;
    private Vector2 currentVertical;

    private bool direction = true;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        initialVertical = new Vector2( rectTransform.anchorMin.y, rectTransform.anchorMax.y );
    }

    private void OnEnable()
    {
        // Recomputed on each enable from the anchors captured in Awake; time and direction are not
        // reset.
        finalVertical = new Vector2( initialVertical.x + bounceAmount, initialVertical.y + bounceAmount );
        currentVertical = initialVertical;
    }

    private void Update()
    {
        time += Time.deltaTime / bounceTime;

        if ( direction )
        {
            currentVertical = Vector2.Lerp( initialVertical, finalVertical, time );
        }
        else
        {
            currentVertical = Vector2.Lerp( finalVertical, initialVertical, time );
        }
        
        rectTransform.anchorMin = new Vector2( rectTransform.anchorMin.x, currentVertical.x );
        rectTransform.anchorMax = new Vector2( rectTransform.anchorMax.x, currentVertical.y );


        // Lerp clamps values past 1, so the end position holds for that frame before the direction
        // flips.
        if ( time > 1.0f )
        {
            direction = !direction;
            time = 0;
        }
    }
}
