// Stand-ins for the mobile SDKs the game calls: the in-app store (UnityEngine.Purchasing), three ad
// networks (GoogleMobileAds.Api, AudienceNetwork, the global AppLovin), the crash reporter
// (BugsnagUnity), notifications (Unity.Notifications.Android) and the video player
// (UnityEngine.Video). None reaches a network. The store answers unpaid unless a test sets
// Store.Pays; ad networks load and, when shown, report a completed view unless Ads.NoFill is set.
// Their answers arrive on a later frame, as the SDKs' callbacks do.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace EngineStandIn
{
    public static class Store
    {
        /// <summary>False: every purchase fails as declined. Only a test sets it.</summary>
        public static bool Pays;
        public static readonly List<string> Requested = new List<string>();
    }

    public static class Ads
    {
        /// <summary>True: every load fails with no fill.</summary>
        public static bool NoFill;
        /// <summary>The network of every ad shown, in order.</summary>
        public static readonly List<string> Shown = new List<string>();
    }

    /// <summary>What the crash reporter and notifications were asked to do.</summary>
    public static class SdkCalls
    {
        public static readonly List<string> Log = new List<string>();
    }
}

namespace UnityEngine.Purchasing
{
    using EngineStandIn;

    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly List<KeyValuePair<string, string>> ids = new List<KeyValuePair<string, string>>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) ids.Add(new KeyValuePair<string, string>(s, id)); }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => ids.GetEnumerator();
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public interface IStoreController { void InitiatePurchase(string productId); }
    public interface IExtensionProvider { }
    public interface IPurchasingModule { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
        /// <summary>
        /// The modules passed in are ignored here, while the engine's builder uses them to pick the
        /// store backend.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        /// <summary>
        /// The store IDs are ignored, so a product is bought under its own id, whereas Unity IAP
        /// maps it to each store's ID.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products[id] = new Product { definition = new ProductDefinition { id = id, type = type } };
            return this;
        }
    }

    public static class UnityPurchasing
    {
        class Controller : IStoreController, IExtensionProvider
        {
            public IStoreListener listener;
            public ConfigurationBuilder builder;
            public void InitiatePurchase(string productId)
            {
                Store.Requested.Add(productId);
                builder.products.TryGetValue(productId, out var product);
                EngineStandIn.Runtime.Post(() =>
                {
                    if (product == null) listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    else if (Store.Pays) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                    else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                });
            }
        }

        /// <summary>
        /// Initialization here always succeeds on a later frame and never calls OnInitializeFailed,
        /// unlike Unity IAP, which reports a failure when purchasing or the products are
        /// unavailable.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var c = new Controller { listener = listener, builder = builder };
            EngineStandIn.Runtime.Post(() => listener.OnInitialized(c, c));
        }
    }
}

namespace GoogleMobileAds.Api
{
    using EngineStandIn;

    public static class MobileAds
    {
        /// <summary>
        /// Does nothing here, unlike the Google Mobile Ads SDK, which starts the SDK.
        /// </summary>
        public static void Initialize(string appId) { }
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
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd instance;
        public static RewardBasedVideoAd Instance => instance ?? (instance = new RewardBasedVideoAd());
        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        /// <summary>
        /// Handlers added here are dropped and never raised, while the real SDK raises this event
        /// when a click takes the user out of the app.
        /// </summary>
        public event EventHandler<EventArgs> OnAdLeavingApplication { add { } remove { } }

        public bool IsLoaded() => loaded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            Runtime.Post(() =>
            {
                if (Ads.NoFill) OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
                else { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); }
            });
        }

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Ads.Shown.Add("AdMob");
            Runtime.Post(() =>
            {
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnAdStarted?.Invoke(this, EventArgs.Empty);
                // The reward is always type coins, amount 1, whereas the real SDK reports what the
                // ad unit is set to give.
                OnAdRewarded?.Invoke(this, new Reward { Type = "coins", Amount = 1 });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}

namespace AudienceNetwork
{
    using EngineStandIn;

    public class RewardedVideoAd
    {
        readonly string placementId;
        bool valid, disposed;

        public Action RewardedVideoAdDidLoad;
        public Action<string> RewardedVideoAdDidFailWithError;
        public Action rewardedVideoAdDidSucceed;
        public Action rewardedVideoAdComplete;
        public Action RewardedVideoAdWillLogImpression;
        public Action RewardedVideoAdDidClick;
        public Action RewardedVideoAdDidClose;

        public RewardedVideoAd(string placementId) { this.placementId = placementId; }
        public void Register(GameObject gameObject) { }
        public bool IsValid() => valid && !disposed;
        public void Dispose() => disposed = true;

        public void LoadAd()
        {
            Runtime.Post(() =>
            {
                if (disposed) return;
                if (Ads.NoFill) RewardedVideoAdDidFailWithError?.Invoke("No fill");
                else { valid = true; RewardedVideoAdDidLoad?.Invoke(); }
            });
        }

        public bool Show()
        {
            if (!IsValid()) return false;
            valid = false;
            Ads.Shown.Add("AudienceNetwork");
            Runtime.Post(() =>
            {
                RewardedVideoAdWillLogImpression?.Invoke();
                rewardedVideoAdComplete?.Invoke();
                RewardedVideoAdDidClose?.Invoke();
            });
            return true;
        }
    }
}

namespace BugsnagUnity
{
    public static class Bugsnag
    {
        /// <summary>
        /// Only logs the call, while Bugsnag's Init starts crash reporting.
        /// </summary>
        public static void Init(string apiKey) => EngineStandIn.SdkCalls.Log.Add("Bugsnag.Init " + apiKey);
    }
}

namespace Unity.Notifications.Android
{
    public static class AndroidNotificationCenter
    {
        /// <summary>
        /// Only logs the call, while the Android notifications package removes the app's shown
        /// notifications.
        /// </summary>
        public static void CancelAllDisplayedNotifications() => EngineStandIn.SdkCalls.Log.Add("CancelAllDisplayedNotifications");
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; private set; }

        public void Prepare() => EngineStandIn.Runtime.Post(() => { texture = new RenderTexture(16, 16, 0); isPrepared = true; });
        public void Play() { if (isPrepared) isPlaying = true; }
        public void Stop() => isPlaying = false;
    }
}

/// <summary>AppLovin's SDK: it reports to the object named by SetUnityAdListener through
/// SendMessage("onAppLovinEventReceived", event).</summary>
public static class AppLovin
{
    static string listener;

    public static void SetSdkKey(string key) { }
    public static void InitializeSdk() { }
    public static void SetUnityAdListener(string gameObjectName) => listener = gameObjectName;

    static void Send(string ev) => GameObject.Find(listener)?.SendMessage("onAppLovinEventReceived", ev);

    public static void LoadRewardedInterstitial(string zoneId) =>
        EngineStandIn.Runtime.Post(() => Send(EngineStandIn.Ads.NoFill ? "LOADFAILED" : "LOADEDREWARDED"));

    public static void ShowRewardedInterstitialForZoneId(string zoneId)
    {
        EngineStandIn.Ads.Shown.Add("AppLovin");
        EngineStandIn.Runtime.Post(() =>
        {
            Send("DISPLAYEDREWARDED");
            Send("REWARDAPPROVEDINFO:" + zoneId);
            Send("HIDDENREWARDED");
        });
    }
}
