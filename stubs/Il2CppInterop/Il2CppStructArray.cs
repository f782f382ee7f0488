// Stand-in for Il2CppInterop's array of values held by the game's runtime: here, a copy in a plain
// array.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public sealed class Il2CppStructArray<T> where T : unmanaged
{
    private readonly T[] _items;
    public Il2CppStructArray(T[] items) => _items = (T[])items.Clone();
    public int Length => _items.Length;
    public T this[int index] => _items[index];
}
