using UnityEngine;

namespace IRONSOURCE_PACKER {
	/// <summary>
	/// Wraps the IronSource SDK events for the rest of the game and keeps one interstitial queued
	/// at all times.
	/// </summary>
	public class IronSourceEventHandler : Singleton_Template<IronSourceEventHandler> {

		public delegate void OnRewardAds(IronSourcePlacement obj);

		public event OnRewardAds onRewardAds;


		public delegate void OnAdsSkipped();

		public event OnAdsSkipped onAdsSkipped;

		
		public delegate void OnRewardAdsClosed();

		public event OnRewardAdsClosed onRewardAdsClosed;

		/// <summary>
		/// Handlers are attached in Start, so SDK events raised before this object's Start runs are
		/// not received by this class.
		/// </summary>
		void Start() {

			IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent += IronSourceEvents_onRewardedVideoAdStartedEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent += IronSourceEvents_onRewardedVideoAdEndedEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent += IronSourceEvents_onRewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += IronSourceEvents_onRewardedVideoAdShowFailedEvent;

			//Add Interstitial Events
			IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
			IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
			IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
			IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
			IronSourceEvents.onInterstitialAdRewardedEvent += InterstitialAdRewardedEvent;
			IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;

		}

		/// <summary>
		/// Steps run in order: report start and set client-side callbacks before init, then load
		/// the banner and interstitial, and only after that display the banner.
		/// </summary>
		public void InitAds(string sAppId) {

			IronSource.Agent.reportAppStarted();

			//INITIALIZATION - DEVELOPER SIDE CALLBACKS 
			IronSourceConfig.Instance.setClientSideCallbacks(true);

			IronSource.Agent.validateIntegration();

			//INITIALIZATION

			IronSource.Agent.init(sAppId, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.OFFERWALL, IronSourceAdUnits.BANNER);

			// The banner is placed at the bottom when loaded, and displayBanner below makes it
			// visible.
			IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM);
			IronSource.Agent.loadInterstitial();



			//SHOW BANNER
			IronSource.Agent.displayBanner();

		}

		void IronSourceEvents_onRewardedVideoAdShowFailedEvent(IronSourceError obj) {

		}

		void IronSourceEvents_onRewardedVideoAdRewardedEvent(IronSourcePlacement obj) {
			Debug.Log("DEV - SHOW REWARD AD 3");
			// Subscribers are optional, so the reward is passed on only when someone listens.
			if (onRewardAds != null) onRewardAds(obj);
		}

		void IronSourceEvents_onRewardedVideoAdEndedEvent() {
		}

		void IronSourceEvents_onRewardedVideoAdStartedEvent() {
		}

		void RewardedVideoAvailabilityChangedEvent(bool obj) {
		}

		void RewardedVideoAdOpenedEvent() {
		}

		void RewardedVideoAdClosedEvent() {
			Debug.Log("DEV - SHOW REWARD AD 4");
			if (onRewardAdsClosed != null) onRewardAdsClosed();
		}

		/************* Interstitial AdInfo DELEGATES *************/
		//Invoked when the Interstitial Ad Unit has opened, and user left the application screen.
		void InterstitialAdOpenedEvent() {

		}
		//Invoked when the interstitial ad closed and the user goes back to the application screen.
		void InterstitialAdClosedEvent() {

			Debug.Log("ADS LOAD INTERS");
			// Each interstitial can be shown once, so a new load is started as soon as one closes
			// to have the next ready.
			IronSource.Agent.loadInterstitial();

		}
		//Invoked when the Interstitial Ad Unit has opened. This is the impression indication. 
		void InterstitialAdShowSucceededEvent() {
		}

		void InterstitialAdRewardedEvent() {

		}
		void InterstitialAdReadyEvent() {
		}
		//Invoked when the interstitial ad failed to load.
		void InterstitialAdLoadFailedEvent(IronSourceError obj) {
			Debug.Log("ADS RELOAD INTERS");
			// This retries straight away with no delay or limit, so a lasting failure keeps the
			// load cycle going.
			IronSource.Agent.loadInterstitial();
		}

	}
}
