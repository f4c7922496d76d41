/*
 * Holds wizard pages keyed by integer index and walks through them in ascending key order; the
 * keys need not be consecutive. It tracks the current page and whether it is at the start, in the
 * middle or at the end. Every move raises WizardPageLocationChanged with the old and new index.
 * MovePageFirst must run first, because MovePageNext and MovePagePrevious do nothing while
 * CurrentPage is null. Reset clears the position back to that state.
 */
using System;
using System.Collections.Generic;

namespace SupportCollector.Wizzard
{
    /// <summary>
    /// A collection of <see cref="IWizardPage"/> items with index support.
    /// A <see cref="IWizardPage"/> instance can only belong to one and the only one index in the collection.
    /// Features:
    /// 1. Returns the current page.
    /// 2. Knows whether the current page is first, last or in the middle.
    /// 3. Navigates through the pages in consecutive order.
    /// </summary>
    public class WizardPageCollection : Dictionary<int, IWizardPage>
    {
        public delegate void WizardPageLocationChangedEventHandler(WizardPageLocationChangedEventArgs e);

        public IWizardPage CurrentPage { get; private set; }

        public IWizardPage FirstPage
        {
            get
            {
                // Scans for the smallest key. On an empty collection int.MaxValue stays in place,
                // and the indexer throws KeyNotFoundException.
                int firstKey = int.MaxValue;
                foreach (int key in Keys)
                {
                    if (key < firstKey)
                    {
                        firstKey = key;
                    }
                }
                return this[firstKey];
            }
        }

        public IWizardPage LastPage
        {
            get
            {
                // Scans for the largest key. On an empty collection the lookup with int.MinValue
                // throws KeyNotFoundException.
                int lastKey = int.MinValue;
                foreach (int key in Keys)
                {
                    if (key > lastKey)
                    {
                        lastKey = key;
                    }
                }

                return this[lastKey];
            }
        }

        public WizardPageLocation PageLocation { get; private set; }

        /// <summary>
        /// False for zero or one page, otherwise true unless the position is End. It does not check
        /// CurrentPage, so before MovePageFirst it can be true while MovePageNext still returns
        /// null.
        /// </summary>
        public bool CanMoveNext
        {
            get
            {
                // a single page cannot be navigated
                return (Count == 1) ? false : ((Count > 0 ? PageLocation != WizardPageLocation.End : false));
            }
        }

        public bool CanMovePrevious
        {
            get
            {
                // a single page cannot be navigated
                return (Count == 1) ? false : ((Count > 0 ? PageLocation != WizardPageLocation.Start : false));
            }
        }

        public event WizardPageLocationChangedEventHandler WizardPageLocationChanged;

        public WizardPageCollection()
        {
            PageLocation = WizardPageLocation.Start;
        }


        public IWizardPage MovePageFirst()
        {
            // On the first call CurrentPage is null, so IndexOf returns -1 and the event reports
            // -1 as the previous index.
            int previousPageIndex = IndexOf(CurrentPage);
            PageLocation = WizardPageLocation.Start;
            int pageIndex = GetFirstPageIndex();
            CurrentPage = this[pageIndex];
            NotifyPageChanged(previousPageIndex);
            return CurrentPage;
        }

        public IWizardPage MovePageNext()
        {
            int previousPageIndex = IndexOf(CurrentPage);
            // only if not already in the end
            // or there is a current page to begin with
            if (PageLocation != WizardPageLocation.End && CurrentPage != null)
            {
                // For example, with keys {0, 3, 7} and current key 3, the next key is 7, which is
                // also the last key, so the position becomes End.
                int pageIndex = GetNextPageIndex();
                int lastPageIndex = GetLastPageIndex();
                if (pageIndex == lastPageIndex)
                {
                    PageLocation = WizardPageLocation.End;
                }
                else
                {
                    PageLocation = WizardPageLocation.Middle;
                }

                CurrentPage = this[pageIndex];
                NotifyPageChanged(previousPageIndex);
                return CurrentPage;
            }
            return null;
        }

