// Stand-in for S1API's money calls: they read and change the game's MoneyManager.
using Il2CppScheduleOne.Money;

namespace S1API.Money;

public static class Money
{
    public static float GetCashBalance() => MoneyManager.CashBalance;
    public static float GetOnlineBalance() => MoneyManager.OnlineBalance;

    /// <summary>No wallet to animate or sound to play here, so only the balance changes.</summary>
    public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = false) =>
        MoneyManager.CashBalance += amount;
}
