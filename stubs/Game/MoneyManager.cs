// Stand-in for the game's money: the player's cash and online balances, which the host sets.
namespace Il2CppScheduleOne.Money;

public static class MoneyManager
{
    public static float CashBalance, OnlineBalance;
}
