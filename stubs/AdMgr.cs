// Stand-in for the ad services manager (AdColony and Chartboost videos, interstitials, banners): no ad network is here.
using UnityEngine;
using UnityEngine.Events;

public class AdMgr : MonoBehaviour {
	public UnityEvent onVideoFinished = new UnityEvent();
	public UnityEvent onCBVideoFinished = new UnityEvent();
	public UnityEvent onInterstitialClosed = new UnityEvent();

	public void Initialize() {}

	public void RequestVideo() {}

	public bool IsVideoAvailable(string network) { return network == "AdColony" || network == "Chartboost"; }

	// No interstitial is shown, so the game starts at once.
	public bool ShowInterstitialAd(int gameType) { return false; }

	public void ShowBanner() { Debug.Log("AdMgr: banner shown"); }

	public void HideBanner() { Debug.Log("AdMgr: banner hidden"); }

	// Called by the scene's watch buttons: plays nothing and reports the video as watched.
	public void ShowVideo(string network) {
		if (network == "AdColony") onVideoFinished.Invoke();
		else if (network == "Chartboost") onCBVideoFinished.Invoke();
	}
}
