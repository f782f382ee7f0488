using System;
using CounterfeitMod;
using ElleFen;
using HarmonyLib;
using MelonLoader;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;
using ZenroLix;
using Money = S1API.Money.Money;

namespace CounterfeitMod;

/// <summary>
/// Fake $100 bills you can slip into a shop checkout. We prefix Cart.Buy,
/// top up the player's cash by $100 per fake note used, take the notes out
/// of the inventory and let the game do its normal checkout. Each time there's
/// a chance the clerk notices and calls the police.
/// </summary>
internal static class Bills
{
    /// <summary>
    /// Timed with unscaled time, so the message expires on schedule even while the game's time
    /// scale is zero.
    /// </summary>
    private static string _hint;
    private static float _hintUntil;

    /// <summary>The current message, while it's up.</summary>
    public static string Hint => Time.unscaledTime < _hintUntil ? _hint : null;

    private static void Say(string s, float secs = 4f) { _hint = s; _hintUntil = Time.unscaledTime + secs; }

    public static void Patch(Harmony h)
    {
        try
        {
            // the sale runs through Cart.Buy, so that's the only place we need
            // to remember to top the wallet up and put it back after
            h.Patch(AccessTools.Method(typeof(Cart), nameof(Cart.Buy)),
                    prefix: new HarmonyMethod(typeof(Bills), nameof(BuyPrefix)),
                    postfix: new HarmonyMethod(typeof(Bills), nameof(BuyPostfix)));
        }
        catch (Exception e) { Kit.Log?.Warning("Stores won't take fake bills (" + e.Message + ")."); }

        // letting the checkout button light up when only the notes cover the
        // cart is separate: if any of these fail the notes still work, but
        // only when your real money covers the cart
        try
        {
            // All three patches sit in one try. If a later one fails, the ones before it stay
            // patched.
            h.Patch(AccessTools.Method(typeof(Cart), "CanPlayerAffordCart"),
                    postfix: new HarmonyMethod(typeof(Bills), nameof(AffordPostfix)));
            h.Patch(AccessTools.Method(typeof(Cart), "CanCheckout"),
                    postfix: new HarmonyMethod(typeof(Bills), nameof(CheckoutPostfix)));
            h.Patch(AccessTools.Method(typeof(Cart), "UpdateProblem"),
                    postfix: new HarmonyMethod(typeof(Bills), nameof(ProblemPostfix)));
        }
        catch (Exception e) { Kit.Log?.Warning("Fake bills only work when your real money covers the cart (" + e.Message + ")."); }
    }

    /// <summary>How many notes should be used for this cart, capped by what
    /// you're carrying. Zero if the notes plus your cash wouldn't cover it.
    /// realOk says whether your real money alone would.</summary>
    private static int FakesFor(Cart cart, out bool realOk)
    {
        // True by default, so the early returns below never read as "only the notes can pay".
        realOk = true;
        var shop = cart?.Shop;
        if (shop == null) return 0;
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        if (inv == null) return 0;
        uint owned = inv.GetAmountOfItem("cf_bills");
        if (owned == 0) return 0;
        float price = cart.GetPriceSum();
        if (price <= 0f) return 0;
        float cash = Money.GetCashBalance();
        float online = 0f;
        try { online = Money.GetOnlineBalance(); } catch { }

        var pay = shop.PaymentType;
        // Cash shops check cash and Electronic shops the online balance. Any other type accepts
        // either.
        bool ok = pay == ShopInterface.EPaymentType.Cash ? cash >= price
                : pay == ShopInterface.EPaymentType.Electronic ? online >= price
                : cash >= price || online >= price;
        realOk = ok;

        // The note count rounds up and is capped by what is carried. A $250 cart takes 3 notes.
        // Holding only 2, it takes 2 and needs $50 of real cash beside them. Online money doesn't
        // count here, because the notes only top up cash.
        int n = (int)Math.Min(owned, (uint)Mathf.CeilToInt(price / 100f));
        return n > 0 && cash + n * 100f >= price ? n : 0;
    }

