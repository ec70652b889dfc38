// Stand-in for the Google Mobile Ads Unity plug-in (GoogleMobileAds.Api): an ad network that fills loads and plays ads
// on the engine's loop, pausing the app while an ad covers it.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>What the network does; set by a test's own call.</summary>
    public static class AdNetwork
    {
        /// <summary>When true, loads fail with "No fill".</summary>
        public static bool NoFill;

        /// <summary>How long a shown ad covers the app, in seconds of game time.</summary>
        public static float AdSeconds = 5f;

        /// <summary>The reward the network has for the rewarded ad unit.</summary>
        public static string RewardType = "coins";
        public static double RewardAmount = 1;
    }

    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        public string AdUnitId { get; }

        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
            AdUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            bool fill = !AdNetwork.NoFill;
            UnityEngine.Engine.Schedule(0f, () =>
            {
                loaded = fill;
                if (fill)
                {
                    OnAdLoaded?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
                }
            });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            UnityEngine.Engine.Pause(true);
            UnityEngine.Engine.Schedule(AdNetwork.AdSeconds, () =>
            {
                OnAdClosed?.Invoke(this, EventArgs.Empty);
                UnityEngine.Engine.Pause(false);
            });
        }
    }

    public class RewardBasedVideoAd
    {
        private static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        public static RewardBasedVideoAd Instance
        {
            get { return instance; }
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<Reward> OnAdRewarded;

        /// <summary>The ad unit of the last load.</summary>
        public string AdUnitId { get; private set; }

        private bool loaded;

        private RewardBasedVideoAd()
        {
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            AdUnitId = adUnitId;
            bool fill = !AdNetwork.NoFill;
            UnityEngine.Engine.Schedule(0f, () =>
            {
                loaded = fill;
                if (fill)
                {
                    OnAdLoaded?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
                }
            });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            UnityEngine.Engine.Pause(true);
            UnityEngine.Engine.Schedule(AdNetwork.AdSeconds, () =>
            {
                OnAdRewarded?.Invoke(this, new Reward { Type = AdNetwork.RewardType, Amount = AdNetwork.RewardAmount });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
                UnityEngine.Engine.Pause(false);
            });
        }
    }
}
