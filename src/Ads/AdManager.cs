/*
 * Wraps Google Mobile Ads behind static methods and events for one interstitial and one rewarded
 * video ad. The first Awake keeps the object across scenes and wires the SDK callbacks. Callers
 * then call LoadInterstitialAd or LoadRewardAd, wait for OnInterstitialLoaded or
 * OnRewardAdFecthed, and call ShowInterstitial or ShowRewarded. A load event is raised only when
 * the ad is loaded and its cooldown since the last show or reward has passed, so listeners can
 * treat it as permission to show. isAdShown is set on each show and cleared when the app resumes
 * from pause.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

namespace Mivalix.Ads {
	public class AdManager : MonoBehaviour {

		private static string interstitialIdAndroid = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
		private static string interstitialIdIOS = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
		private static string rewardIdAndroid = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";
		private static string rewardIdIOS = "YOUR_IOS_REWARDED_AD_UNIT_ID";

		/// <summary>
		/// Cooldowns in seconds of Time.time. An interstitial may show again only 120 s after the
		/// last one closed, and a rewarded ad only 60 s after the last reward.
		/// </summary>
		private static float interstitialPeriod = 120f;
		private static float rewardPeriod = 60f;

		public static event Action OnInterstitialLoaded;
		public static event Action OnInterstitialFailedToLoad;

		public static event Action<string, float> OnRewardAdFecthed;
		public static event Action OnRewardAdFailedToFetch;
		public static event Action<string, float> OnRewardAdComplete;

		public static event Action OnAdPreShown;

		/// <summary>
		/// Starting far below zero makes the cooldown test pass from launch: -1000 + 120 = -880,
		/// which Time.time always exceeds.
		/// </summary>
		private static float lastInterstitialShown = -1000f;
		private static float lastRewardShown = -1000f;

		private static string interstitialId;
		private static InterstitialAd interstitialAd;
		private static RewardBasedVideoAd rewardAd;

		public static bool isAdShown;
		public static bool initialized;

		/// <summary>
		/// The reward type and amount are stored when a load is requested and echoed back in the
		/// fetched and complete events, because the SDK callbacks here do not carry them.
		/// </summary>
		private static string rewardType = string.Empty;
		private static float rewardAmount;

		/// <summary>
		/// Only the first instance sets up the SDK objects. Later instances skip setup, so the
		/// static ads and their handlers are created once per run.
		/// </summary>
		protected void Awake() {
			if (!initialized) {
				DontDestroyOnLoad(this.gameObject);
				initialized = true;

				AddListeners();
			}
		}

		/// <summary>
		/// isAdShown stays true from a show until the app next resumes from pause.
		/// </summary>
		protected void OnApplicationPause(bool pause) {
			if (!pause) {
				isAdShown = false;
			}
		}

		private static void AddListeners() {

			// On platforms other than Android and iPhone, interstitialId stays null. No
			// interstitial is then created, and the interstitial load and show methods do nothing.
			if (Application.platform == RuntimePlatform.Android) {
				interstitialId = interstitialIdAndroid;
			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
				interstitialId = interstitialIdIOS;
			}

			if (interstitialId != null) {
				interstitialAd = new InterstitialAd(interstitialId);

				interstitialAd.OnAdLoaded += Interstitial_OnAdLoaded;
				interstitialAd.OnAdFailedToLoad += Interstitial_OnAdFailedToLoad;
				interstitialAd.OnAdClosed += InterstitialAd_OnAdClosed;
			}

			rewardAd = RewardBasedVideoAd.Instance;

			rewardAd.OnAdLoaded += RewardAd_OnAdLoaded;
			rewardAd.OnAdFailedToLoad += RewardAd_OnAdFailedToLoad;
			rewardAd.OnAdRewarded += RewardAd_OnAdRewarded;
			
		}

		/// <summary>
		/// Raises OnInterstitialLoaded at once when a loaded ad is already allowed to show.
		/// Otherwise it requests a new load, whose handler raises the event only if the cooldown
		/// has also passed.
		/// </summary>
		public static void LoadInterstitialAd() {
			if (interstitialAd != null) {

				if (IsInterstitialOkForShow()) {
					if (OnInterstitialLoaded != null) {
						OnInterstitialLoaded();
					}
					return;
				}

				var request = new AdRequest.Builder()
					.Build();

				interstitialAd.LoadAd(request);
			}
		}

		/// <summary>
		/// Example: if the ad closed at t = 300 s, this stays false until Time.time passes 420 s,
		/// even with an ad loaded.
		/// </summary>
		private static bool IsInterstitialOkForShow() {
			return interstitialAd != null && (interstitialAd.IsLoaded() && Time.time > (lastInterstitialShown + interstitialPeriod));
		}

		private static void Interstitial_OnAdLoaded(object sender, EventArgs e) {

			if (OnInterstitialLoaded != null && IsInterstitialOkForShow()) {
				OnInterstitialLoaded();
			}
		}

		private static void Interstitial_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e) {
			if (OnInterstitialFailedToLoad != null) {
				OnInterstitialFailedToLoad();
			}
		}

		private static void InterstitialAd_OnAdClosed(object sender, System.EventArgs e) {
			// The close time starts the 120 s cooldown. The fresh object below is not loaded here,
			// so LoadInterstitialAd must be called again before ShowInterstitial can succeed.
			lastInterstitialShown = Time.time;

			// An interstitial is shown once, so a new one takes the next request.
			interstitialAd = new InterstitialAd(interstitialId);
			interstitialAd.OnAdLoaded += Interstitial_OnAdLoaded;
			interstitialAd.OnAdFailedToLoad += Interstitial_OnAdFailedToLoad;
			interstitialAd.OnAdClosed += InterstitialAd_OnAdClosed;
		}

		/// <summary>
		/// Does nothing unless an ad is loaded and past its cooldown. OnAdPreShown fires before
		/// Show, so listeners react first.
		/// </summary>
		public static void ShowInterstitial() {
			if (IsInterstitialOkForShow()) {
				if (OnAdPreShown != null) {
					OnAdPreShown();
				}
				isAdShown = true;
				interstitialAd.Show();
			}
		}

		/// <summary>
		/// Stores the type and amount, then either reports an already loaded ad at once or requests
		/// one with the platform's unit id. On other platforms nothing is stored or requested.
		/// </summary>
		public static void LoadRewardAd(string type, float amount) {
			if (rewardAd != null) {

				if(IsRewardAdOkForShow())
				{
					rewardType = type;
					rewardAmount = amount;
					if (OnRewardAdFecthed != null)
					{
						OnRewardAdFecthed(rewardType, rewardAmount);
					}
				}
				else
				{
					string rewardIdOS = null;

					if (Application.platform == RuntimePlatform.Android) {
						rewardIdOS = rewardIdAndroid;
					} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
						rewardIdOS = rewardIdIOS;
					}
					
					if(rewardIdOS != null)
					{
						rewardType = type;
						rewardAmount = amount;
						rewardAd.LoadAd(new AdRequest.Builder().Build(), rewardIdOS);
					}
				}
			}
		}

		private static bool IsRewardAdOkForShow() {
			return rewardAd != null && (rewardAd.IsLoaded() && Time.time > lastRewardShown + rewardPeriod);
		}

		private static void RewardAd_OnAdLoaded(object sender, EventArgs e) {

			if (OnRewardAdFecthed != null && IsRewardAdOkForShow()) {
				OnRewardAdFecthed(rewardType, rewardAmount);
			}
		}

		private static void RewardAd_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e) {
			if (OnRewardAdFailedToFetch != null) {
				OnRewardAdFailedToFetch();
			}
		}

		/// <summary>
		/// The cooldown runs from the moment the reward is granted, not from the show. The event
		/// carries the type and amount last stored.
		/// </summary>
		private static void RewardAd_OnAdRewarded(object sender, Reward e) {
			lastRewardShown = Time.time;
			if (OnRewardAdComplete != null) {
				OnRewardAdComplete(rewardType, rewardAmount);
			}
		}

		/// <summary>
		/// Replaces the stored type, but the amount stays as given to LoadRewardAd.
		/// </summary>
		public static void ShowRewarded(string type) {
			if (IsRewardAdOkForShow()) {
				rewardType = type;
				if (OnAdPreShown != null) {
					OnAdPreShown();
				}
				isAdShown = true;
				rewardAd.Show();
			}
		}


	}
}
