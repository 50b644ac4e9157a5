namespace QuaraNo.Common.Schedular;

/// <summary>
/// Called with no argument, TakeLast binds here rather than to Enumerable.TakeLast(count).
/// </summary>
public static class IEnumerableExtensions
{
    /// <summary>
    /// Returns the last element of a sequence as a sequence.
    /// </summary>
    /// <remarks>This method does not modify the original sequence. If the sequence is empty, an empty
    /// sequence is returned.</remarks>
    /// <typeparam name="T">The type of the elements in the sequence.</typeparam>
    /// <param name="source">The sequence to return elements from.</param>
    /// <returns>An IEnumerable<T> that contains the last element of the input sequence.</returns>
    public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source)
        => source.Skip(Math.Max(0, source.Count() - 1));
}