    /// <summary>Whether the player could pay this cart with real money only.</summary>
    private static bool RealOk(Cart cart)
    {
        try
        {
            var shop = cart?.Shop;
            if (shop == null) return true;
            float price = cart.GetPriceSum();
            float cash = Money.GetCashBalance();
            float online = 0f;
            try { online = Money.GetOnlineBalance(); } catch { }
            return shop.PaymentType == ShopInterface.EPaymentType.Cash ? cash >= price
                 : shop.PaymentType == ShopInterface.EPaymentType.Electronic ? online >= price
                 : cash >= price || online >= price;
        }
        catch { return true; }
    }

    /// <summary>The game's own affordability check looks at your real balance
    /// only, so with nothing but fake money in hand the Buy button never
    /// turned on. If the notes would get you up to the price, let it come on.</summary>
    private static void AffordPostfix(Cart __instance, ref bool __result)
    {
        // Skipped during Buy so that the CanCheckout call in BuyPrefix gets the game's own answer
        // for the topped-up wallet, not one forced by these postfixes.
        if (__result || _inBuy) return;
        // Only overridden when real money alone falls short. If real money covers the cart, the
        // game's answer stands.
        try { if (FakesFor(__instance, out bool real) > 0 && !real) __result = true; } catch { }
    }

    /// <summary>The same gap at the real checkout check. If the notes would
    /// cover it, let it through.</summary>
    private static void CheckoutPostfix(Cart __instance, ref bool __result, ref string reason)
    {
        if (__result || _inBuy) return;
        try
        {
            if (FakesFor(__instance, out bool real) > 0 && !real)
            {
                __result = true;
                // Cleared so no failure reason comes with a passing check.
                reason = string.Empty;
            }
        }
        catch { }
    }

    /// <summary>When only the notes carry the cart, clear the game's problem
    /// text, turn the Buy button on and put up a line about the notes
    /// instead.</summary>
    private static void ProblemPostfix(Cart __instance)
    {
        if (_inBuy) return;
        try
        {
            int n = FakesFor(__instance, out bool real);
            if (n <= 0 || real) return; // only when the notes would carry it
            if (__instance.buyButton != null) __instance.buyButton.interactable = true;
            if (__instance.ProblemText != null) __instance.ProblemText.text = string.Empty;
            if (__instance.WarningText != null)
            {
                __instance.WarningText.text = $"Paying with {n} fake $100{(n == 1 ? "" : "s")}";
                __instance.WarningText.gameObject.SetActive(true);
            }
        }
        catch { }
    }

    /// <summary>Per checkout chance of the notes being noticed: 5% plus 2.5%
    /// per note, capped at 40%, scaled by the PressCore.CatchChance setting
    /// (default 1, 0 = nobody ever notices).</summary>
    public static float CatchChance(int bills) =>
        Mathf.Clamp01(Mathf.Min(0.4f, 0.05f + 0.025f * bills) *
                      Mathf.Max(0f, PressCore.CatchChance?.Value ?? 1f));

    private static bool _inBuy;
    /// <summary>
    /// The shop whose payment type BuyPrefix changed, with its previous value. Only one is held at
    /// a time.
    /// </summary>
    private static ShopInterface _restore;
    private static ShopInterface.EPaymentType _restorePay;

