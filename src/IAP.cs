/*
 * Sets up Unity IAP with a fixed catalogue of consumable chip packs, starts purchases by game-side
 * product id, and credits chips to Bankroll.singleton when a purchase arrives. Start keeps a
 * single persistent instance, registers each pack with its per-store ids and begins
 * initialization. The store then calls back OnInitialized, which supplies the controller that
 * Purchase needs, so any purchase tried before that callback only shows a message. Both
 * ProcessPurchase and OnPurchaseFailed clear the wait indicators.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAP : MonoBehaviour, IStoreListener {

  /// <summary>
  /// Set by the first instance to run Start; a later copy disables its own GameObject instead of
  /// replacing it.
  /// </summary>
  public static IAP singleton;
  private IStoreController controller;
  private IExtensionProvider extensions;

  void Start() {
    if (singleton != null) {
      gameObject.SetActive(false);
      return;
    }
    singleton = this;
    DontDestroyOnLoad(gameObject);

    Util.Log("INITIALIZING IAP");
    // Each AddProduct below maps a game-side id, which Purchase and ProcessPurchase use, to the id
    // each store knows the product by.
    ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

    builder.AddProduct("10000_chips", ProductType.Consumable, new IDs(){
      {"10000.offline.poker.chips", "GooglePlay"},
      {"sysarex.iphone.TexasHoldem.Chips1", "AppleAppStore"},
    });
    builder.AddProduct("50000_chips", ProductType.Consumable, new IDs(){
      {"50000.offline.poker.chips", "GooglePlay"},
      {"sysarex.iphone.TexasHoldem.Chips2", "AppleAppStore"},
    });
    builder.AddProduct("100000_chips", ProductType.Consumable, new IDs(){
      {"100000.offline.poker.chips", "GooglePlay"},
      {"sysarex.iphone.TexasHoldem.Chips3", "AppleAppStore"},
    });
    builder.AddProduct("500000_chips", ProductType.Consumable, new IDs(){
      {"500000.offline.poker.chips", "GooglePlay"},
      {"sysarex.iphone.TexasHoldem.Chips4", "AppleAppStore"},
    });
    builder.AddProduct("1000000_chips", ProductType.Consumable, new IDs(){
      {"1000000.offline.poker.chips", "GooglePlay"},
      {"sysarex.iphone.TexasHoldem.Chips5", "AppleAppStore"},
    });
    builder.AddProduct("15m_chips", ProductType.Consumable, new IDs(){
      {"poker.chips.15m", "GooglePlay"},
      {"poker.chips.15m", "AppleAppStore"},
    });
    builder.AddProduct("5m_chips", ProductType.Consumable, new IDs(){
      {"poker.chips.5m", "GooglePlay"},
      {"poker.chips.5m", "AppleAppStore"},
    });
    builder.AddProduct("1.5m_chips", ProductType.Consumable, new IDs(){
      {"poker.chips.1.5m", "GooglePlay"},
      {"poker.chips.1.5m", "AppleAppStore"},
    });
    builder.AddProduct("500k_chips", ProductType.Consumable, new IDs(){
      {"poker.chips.500k", "GooglePlay"},
      {"poker.chips.500k", "AppleAppStore"},
    });
    builder.AddProduct("150k_chips", ProductType.Consumable, new IDs(){
      {"poker.chips.150k", "GooglePlay"},
      {"poker.chips.150k", "AppleAppStore"},
    });
    builder.AddProduct("15k_chips", ProductType.Consumable, new IDs(){
      {"poker.chips.15k2", "GooglePlay"},
      {"poker.chips.15k2", "AppleAppStore"},
    });
    // Asynchronous: the store later calls OnInitialized or OnInitializeFailed on this object.
    UnityPurchasing.Initialize(this, builder);
  }

  /// <summary>
  /// itemID is a game-side id from the AddProduct calls in Start, not a store-specific id.
  /// </summary>
  public void Purchase(string itemID) {
    if (controller == null) {
      Iris.ShowMessageWithoutTitle("The cashier is still loading.\n\nPlease try your chip purchase again in a moment.");
      return;
    }
    controller.InitiatePurchase(itemID);
  }

  public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
    Util.Log("IAP INITIALIZED");
    this.controller = controller;
    this.extensions = extensions;
  }

  /// <summary>
  /// Only logs, so controller stays null and every later Purchase call shows the loading message
  /// instead of buying.
  /// </summary>
  public void OnInitializeFailed(InitializationFailureReason error) {
    Util.Log("IAP INITIALIZATION FAILED: " + error);
  }

  /// <summary>
  /// Matches the purchased game-side id to a chip amount; note that 500000_chips and 500k_chips
  /// both credit 500,000. Returning Complete tells Unity IAP the consumable has been delivered, so
  /// it is not offered for processing again.
  /// </summary>
  public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
    string id = e.purchasedProduct.definition.id;

    if (id == "10000_chips") {
      Bankroll.singleton.AddIAPChips(10000);
    }
    if (id == "50000_chips") {
      Bankroll.singleton.AddIAPChips(50000);
    }
    if (id == "100000_chips") {
      Bankroll.singleton.AddIAPChips(100000);
    }
    if (id == "500000_chips") {
      Bankroll.singleton.AddIAPChips(500000);
    }
    if (id == "1000000_chips") {
      Bankroll.singleton.AddIAPChips(1000000);
    }
    if (id == "15m_chips") {
      Bankroll.singleton.AddIAPChips(15000000);
    }
    if (id == "5m_chips") {
      Bankroll.singleton.AddIAPChips(5000000);
    }
    if (id == "1.5m_chips") {
      Bankroll.singleton.AddIAPChips(1500000);
    }
    if (id == "500k_chips") {
      Bankroll.singleton.AddIAPChips(500000);
    }
    if (id == "150k_chips") {
      Bankroll.singleton.AddIAPChips(150000);
    }
    if (id == "15k_chips") {
      Bankroll.singleton.AddIAPChips(15000);
    }

    // Runs whether or not the id matched one of the packs above.
    WaitIndicator.removeAllWaiters = true;
    return PurchaseProcessingResult.Complete;
  }

  /// <summary>
  /// Only clears the wait indicators; no chips are added and no message is shown to the player.
  /// </summary>
  public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
    WaitIndicator.removeAllWaiters = true;
  }

}
