/*
 * Runs a stepwise binary search for a date. The caller takes an index from GetCurrentPosition,
 * reads the date there, and passes it with the target to SearchCurrent. SearchCurrent narrows low
 * and high and returns STILL_LOOKING until the two meet. SearchType picks the first or last index
 * of a run of equal dates. GetCurrentPosition must come before each SearchCurrent, since the
 * narrowing uses the mid it stores.
 */
using System;

namespace CalbeRel.Locators {
  internal class BinaryDateSearch {
    public enum SearchType {
      FirstOfBlock,
      LastOfBlock
    }

    /// <summary>
    /// Both codes are negative, so they cannot clash with an index found in a range that starts at
    /// zero or above.
    /// </summary>
    public const int STILL_LOOKING = -1;
    public const int NOT_FOUND = -2;

    private int low;
    private int mid;
    private int high;
    private SearchType searchType;

    public BinaryDateSearch() {
      this.low = 0;
      this.mid = 0;
      this.high = 0;
      this.searchType = SearchType.FirstOfBlock;
    }

    public BinaryDateSearch(int iFrom, int iTo, SearchType type) {
      this.low = iFrom;
      this.mid = 0;
      this.high = iTo;
      this.searchType = type;
    }

    public void Reinitialise(int iFrom, int iTo, SearchType type) {
      this.low = iFrom;
      this.mid = 0;
      this.high = iTo;
      this.searchType = type;
    }

    public int GetCurrentPosition() {
      if (searchType == SearchType.LastOfBlock) {
        // Rounds up so that low = mid still moves forward. For example, low 4 and high 5 gives mid
        // 5; rounding down to 4 would loop forever.
        mid = (int) Math.Ceiling((low + high) / 2.0);
      }
      else {
        mid = (low + high) / 2;
      }

      return mid;
    }

    public int SearchCurrent(DateTime value, DateTime currentValue) {
      int result;

      if (searchType == SearchType.LastOfBlock) {
        result = BinarySearchForLast(value, currentValue);
      }
      else {
        result = BinarySearchForFirst(value, currentValue);
      }

      return result;
    }

    private int BinarySearchForFirst(DateTime value, DateTime currentValue) {
      // We're not done yet.
      // Please note that this binary search only returns the first item that matches
      // the search value.

      if (low < high) {
        if (currentValue < value)
          low = mid + 1;
        else
          high = mid;

        return STILL_LOOKING;
      }

      // we're done, low == high.
      // This check is not stricly necessary.
      else if (low == high && currentValue == value)
        return low;

      return NOT_FOUND;
    }

    private int BinarySearchForLast(DateTime value, DateTime currentValue) {
      if (low < high) {
        // The date at mid is past the target, so mid is dropped from the range.
        if (currentValue > value)
          high = mid - 1;
        else
          low = mid;

        return STILL_LOOKING;
      }

      // we're done, low == high.
      // This check is not stricly necessary.
      else if (low == high && currentValue == value)
        return low;

      return NOT_FOUND;
    }
  }
}