    /// <summary>Top the wallet up with the notes' value before the checkout
    /// runs. A shop that takes neither cash nor a combination is switched to
    /// Combination for the duration and flipped back afterwards.</summary>
    private static bool BuyPrefix(Cart __instance)
    {
        // Set first so that every path, including the early returns into the game's own Buy, runs
        // with the afford and checkout postfixes off until BuyPostfix clears it.
        _inBuy = true;
        try
        {
            var shop = __instance.Shop;
            if (shop == null) return true;

            var pay = shop.PaymentType;
            if (FortifyApi.DevKeys) Kit.Log?.Msg($"Fake bills: {shop.ShopName} takes {pay}.");

            var inv = PlayerSingleton<PlayerInventory>.Instance;
            if (inv == null) return true;

            uint owned = inv.GetAmountOfItem("cf_bills");
            if (owned == 0) return true;

            float price = __instance.GetPriceSum();
            if (price <= 0f) return true;

            // Same sum as in FakesFor.
            int n = (int)Math.Min(owned, (uint)Mathf.CeilToInt(price / 100f));
            float cash = Money.GetCashBalance();
            if (n <= 0 || cash + n * 100f < price) return true;

            // top the wallet up so the purchase can be paid in cash
            Money.ChangeCashBalance(n * 100f, false, false);

            // a shop that doesn't take cash is offered a combination so the
            // topped-up wallet can pay
            if (pay != ShopInterface.EPaymentType.Cash && pay != ShopInterface.EPaymentType.Combination)
            {
                _restore = shop;
                _restorePay = pay;
                // Any type other than Cash or Combination is switched here. The old value waits in
                // _restorePay.
                shop.PaymentType = ShopInterface.EPaymentType.Combination;
            }

            // Checked after the top-up and payment switch, with the postfixes off, so this
            // reflects what the game would really accept.
            if (!__instance.CanCheckout(out string why))
            {
                // Both changes are undone before deciding. If real money covers the cart, the
                // normal checkout goes ahead without the notes. Otherwise the sale is stopped and
                // the game's reason is shown.
                Money.ChangeCashBalance(-n * 100f, false, false);
                Restore();
                if (!RealOk(__instance))
                {
                    Say(string.IsNullOrEmpty(why) ? "The store can't take this order." : why);
                    _inBuy = false;
                    return false;
                }
                return true;
            }

            // settled: what the notes stood in for
            inv.RemoveAmountOfItem("cf_bills", (uint)n);

            // some clerks notice. The notes are gone either way, and the
            // police are the cost.
            float pCatch = CatchChance(n);
            // Random.value lies in [0, 1], so a chance of 0 never trips this. Before the setting
            // scales it, 1 note gives 7.5%, 4 notes 15%, and 14 or more the 40% cap. A setting of
            // 3 pushes 14 notes to 1.2, which clamps to certain capture.
            if (UnityEngine.Random.value < pCatch)
            {
                // Takes back the top-up, so being caught gains the player nothing while the notes
                // stay lost. Returning false skips the sale.
                Money.ChangeCashBalance(-n * 100f, false, false);
                Restore();
                Caught(shop, n);
                _inBuy = false;
                return false;
            }

            // The game charges the price from the topped-up wallet, so whatever the notes exceed
            // it by stays as cash: $250 paid with 3 notes leaves $50. A negative value means the
            // player's own cash made up the rest. Anything within half a dollar reads as exact.
            float change = n * 100f - price;
            string used = $"{n} fake $100{(n == 1 ? "" : "s")}";
            Say(change >= 0.5f ? $"Paid with {used}. ${change:N0} change in real cash."
                : change > -0.5f ? $"Paid with {used}."
                : $"Paid with {used} and ${-change:N0} of your own.");
            Kit.Log?.Msg($"Fake bills: {n} passed at {shop.ShopName} for a ${price:N0} sale ({pCatch * 100:0}% chance of being caught).");
        }
        catch (Exception e)
        {
            // The payment type is put back, and the game's checkout still runs.
            Restore();
            Kit.Log?.Warning("Fake bills: " + e.Message);
        }
        return true;
    }

    private static void Restore()
    {
        if (_restore != null)
            try { _restore.PaymentType = _restorePay; } catch { }
        // Cleared even if the assignment threw, so no later call touches this shop again.
        _restore = null;
    }

    private static void BuyPostfix()
    {
        _inBuy = false;
        Restore();
    }

