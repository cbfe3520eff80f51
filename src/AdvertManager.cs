/*
 * Keeps one bottom banner ad alive across scenes. Start initializes the ads SDK, builds the banner
 * once, then polls every ten seconds. A poll requests an ad only while didBannerLoad is false. The
 * load and fail handlers flip that flag, so a failed load is retried on the next poll, and closing
 * an opened ad requests a fresh one at once.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class AdvertManager : MonoBehaviour {

    BannerView bannerView;
    /// <summary>
    /// Set by the load handlers and read by DisplayBanner; it starts false so the first poll, at
    /// time zero, requests an ad.
    /// </summary>
    bool didBannerLoad;

    string appId = "ca-app-pub-0000000000000000~0000000000";
    string bannerId = "ca-app-pub-0000000000000000/0000000000";

    int numClicks;

	// Use this for initialization
	void Start () {

        MobileAds.Initialize(appId);
        DontDestroyOnLoad(this);

        didBannerLoad = false;
        SetUpBanner();

        InvokeRepeating("DisplayBanner", 0f, 10f);
    }

    private void Awake()
    {
        Screen.orientation = ScreenOrientation.Portrait;
    }

    void SetUpBanner()
    {
        bannerView = new BannerView(bannerId, AdSize.SmartBanner, AdPosition.Bottom);

        bannerView.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        bannerView.OnAdLoaded += HandleOnAdLoaded;
        bannerView.OnAdOpening += HandleOnAdOpened;
        bannerView.OnAdClosed += HandleOnAdClosed;
    }

    void RequestBanner()
    {
        AdRequest request = new AdRequest.Builder().Build();

        bannerView.LoadAd(request);
    }

    void DisplayBanner()
    {
        if (!didBannerLoad)
        {
            RequestBanner();
        }
    }

    #region Banner
    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        didBannerLoad = false;

        Debug.Log("Ads: Ad failed to load");
    }
    public void HandleOnAdLoaded(object sender, System.EventArgs args)
    {
        didBannerLoad = true;

        Debug.Log("Ads: Ad finished loading");
    }
    public void HandleOnAdOpened(object sender, System.EventArgs args)
    {
        numClicks += 1;
    }
    public void HandleOnAdClosed(object sender, System.EventArgs args)
    {
       RequestBanner();
    }
    #endregion
}
