/*
 * Compares against another object using a comparer the caller supplies, and returns an int.
 */
using System.Collections;

namespace UniRx
{
    public interface IStructuralComparable
    {
        int CompareTo(object other, IComparer comparer);
    }
}
