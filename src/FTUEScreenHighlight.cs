/*
 * Surrounds a rectangular cutout with nine anchored RectTransforms: eight pieces around it and one
 * center piece. SetHighlight takes the cutout edges as normalized anchor values, where 0 and 1 are
 * the parent's borders, and rewrites the anchors so the outer pieces tile everything outside the
 * cutout. Awake publishes the instance in the static Current so callers can reach it without
 * holding a reference. A second instance logs an error and then replaces the first.
 */
using Turbine.Logging;
using UnityEngine;

/// <summary>
/// Represents a modal, highlight for FTUE
/// </summary>
public class FTUEScreenHighlight : MonoBehaviour
{
    /// <summary>
    /// Holds whichever instance ran Awake most recently.
    /// </summary>
    public static FTUEScreenHighlight Current = null;

    /// <summary>
    /// Rect that represents our "cutout" for the highlight
    /// </summary>
    [SerializeField]
    private RectTransform bottomLeft;
    [SerializeField]
    private RectTransform left;
    [SerializeField]
    private RectTransform topLeft;
    [SerializeField]
    private RectTransform bottomRight;
    [SerializeField]
    private RectTransform right;
    [SerializeField]
    private RectTransform topRight;
    [SerializeField]
    private RectTransform bottom;
    [SerializeField]
    private RectTransform top;
    [SerializeField]
    private RectTransform center;

    /// <summary>
    /// Basic singleton pattern, single instance throughout scene
    /// </summary>
    private void Awake()
    {
        if (Current != null)
        {
            LogManager.GetLogger<FTUEScreenHighlight>().Error("Multiple FTUEScreenHighlight placed in the scene, this is not supported");
        }

        Current = this;
    }

    /// <summary>
    /// Changes the area around center highlight
    /// </summary>
    /// <param name="leftEdge">Left edge.</param>
    /// <param name="rightEdge">Right edge.</param>
    /// <param name="bottomEdge">Bottom edge.</param>
    /// <param name="topEdge">Top edge.</param>
    public void SetHighlight(float leftEdge, float rightEdge, float bottomEdge, float topEdge)
    {
        // The comparison is exact, so the center is hidden only when an edge lies exactly on a
        // parent border. For example, a leftEdge of 0.001 still shows the center.
        if (leftEdge == 0 || rightEdge == 1 || bottomEdge == 0 || topEdge == 1)
        {
            center.gameObject.SetActive(false);
        }
        else
        {
            center.anchorMin = new Vector2(leftEdge, bottomEdge);
            center.anchorMax = new Vector2(rightEdge, topEdge);
            center.gameObject.SetActive(true);
        }

        // Example SetHighlight(0.2, 0.8, 0.3, 0.6): topLeft spans x 0–0.2 and y 0.6–1, while left
        // spans x 0–0.2 and y 0.3–0.6.
        topLeft.anchorMin = new Vector2(0, topEdge);
        topLeft.anchorMax = new Vector2(leftEdge, 1);

        left.anchorMin = new Vector2(0, bottomEdge);
        left.anchorMax = new Vector2(leftEdge, topEdge);

        // Only anchorMax is set here, so the other corner of this piece keeps whatever anchorMin
        // the object already has.
        bottomLeft.anchorMax = new Vector2(leftEdge, bottomEdge);

        // Only anchorMin is set here, so this piece's anchorMax keeps the value already on the
        // object.
        topRight.anchorMin = new Vector2(rightEdge, topEdge);

        right.anchorMin = new Vector2(rightEdge, bottomEdge);
        right.anchorMax = new Vector2(1, topEdge);

        bottomRight.anchorMin = new Vector2(rightEdge, 0);
        bottomRight.anchorMax = new Vector2(1, bottomEdge);

        bottom.anchorMin = new Vector2(leftEdge, 0);
        bottom.anchorMax = new Vector2(rightEdge, bottomEdge);

        top.anchorMin = new Vector2(leftEdge, topEdge);
        top.anchorMax = new Vector2(rightEdge, 1);
    }
}
