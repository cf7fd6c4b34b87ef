/*
 * Drives the camera that renders the banner preview. It registers itself on the player model and
 * shows either the saved banner or the bannermaker's working banner. After each switch it turns
 * its own GameObject on for one second so a fresh image is captured. Start shows the saved banner
 * again once the allegiance request stops pending, plus two seconds.
 */
using GameClient;
using GameClient.Allegiance;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;

public class BannerCamera : NotificationMonoBehaviour
{
    [SerializeField] private GameObject savedBanner;

    [SerializeField] private GameObject bannermakerBanner;

    private BannerData bannermakerData;

    /// <summary>
    /// Cached so every snapshot reuses one wait object.
    /// </summary>
    private WaitForSeconds disableDelay = new WaitForSeconds(1f);

    private void Awake()
    {
        // The banner entry view models reach this instance through PlayerModel to request
        // snapshots.
        ServiceProvider.Current.GetRequiredService<GameClient.PlayerModel>().BannerCamera = this;
    }

    private System.Collections.IEnumerator Start()
    {
        var promise = AllegianceModel.Current.GetMyAllegianceDeferred();

        while (promise.IsPending)
        {
            yield return null;
        }

        yield return new WaitForSeconds(2);

        DisableBannermakerBanner();
    }

    public BannerData BannermakerData
    {
        get { return this.bannermakerData; }
        set { this.SetProperty(ref this.bannermakerData, value); }
    }

    public void EnableBannermakerBanner()
    {
        bannermakerBanner.SetActive(true);
        savedBanner.SetActive(false);

        TakeSnapshot();
    }

    public void DisableBannermakerBanner()
    {
        bannermakerBanner.SetActive(false);
        savedBanner.SetActive(true);

        TakeSnapshot();
    }

    public void SetBannerMakerData(BannerData bData)
    {
        this.BannermakerData = bData;
    }

    public void TakeSnapshot()
    {
        // Activation must come first, because a coroutine cannot be started on an inactive
        // GameObject.
        gameObject.SetActive(true);

        // This restarts the one-second window on repeated calls. It also ends Start's coroutine if
        // that is still waiting, and then Start's DisableBannermakerBanner call never happens.
        StopAllCoroutines();

        StartCoroutine(Disable());
    }
    System.Collections.IEnumerator Disable()
    {
        yield return disableDelay;

        gameObject.SetActive(false);
    }
}
