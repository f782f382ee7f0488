// The host's part, by hand: builds the world, loads the mod as MelonLoader does, then takes one
// command a line from standard input and runs a frame after each. End of input ends the run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Example;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;

const string Usage = "Commands: cash N, online N, walk X Z, key [shift] K, shop NAME, add ITEM [QTY], buy, wait S, show, menu";

// Build runs first so that the player, shops, police, notifications and foliage already exist when
// Load starts the mod and raises its Main scene.
World.Build();
World.Load();
// The shop the player stands at. It is null until a shop command finds one, and it stays set after
// that shop closes, which is why add and buy also test IsOpen.
ShopInterface at = null;
string line;
while ((line = Console.ReadLine()) != null)
{
    // Empty entries are dropped, so a blank line gives no words, FirstOrDefault gives null, and
    // only the frame at the end of the loop runs.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string rest = string.Join(' ', words.Skip(1));
    // The parse uses the invariant culture, so "2.5" reads the same in any locale. A missing word
    // throws IndexOutOfRangeException and a bad number throws FormatException, and the catch below
    // answers both with Usage.
    float Num(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
    // The keys gathered here are held only in the single frame at the bottom of the loop.
    var keys = new List<KeyCode>();
    try
    {
        switch (words.FirstOrDefault())
        {
            case null: break;
            case "cash": MoneyManager.CashBalance = Num(1); break;
            case "online": MoneyManager.OnlineBalance = Num(1); break;
            case "walk": Player.Local.transform.position = new Vector3(Num(1), 0f, Num(2)); break;
            case "key":
                // "key shift F6" presses LeftShift and F6, and "key F6" presses F6 alone. A bare
                // "key" fails on words[1] and prints Usage.
                if (words[1] == "shift") keys.Add(KeyCode.LeftShift);
                // The key name is matched ignoring case, so "f8" works. An unknown name throws
                // ArgumentException and prints Usage.
                keys.Add(Enum.Parse<KeyCode>(words[^1], true));
                break;
            case "shop":
                // The whole rest of the line is the name, matched ignoring case, so "shop corner
                // store" finds "Corner Store".
                at = ShopInterface.AllShops.Find(s => s.ShopName.Equals(rest, StringComparison.OrdinalIgnoreCase));
                if (at == null) Console.WriteLine("Shops: " + string.Join(", ", ShopInterface.AllShops.Select(s => s.ShopName)));
                else at.SetIsOpen(true);
                break;
            // A shop that is unset or closed fails this guard and falls through to the "add" or
            // "buy" case further down.
            case "add" when at is { IsOpen: true }:
                // The last word is a quantity only when there are three or more words and it
                // parses as an int. "add grow tent 2" gives 2 and "grow tent", while "add watering
                // can" gives 0 and the whole rest as the item.
                int qty = words.Length > 2 && int.TryParse(words[^1], out int q) ? q : 0;
                string item = qty > 0 ? string.Join(' ', words[1..^1]) : rest;
                var listing = at.Listings.Find(l => l.Item.Name.Equals(item, StringComparison.OrdinalIgnoreCase));
                if (listing == null)
                {
                    Console.WriteLine($"{at.ShopName} sells " + string.Join(", ", at.Listings.Select(l => l.Item.Name)));
                    break;
                }
                var cart = at.Cart;
                // A quantity of 0, meaning none was given, adds one.
                cart.AddItem(listing, Math.Max(qty, 1));
                // The cart's checks run before printing, so the button, problem text and warning
                // reflect the item just added. The warning is printed only while its object is
                // active.
                cart.UpdateProblem();
                Console.WriteLine($"Buy button {(cart.buyButton.interactable ? "on" : "off")}; problem: \"{cart.ProblemText.text}\""
                    + (cart.WarningText.gameObject.activeSelf ? $"; warning: \"{cart.WarningText.text}\"" : ""));
                break;
            case "buy" when at is { IsOpen: true }:
                at.Cart.UpdateProblem();
                // Buy is called only when the button is interactable, as a click on it would be.
                if (at.Cart.buyButton.interactable) at.Cart.Buy();
                else Console.WriteLine($"The Buy button is off (\"{at.Cart.ProblemText.text}\"): the click does nothing.");
                break;
            case "add" or "buy": Console.WriteLine("No shop is open here: stand at one with shop NAME."); break;
            case "wait":
                // Runs 60 frames for each second, to match the 1/60 s step in World.Frame. "wait
                // 0.5" gives 30 key-less frames, plus the usual frame after the switch.
                for (int i = (int)(Num(1) * 60f); i > 0; i--) World.Frame();
                break;
            case "show":
                Console.WriteLine($"Cash ${MoneyManager.CashBalance:N0}, online ${MoneyManager.OnlineBalance:N0}");
                var slots = PlayerSingleton<PlayerInventory>.Instance.Slots.Where(s => s != null);
                Console.WriteLine("Inventory: " + string.Join(", ", slots.Select(s => $"{s.Quantity} {s.Definition.Name}")));
                foreach (var s in ShopInterface.AllShops)
                    Console.WriteLine($"{s.ShopName}: {(s.IsOpen ? "open" : "closed")}, takes {s.PaymentType}");
                foreach (var d in World.Foliage.BackedInstanceObjects)
                    Console.WriteLine($"{d.Id} standing at: " + string.Join(" ", World.Standing(d).Select(p => $"({p.x}, {p.z})")));
                var sounds = UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>();
                Console.WriteLine("Rustle sounds on: " + string.Join(", ", sounds.Select(r => $"{r.name} at ({r.transform.position.x}, {r.transform.position.z})")));
                break;
            // Raises the scene unload that leaving for the menu would cause.
            case "menu": World.Mod.OnSceneWasUnloaded(1, "Main"); break;
            default: Console.WriteLine(Usage); break;
        }
    }
    catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException)
    {
        Console.WriteLine(Usage);
    }
    // Every line, unknown or failed ones included, ends with exactly one frame.
    World.Frame(keys.ToArray());
}
