// Stand-in for the game's shops: a shop's listings, and its cart, which does the game's own
// checkout. The four checkout methods stay out of line so that Harmony's patches reach every call.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;
using static Il2CppScheduleOne.UI.Shop.ShopInterface;

namespace Il2CppScheduleOne.UI.Shop;

public class ShopInterface : MonoBehaviour
{
    public enum EPaymentType { Cash, Electronic, Combination }

    public static readonly List<ShopInterface> AllShops = new();

    public ShopInterface() => AllShops.Add(this);

    public string ShopName;
    public EPaymentType PaymentType;
    public Cart Cart;
    public readonly List<ShopListing> Listings = new();
    public bool IsOpen { get; private set; }

    public void SetIsOpen(bool open) => IsOpen = open;
    public void Close() => SetIsOpen(false);
}

public class ShopListing
{
    public ItemDefinition Item;
    public float Price;
}

public class Cart : MonoBehaviour
{
    private readonly Dictionary<ShopListing, int> _lines = new();

    public ShopInterface Shop;
    public Button buyButton;
    public TextMeshProUGUI ProblemText, WarningText;

    public void AddItem(ShopListing listing, int quantity) => _lines[listing] = _lines.GetValueOrDefault(listing) + quantity;
    public void ClearCart() => _lines.Clear();
    public float GetPriceSum() => _lines.Sum(l => l.Key.Price * l.Value);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanPlayerAffordCart()
    {
        float price = GetPriceSum();
        return Shop.PaymentType switch
        {
            EPaymentType.Cash => MoneyManager.CashBalance >= price,
            EPaymentType.Electronic => MoneyManager.OnlineBalance >= price,
            _ => MoneyManager.CashBalance >= price || MoneyManager.OnlineBalance >= price,
        };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanCheckout(out string reason)
    {
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        reason = _lines.Count == 0 ? "Your cart is empty."
               : !CanPlayerAffordCart() ? "You can't afford this."
               : _lines.Any(l => !inv.CanItemFitInInventory(l.Key.Item.GetDefaultInstance(l.Value), l.Value)) ? "Not enough inventory space."
               : string.Empty;
        return reason.Length == 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateProblem()
    {
        buyButton.interactable = CanCheckout(out string reason);
        ProblemText.text = reason;
        WarningText.gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Buy()
    {
        if (!CanCheckout(out _)) return;
        float price = GetPriceSum();
        // a Combination shop takes cash where cash covers the price, else the online balance
        if (Shop.PaymentType == EPaymentType.Cash
            || Shop.PaymentType == EPaymentType.Combination && MoneyManager.CashBalance >= price)
            MoneyManager.CashBalance -= price;
        else
            MoneyManager.OnlineBalance -= price;
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        foreach (var (listing, quantity) in _lines) inv.AddItemToInventory(listing.Item.GetDefaultInstance(quantity));
        ClearCart();
    }
}