        public IWizardPage MovePagePrevious()
        {
            int previousPageIndex = IndexOf(CurrentPage);
            if (PageLocation != WizardPageLocation.Start && CurrentPage != null)
            {
                // For example, with keys {0, 3, 7} and current key 3, the previous key is 0, which
                // is also the first key, so the position becomes Start.
                int pageIndex = GetPerviousPageIndex();
                int firstPageIndex = GetFirstPageIndex();
                if (pageIndex == firstPageIndex)
                {
                    PageLocation = WizardPageLocation.Start;
                }
                else
                {
                    PageLocation = WizardPageLocation.Middle;
                }

                CurrentPage = this[pageIndex];
                NotifyPageChanged(previousPageIndex);
                return CurrentPage;
            }
            return null;
        }

        /// <summary>
        /// Linear scan comparing pages with Equals. It returns the page's key, or -1 if the page is
        /// not present, which includes a null argument.
        /// </summary>
        public int IndexOf(IWizardPage wizardPage)
        {
            foreach (KeyValuePair<int, IWizardPage> keyAndValue in this)
            {
                if (keyAndValue.Value.Equals(wizardPage))
                {
                    return keyAndValue.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// Leaves the pages in place. A new walk must begin with MovePageFirst.
        /// </summary>
        public void Reset()
        {
            CurrentPage = null;
            PageLocation = WizardPageLocation.Start;
        }

        /// <summary>
        /// Raised only when there are subscribers. PageIndex is looked up again from CurrentPage
        /// after the move.
        /// </summary>
        private void NotifyPageChanged(int previousPageIndex)
        {
            if (WizardPageLocationChanged != null)
            {
                WizardPageLocationChangedEventArgs args = new WizardPageLocationChangedEventArgs();
                args.PageLocation = PageLocation;
                args.PageIndex = IndexOf(CurrentPage);
                args.PreviousPageIndex = previousPageIndex;
                this.WizardPageLocationChanged(args);
            }
        }

        /// <summary>
        /// Gets the index of the first page.
        /// </summary>
        /// <returns> The first page's index.</returns>
        private int GetFirstPageIndex()
        {
            int firstKey = int.MaxValue;
            foreach (int key in Keys)
            {
                if (key < firstKey)
                {
                    firstKey = key;
                }
            }
            return firstKey;
        }

        /// <summary>
        /// Gets the index of the last page.
        /// </summary>
        /// <returns> The last page's index</returns>
        private int GetLastPageIndex()
        {
            int lastKey = int.MinValue;
            foreach (int key in Keys)
            {
                if (key > lastKey)
                {
                    lastKey = key;
                }
            }
            return lastKey;
        }

        /// <summary>
        /// Gets the previous page index.
        /// </summary>
        /// <returns> The previous page index.</returns>
        private int GetPerviousPageIndex()
        {
            int pageIndex = IndexOf(CurrentPage);
            // int.MinValue marks "no smaller key found", and in that case the current index is
            // returned unchanged. With keys {0, 2, 5} and current 5, the largest key below 5 is 2.
            int pervious = int.MinValue;
            foreach (int key in Keys)
            {
                if (key < pageIndex && key > pervious)
                {
                    pervious = key;
                }
            }
            return pervious == int.MinValue ? pageIndex : pervious;
        }

        /// <summary>
        /// Gets the next page index.
        /// </summary>
        /// <returns> The next page index.</returns>
        private int GetNextPageIndex()
        {
            int pageIndex = IndexOf(CurrentPage);
            // int.MaxValue marks "no larger key found", and in that case the current index is
            // returned unchanged. With keys {0, 2, 5} and current 0, the smallest key above 0 is
            // 2.
            int next = int.MaxValue;
            foreach (int key in Keys)
            {
                if (key > pageIndex && key < next)
                {
                    next = key;
                }
            }
            return next == int.MaxValue ? pageIndex : next;
        }
    }

    /// <summary>
    /// Carries the position after a move, the key of the new current page, and the key of the page
    /// before the move (-1 if there was none).
    /// </summary>
    public class WizardPageLocationChangedEventArgs
    {
        public WizardPageLocation PageLocation { get; set; }

        public int PageIndex { get; set; }

        public int PreviousPageIndex { get; set; }
    }
}
