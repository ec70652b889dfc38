// Stand-in for the Google Mobile Ads Unity plug-in (GoogleMobileAds.Api), an ad service: loads fill and ads play on
// the engine's loop, pausing the app while an ad covers it.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary> What the network does; only a test's own call changes it. </summary>
    public static class AdNetwork
    {
        public static bool NoFill;
        /// <summary> How long a shown ad covers the app, in seconds of game time. </summary>
        public static float AdSeconds = 5f;
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class Reward : EventArgs
    {
        public string Type;
        public double Amount;
    }

    /// <summary> A load answers on the next frame; a shown ad pauses the app, and once watched closes and resumes it. </summary>
    public abstract class Ad
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        bool loaded;
        protected bool shown;

        protected void Load(bool usable = true)
        {
            bool fill = usable && !AdNetwork.NoFill;
            Engine.Schedule(0f, () =>
            {
                loaded = fill;
                if (fill) OnAdLoaded?.Invoke(this, EventArgs.Empty);
                else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            });
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            shown = true;
            Engine.Pause(true);
            Engine.Schedule(AdNetwork.AdSeconds, () =>
            {
                Watched();
                OnAdClosed?.Invoke(this, EventArgs.Empty);
                Engine.Pause(false);
            });
        }

        protected virtual void Watched() { }
    }

    /// <summary> Single use: once shown, it loads no more. </summary>
    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) { }
        public void LoadAd(AdRequest request) => Load(!shown);
    }

    public class RewardBasedVideoAd : Ad
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) => Load();
        protected override void Watched() => OnAdRewarded?.Invoke(this, new Reward { Type = "coins", Amount = 1 });
    }
}
