/*
 * Drives the loaded mod through the game's own checkout and frames, and checks what it leaves
 * behind: notes spent, change in cash, items received, hints, and the police call when a clerk
 * notices. Other tests cover the catch-chance formula, the on-screen hint's lifetime, the
 * developer keys and the tree clearings. Each test starts from zero money, an empty inventory, an
 * empty cart at an electronic-only Dan's Hardware, no chance of being caught and developer keys
 * off.
 */
using System;
using System.IO;
using System.Linq;
using CounterfeitMod;
using Example;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;
using Xunit;
using static Il2CppScheduleOne.UI.Shop.ShopInterface;

namespace Tests;

/// <summary>One class, so that the tests, which share the mod's static state, run one at a time.</summary>
public class ModTests
{
    /// <summary>
    /// Notes counts the items with ID "cf_bills" in the inventory.
    /// </summary>
    private static PlayerInventory Inv => PlayerSingleton<PlayerInventory>.Instance;
    private static ShopInterface Dans => AllShops.Single(s => s.ShopName == "Dan's Hardware");
    private static ShopListing Tent => Dans.Listings.Single(l => l.Item.Name == "Grow Tent");
    private static uint Notes => Inv.GetAmountOfItem("cf_bills");

    /// <summary>
    /// The world is built and the mod loaded once for the class. A second Build would list Dan's
    /// twice and make Single throw.
    /// </summary>
    static ModTests()
    {
        World.Build();
        World.Load();
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so this reset runs before every test.
    /// </summary>
    public ModTests()
    {
        MoneyManager.CashBalance = MoneyManager.OnlineBalance = 0f;
        Array.Clear(Inv.Slots);
        // Payment type is reset because DevKeysOnlyWithThePreference switches Dan's to cash.
        Dans.PaymentType = EPaymentType.Electronic;
        Dans.Cart.ClearCart();
        // With a zero chance no clerk ever notices, and with developer keys off F5 to F8 do
        // nothing.
        PressCore.CatchChance.Value = 0f;
        PressCore.DevKeys.Value = false;
        Time.unscaledTime += 10f; // the last test's hint runs out
    }

    /// <summary>
    /// Gives the notes, puts one $250 Grow Tent in Dan's cart and calls the cart's Buy as the game
    /// would.
    /// </summary>
    private static void BuyTent(int notes)
    {
        Bills.DevGive(notes);
        Dans.Cart.AddItem(Tent, 1);
        Dans.Cart.Buy();
    }

    [Fact]
    public void PaysWithFakeBills()
    {
        BuyTent(3);
        Assert.Equal(0u, Notes);
        Assert.Equal(1u, Inv.GetAmountOfItem("grow_tent"));
        Assert.Equal(50f, MoneyManager.CashBalance);
        // The mod lets an electronic-only shop take the notes, yet leaves the shop's payment type
        // as it found it.
        Assert.Equal(EPaymentType.Electronic, Dans.PaymentType);
        Assert.Equal("Paid with 3 fake $100s. $50 change in real cash.", Bills.Hint);
    }

    [Theory] // $250 rounds up to 3 notes, capped by what is carried, with own cash making up the rest
    [InlineData(5, 0f, 2u, 50f, "Paid with 3 fake $100s. $50 change in real cash.")]
    [InlineData(2, 50f, 0u, 0f, "Paid with 2 fake $100s and $50 of your own.")]
    [InlineData(2, 40f, 2u, 40f, null)]
    public void NoteCount(int notes, float cash, uint notesLeft, float cashLeft, string hint)
    {
        MoneyManager.CashBalance = cash;
        BuyTent(notes);
        Assert.Equal(notesLeft, Notes);
        Assert.Equal(cashLeft, MoneyManager.CashBalance);
        Assert.Equal(hint, Bills.Hint);
    }

    [Fact]
    public void NotesLightTheCheckout()
    {
        Bills.DevGive(3);
        Dans.Cart.AddItem(Tent, 1);
        // With 3 notes and no real money, the checkout is allowed and the warning names the notes.
        Dans.Cart.UpdateProblem();
        Assert.True(Dans.Cart.buyButton.interactable);
        Assert.Equal("", Dans.Cart.ProblemText.text);
        Assert.Equal("Paying with 3 fake $100s", Dans.Cart.WarningText.text);
        Assert.True(Dans.Cart.WarningText.gameObject.activeSelf);
        // CanCheckout reports success itself, not only through the button.
        Assert.True(Dans.Cart.CanCheckout(out string reason));
        Assert.Equal("", reason);
    }

    [Fact]
    public void RealMoneyOrTooFewNotesLeaveTheGamesAnswer()
    {
        Bills.DevGive(3);
        MoneyManager.OnlineBalance = 300f;
        Dans.Cart.AddItem(Tent, 1);
        Dans.Cart.UpdateProblem();
        Assert.True(Dans.Cart.buyButton.interactable);
        // Real money covering the price leaves no warning about notes.
        Assert.False(Dans.Cart.WarningText.gameObject.activeSelf);

        MoneyManager.OnlineBalance = 0f;
        // One $100 note cannot cover $250, so the game's own "can't afford" reason stands.
        Inv.RemoveAmountOfItem("cf_bills", 2);
        Dans.Cart.UpdateProblem();
        Assert.False(Dans.Cart.buyButton.interactable);
        Assert.Equal("You can't afford this.", Dans.Cart.ProblemText.text);
    }

    [Fact]
    public void StoreThatCannotTakeTheOrder()
    {
        Inv.AddItemToInventory(Tent.Item.GetDefaultInstance(7)); // the notes take the last slot
        BuyTent(3);
        // The order fails, so the notes and cash stay as they were.
        Assert.Equal(3u, Notes);
        Assert.Equal(0f, MoneyManager.CashBalance);
        Assert.Equal(EPaymentType.Electronic, Dans.PaymentType);
        Assert.Equal("Not enough inventory space.", Bills.Hint);

        // where real money covers it, the game's own checkout decides, without the notes
        MoneyManager.OnlineBalance = 300f;
        // Time moves past the first hint, so the Null check below is about the second Buy alone.
        Time.unscaledTime += 10f;
        Dans.Cart.Buy();
        Assert.Equal(3u, Notes);
        Assert.Null(Bills.Hint);
    }

    [Fact]
    public void ClerkNotices()
    {
        // For 3 notes the chance is 0.05 + 0.075 = 0.125, and times 10 it is clamped to 1, so the
        // clerk always notices.
        PressCore.CatchChance.Value = 10f;
        var police = UnityEngine.Object.FindObjectOfType<LawManager>();
        int calls = police.Calls.Count;
        // The shop is opened so the test can see the catch close it.
        Dans.SetIsOpen(true);
        BuyTent(3);
        Assert.Equal(0u, Notes);
        Assert.Equal(0f, MoneyManager.CashBalance);
        Assert.Equal(0u, Inv.GetAmountOfItem("grow_tent"));
        Assert.Equal(0f, Dans.Cart.GetPriceSum());
        Assert.False(Dans.IsOpen);
        Assert.Equal(EPaymentType.Electronic, Dans.PaymentType);
        Assert.Equal(calls + 1, police.Calls.Count);
        Assert.IsType<Theft>(police.Calls[^1]);
        Assert.Contains("spotted a fake $100", NotificationsManager.Instance.Sent[^1]);
        Assert.Equal("The clerk spotted a fake bill. The police are on their way.", Bills.Hint);
    }

    [Theory] // 5% plus 2.5% a note, capped at 40%, scaled by the setting and clamped to 1
    [InlineData(1, 1f, 0.075f)]
    [InlineData(20, 1f, 0.4f)]
    [InlineData(4, 0f, 0f)]
    [InlineData(14, 3f, 1f)]
    public void CatchChance(int notes, float setting, float chance)
    {
        PressCore.CatchChance.Value = setting;
        Assert.Equal(chance, Bills.CatchChance(notes), 4);
    }

    [Fact]
    public void HintOnScreenForItsSeconds()
    {
        var stdout = Console.Out;
        var screen = new StringWriter();
        // Standard output is captured because the hint is written there with a "[screen]" prefix.
        Console.SetOut(screen);
        try
        {
            BuyTent(3);
            // One frame lets OnGUI put the hint on screen.
            World.Frame();
            Assert.Contains("[screen] Paid with 3 fake $100s. $50 change in real cash.", screen.ToString());
            // Four seconds later the hint is gone.
            Time.unscaledTime += 4f;
            Assert.Null(Bills.Hint);
        }
        finally { Console.SetOut(stdout); }
    }

    [Fact]
    public void DevKeysOnlyWithThePreference()
    {
        // Without the preference F5 gives nothing. With it, F5 gives 5 notes.
        World.Frame(KeyCode.F5);
        Assert.Equal(0u, Notes);

        PressCore.DevKeys.Value = true;
        World.Frame(KeyCode.F5);
        Assert.Equal(5u, Notes);
        Dans.SetIsOpen(false);
        // F6 opens Dan's without touching its payment type, and Shift+F6 makes it cash-only.
        World.Frame(KeyCode.F6);
        Assert.True(Dans.IsOpen);
        Assert.Equal(EPaymentType.Electronic, Dans.PaymentType);
        World.Frame(KeyCode.LeftShift, KeyCode.F6);
        Assert.Equal(EPaymentType.Cash, Dans.PaymentType);

        // the cheapest listing, the $15 Watering Can, through the patched Buy
        World.Frame(KeyCode.F7);
        // One $100 note pays for the $15 can, and the $85 change comes back as cash.
        Assert.Equal(4u, Notes);
        Assert.Equal(85f, MoneyManager.CashBalance);
        Assert.Equal(1u, Inv.GetAmountOfItem("watering_can"));
    }

    [Fact]
    public void TreeClearings()
    {
        // Index 0 holds the pines and index 1 the bush, in the order Build adds them.
        var trees = World.Foliage.BackedInstanceObjects[0];
        var bushes = World.Foliage.BackedInstanceObjects[1];
        static string[] Sounds() => UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>()
            .Select(s => $"{s.name} {s.transform.position.x}").ToArray();
        PressCore.DevKeys.Value = true;

        // radius 10 round the player at 0, 0, plus 2.5: the tree at 12.5 is on the edge and stays
        World.Frame(KeyCode.F8);
        World.Frame();
        // The pines at (5, 5), (9, 0) and (12, 0) go. The bush at (3, 3) stays, as do the sounds
        // on the pine at 30 and on the bush.
        Assert.Equal(new[] { (12.5f, 0f), (30f, 30f), (-40f, 10f) }, World.Standing(trees));
        Assert.Single(World.Standing(bushes));
        Assert.Equal(new[] { "TreeRustle 30", "BushRustle 3" }, Sounds());

        // removed, every tree comes back from the first capture
        World.Frame(KeyCode.LeftShift, KeyCode.F8);
        World.Frame();
        Assert.Equal(6, World.Standing(trees).Count);
        Assert.Equal(3, Sounds().Length);

        World.Frame(KeyCode.F8);
        World.Frame();
        // After a second clearing, unloading the scene also brings all six trees and three sounds
        // back.
        World.Mod.OnSceneWasUnloaded(1, "Main");
        Assert.Equal(6, World.Standing(trees).Count);
        Assert.Equal(3, Sounds().Length);
    }
}
