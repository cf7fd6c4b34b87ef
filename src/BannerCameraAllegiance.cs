/*
 * Turns an allegiance banner camera on for one second after Start and after each non-null
 * BannerDesc is assigned, then off again. A new snapshot restarts that one-second window.
 */
using GameClient.Allegiance;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine;

public class BannerCameraAllegiance : NotificationMonoBehaviour
{
    [SerializeField] private GameObject cameraGO;

    private BannerDesc bannerDesc;

    public BannerDesc BannerDesc
    {
        get { return this.bannerDesc; }
        set
        {
            this.SetProperty(ref this.bannerDesc, value);

            // Assigning null still notifies but does not trigger a capture.
            if (bannerDesc != null)
            {
                TakeSnapshot();
            }
        }
    }

    void Start()
    {
        TakeSnapshot();
    }

    public void TakeSnapshot()
    {
        cameraGO.SetActive(true);

        StopAllCoroutines();

        StartCoroutine(Disable());
    }

    System.Collections.IEnumerator Disable()
    {
        yield return new WaitForSeconds(1f);

        cameraGO.SetActive(false);
    }
}
