using System;
using System.Collections.Generic;

namespace Welririx.Core.Sorting
{
    /// <summary>
    /// Sorts a list in place, stably: items that compare equal keep their order.
    /// </summary>
    public class SortStable<T>
    {
        private readonly IList<T> m_aItems;

        public SortStable(IList<T> aItems)
        {
            if (aItems == null) { throw new ArgumentNullException("aItems"); }
            m_aItems = aItems;
        }

        /// <summary>
        /// Sorts the list given to the constructor by fnCompare, ascending when bAscending is true,
        /// descending otherwise; equal items stay in their original order either way (merge sort).
        /// </summary>
        public void Sort(Comparison<T> fnCompare, bool bAscending)
        {
            if (fnCompare == null) { throw new ArgumentNullException("fnCompare"); }
            int iCount = m_aItems.Count;
            if (iCount < 2) { return; }
            Comparison<T> fnOrder = bAscending ? fnCompare : (a, b) => fnCompare(b, a);

            T[] aSource = new T[iCount];
            m_aItems.CopyTo(aSource, 0);
            T[] aTarget = new T[iCount];
            for (int iWidth = 1; iWidth < iCount; iWidth *= 2)
            {
                for (int iLeft = 0; iLeft < iCount; iLeft += 2 * iWidth)
                {
                    int iMiddle = Math.Min(iLeft + iWidth, iCount);
                    int iRight = Math.Min(iLeft + 2 * iWidth, iCount);
                    Merge(aSource, aTarget, iLeft, iMiddle, iRight, fnOrder);
                }
                T[] aSwap = aSource;
                aSource = aTarget;
                aTarget = aSwap;
            }
            for (int i = 0; i < iCount; i++)
            {
                m_aItems[i] = aSource[i];
            }
        }

        /// <summary>
        /// Merges the sorted runs [iLeft, iMiddle) and [iMiddle, iRight) of aSource into aTarget;
        /// on a tie the left run's item goes first.
        /// </summary>
        private static void Merge(T[] aSource, T[] aTarget, int iLeft, int iMiddle, int iRight, Comparison<T> fnOrder)
        {
            int i = iLeft;
            int j = iMiddle;
            for (int k = iLeft; k < iRight; k++)
            {
                if (i < iMiddle && (j >= iRight || fnOrder(aSource[i], aSource[j]) <= 0))
                {
                    aTarget[k] = aSource[i++];
                }
                else
                {
                    aTarget[k] = aSource[j++];
                }
            }
        }
    }
}
