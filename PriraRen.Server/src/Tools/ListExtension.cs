/*
 * Adds each element of a sequence to a list one at a time, in enumeration order.
 */
namespace PriraRen.Server.Tools;

public static class ListExtension
{
    public static void AddRange<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (var x in items) list.Add(x);
    }
}
