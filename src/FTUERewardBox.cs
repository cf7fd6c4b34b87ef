/*
 * Plays a reward reveal each time the object is enabled. After initialDelay, the box grows from
 * zero to maxScaleValue over initialScaleTime, then eases back to unit scale over
 * scaleReboundTime. It then types textValue one character per textTime and finally turns on the
 * particle object. The flags pastInitialDelay, scaling and rebounding select the phase, and one
 * shared time accumulator is reset to zero at each phase change. OnEnable resets all of this state
 * so the sequence replays from the start on every enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTUERewardBox : MonoBehaviour
{
    [SerializeField]
    private float initialDelay = .25f;
    [SerializeField]
    private float initialScaleTime = 1.0f;
    [SerializeField]
    private Vector3 maxScaleValue = new Vector3(1.1f, 1.1f, 1.1f);
    [SerializeField]
    private float scaleReboundTime = 0.2f;
    [SerializeField]
    private float textTime = 0.15f;
    [SerializeField]
    private string textValue = "500";

    [SerializeField]
    private RectTransform scaleTransform;
    [SerializeField]
    private Text textField;

    [SerializeField]
    private GameObject particles;

    private bool scaling = true;
    private float time;
    private bool pastInitialDelay;
    private bool rebounding;
    private int currentStringIndex;

    void OnEnable()
    {
        scaleTransform.localScale = Vector3.zero;
        pastInitialDelay = false;
        scaling = true;
        rebounding = false;
        time = 0;
        textField.text = string.Empty;
        currentStringIndex = 0;
        particles.SetActive(false);
        // textValue must parse as a whole number, or Convert.ToInt32 throws. The particle
        // component is given this value while the particles are still inactive.
        particles.GetComponent<FTUEParticleToTarget>().SetValues(System.Convert.ToInt32(textValue));
    }

    void OnDisable()
    {
        particles.SetActive(false);
    }
    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so time advances once per
        // physics step.
        time += Time.deltaTime;
        if (!pastInitialDelay)
        {
            if (time >= initialDelay)
            {
                pastInitialDelay = true;
            }
            else
            {
                return;
            }
        }

        if (scaling)
        {
            if (rebounding)
            {
                if (time >= scaleReboundTime)
                {
                    scaling = false;
                    time = 0;
                }
                else
                {
                    // With scaleReboundTime 0.2 and time 0.1, the scale is halfway from 1.1 to 1,
                    // giving 1.05 on each axis.
                    scaleTransform.localScale = Vector3.Lerp(maxScaleValue, Vector3.one, (time / scaleReboundTime));
                }
            }
            else
            {
                if (time >= initialScaleTime)
                {
                    rebounding = true;
                    time = 0;
                }
                else
                {
                    scaleTransform.localScale = Vector3.Lerp(Vector3.zero, maxScaleValue, (time / initialScaleTime));
                }
            }
        }
        else
        {
            // For "500", the text goes "5", "50", "500" over three textTime intervals. After one
            // more interval the index equals the length, and the particles are activated once.
            if (time >= textTime)
            {
                if (currentStringIndex < textValue.Length)
                {
                    time = 0;
                    currentStringIndex++;
                    textField.text = textValue.Substring(0, currentStringIndex);
                }
                else if (!particles.activeInHierarchy)
                {
                    particles.SetActive(true);
                }
            }
        }
    }
}
