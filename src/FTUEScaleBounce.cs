using UnityEngine;

/// <summary>
/// Loops the scale between the starting scale and bounceAmount times that scale, reversing
/// direction after each leg.
/// </summary>
public class FTUEScaleBounce : MonoBehaviour
{
    [SerializeField]
    private float bounceTime = 0.5f;
    [SerializeField]
    private float bounceAmount = .9f;

    private float time;

    private RectTransform rectTransform;
    private Vector3 initialScale;
    private Vector3 finalScale;
    private Vector3 currentScale;

    private bool direction = true;

    // Use this for initialization
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        initialScale = rectTransform.localScale;
    }

    void OnEnable()
    {
        // For example, a starting scale of 1 with bounceAmount 0.9 swings between 1 and 0.9.
        finalScale = initialScale * bounceAmount;
        currentScale = initialScale;
    }

    // Update is called once per frame
    void Update()
    {
        // time is normalised by bounceTime, so Lerp reaches its end at time 1.
        time += Time.deltaTime / bounceTime;

        if (direction)
        {
            currentScale = Vector3.Lerp(initialScale, finalScale, time);
        }
        else
        {
            currentScale = Vector3.Lerp(finalScale, initialScale, time);
        }
        rectTransform.localScale = currentScale;

        // The switch compares normalised time against 1, so each leg ends once the lerp completes.
        if (time > 1f)
        {
            direction = !direction;
            time = 0;
        }
    }
}
