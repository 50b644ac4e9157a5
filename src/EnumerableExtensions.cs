/*
 * Treats a null sequence as empty; otherwise reports whether it yields nothing.
 */
namespace QuaraNo.Common.Schedular;

public static class EnumerableExtensions
{
    public static bool IsEmpty<T>(this IEnumerable<T>? lst)
    {
        if (lst == null)
        {
            return true;
        }

        return !lst.Any();
    }
}
