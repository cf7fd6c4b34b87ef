/*
 * Deactivates all direct children while this object's world x lies outside -15 to 17, and
 * reactivates them once x comes back inside. The visible flag makes each switch happen once per
 * crossing rather than every frame.
 */
using UnityEngine;

public class VisibilityController : MonoBehaviour
{
    #region Fields
    private bool visible = true;
    private float lowerBounds = -15f;
    private float upperBounds = 17f;
    #endregion

    #region Constructors
    public VisibilityController()
    { }
    #endregion

    #region Unity Methods
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The bounds are exclusive, so an x of exactly -15 or 17 still counts as inside.
        if (transform.position.x < lowerBounds || transform.position.x > upperBounds)
        {
            if (visible == true)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
                visible = false;
            }
        }
        else
        {
            if (visible == false)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(true);
                }
                visible = true;
            }
        }
    }
    #endregion
}