    /// <summary>The clerk spots the fake bills: tell the player, clear the
    /// cart, close the shop and report a theft to the police.</summary>
    private static void Caught(ShopInterface shop, int n)
    {
        string at = shop?.ShopName ?? "the store";
        FortifyApi.Notify("Counterfeit Press",
            $"The clerk at {at} spotted a fake $100 and called the police. They kept {(n == 1 ? "it" : $"all {n}")}.");
        Say("The clerk spotted a fake bill. The police are on their way.", 5f);
        Kit.Log?.Msg($"Fake bills: caught at {at} with {n}.");

        // Each step has its own try, so one failing doesn't stop the police call.
        try { shop?.Cart?.ClearCart(); } catch { }
        try { shop?.Close(); } catch { }

        try
        {
            var player = Player.Local;
            var law = UnityEngine.Object.FindObjectOfType<LawManager>();
            if (player != null && law != null)
            {
                law.PoliceCalled(player, new Theft());
            }
        }
        catch (Exception e) { Kit.Log?.Warning($"Fake bills: couldn't call the police ({e.Message})."); }
    }

    /// <summary>Dev only.</summary>
    public static void DevGive(int n)
    {
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        var def = Il2CppScheduleOne.Registry.GetItem<Il2CppScheduleOne.ItemFramework.ItemDefinition>("cf_bills");
        var inst = def?.GetDefaultInstance(n);
        // Nothing is added if the stack won't fit.
        if (inv != null && inst != null && inv.CanItemFitInInventory(inst, n)) inv.AddItemToInventory(inst);
    }

    public static void DevOpenShop()
    {
        // hold Left Shift to make it take cash, so Dan's Hardware can be tested both ways
        foreach (var s in ShopInterface.AllShops)
        {
            if (s == null || s.ShopName != "Dan's Hardware") continue;
            if (FortifyApi.KeyHeld(KeyCode.LeftShift)) s.PaymentType = ShopInterface.EPaymentType.Cash;
            s.SetIsOpen(true);
            Kit.Log?.Msg($"Dev: {s.ShopName} open (takes {s.PaymentType}); cash {Money.GetCashBalance():N0}, fake bills {PlayerSingleton<PlayerInventory>.Instance?.GetAmountOfItem("cf_bills")}.");
            return;
        }
        Kit.Log?.Msg("Dev: Dan's Hardware not found.");
    }

    /// <summary>Dev only. Buys the cheapest listing at Dan's Hardware, or
    /// otherwise at a shop that takes cash, without the player having to stand
    /// at a register.</summary>
    public static void DevBuy()
    {
        ShopInterface pick = null;
        // prefer Dan's, otherwise any shop that takes cash
        foreach (var s in ShopInterface.AllShops)
        {
            if (s == null) continue;
            // Dan's Hardware wins wherever it comes in the list. Otherwise the first shop that
            // takes cash is used.
            if (s.ShopName == "Dan's Hardware") { pick = s; break; }
            if (pick == null && s.PaymentType == ShopInterface.EPaymentType.Cash) pick = s;
        }
        if (pick == null) { Kit.Log?.Msg("Dev: no cash store found."); return; }

        // cheapest listing with a price
        ShopListing cheapest = null;
        foreach (var l in pick.Listings)
            if (l != null && l.Price > 0f && (cheapest == null || l.Price < cheapest.Price)) cheapest = l;
        if (cheapest == null) return;

        float cashBefore = Money.GetCashBalance();
        uint billsBefore = PlayerSingleton<PlayerInventory>.Instance?.GetAmountOfItem("cf_bills") ?? 0;

        pick.Cart.ClearCart();
        pick.Cart.AddItem(cheapest, 1);
        // Goes through the patched Buy, so the notes are used exactly as at a register.
        pick.Cart.Buy();
        pick.Cart.ClearCart();

        float cashAfter = Money.GetCashBalance();
        uint billsAfter = PlayerSingleton<PlayerInventory>.Instance?.GetAmountOfItem("cf_bills") ?? 0;
        Kit.Log?.Msg($"Dev: bought {cheapest.Item?.Name} (${cheapest.Price:N0}) at {pick.ShopName}. Cash {cashBefore:N0} -> {cashAfter:N0}, fake bills {billsBefore} -> {billsAfter}.");
    }
}
