using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data
{
    /// <summary>
    /// Orders strings so runs of digits compare by value, so "a2" comes before "a10".
    /// </summary>
    public sealed class NaturalStringComparer : IComparer<string>
    {
        #region Implementation of IComparer<in string>

        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <returns>
        /// A signed integer that indicates the relative values of <paramref name="x"/> and <paramref name="y"/>, as shown in the following table.Value Meaning Less than zero<paramref name="x"/> is less than <paramref name="y"/>.Zero<paramref name="x"/> equals <paramref name="y"/>.Greater than zero<paramref name="x"/> is greater than <paramref name="y"/>.
        /// </returns>
        /// <param name="x">The first object to compare.</param><param name="y">The second object to compare.</param>
        public int Compare(string x, string y)
        {
            // Null sorts before everything, then the empty string, before any other text is looked
            // at.
            if (x == null && y == null)
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            if (x == "" && y == "")
                return 0;

            if (x == "")
                return -1;

            if (y == "")
                return 1;

            return CompareNonVoidStrings(x, y);
        }

        private int CompareNonVoidStrings(string x, string y)
        {
            int idxX = 0;
            int idxY = 0;

            while(idxX < x.Length && idxY < y.Length)
            {
                var charX = x[idxX];
                var charY = y[idxY];

                // When both sides are at a digit, the whole digit run is read and compared as a
                // number, and both indexes move past it.
                if(char.IsDigit(charX) && char.IsDigit(charY))
                {
                    var comparison = CompareInnerNumbers(x, y, ref idxX, ref idxY);

                    if (comparison != 0)
                        return comparison;
                }
                else
                {
                    // Other characters compare by char code, so case counts and "B" comes before
                    // "a".
                    if (charX != charY)
                        return charX > charY ? 1 : -1;

                    idxX++;
                    idxY++;
                }
            }

            // If one string runs out first while the other still has text, the shorter one sorts
            // first, so "a" comes before "ab".
            if (idxX == x.Length && idxY == y.Length)
                return 0;

            if (idxX == x.Length)
                return -1;

            return 1;
        }

        private int CompareInnerNumbers(string x, string y, ref int i, ref int j)
        {
            var startingIdxX = i;
            var startingIdxY = j;

            // Each index is moved to the first non-digit or to the end of the string.
            while (++i != x.Length && char.IsDigit(x[i])) { }
            while (++j != y.Length && char.IsDigit(y[j])) { }

            // Leading zeros are dropped and runs compare by length, then digit by digit, so runs
            // of any size work, and runs like "01" and "1" compare equal and move on.
            string valueX = x.Substring(startingIdxX, i - startingIdxX).TrimStart('0');
            string valueY = y.Substring(startingIdxY, j - startingIdxY).TrimStart('0');

            if (valueX.Length != valueY.Length)
                return valueX.Length > valueY.Length ? 1 : -1;

            int digitComparison = string.CompareOrdinal(valueX, valueY);

            if (digitComparison == 0)
                return 0;

            if (digitComparison > 0)
                return 1;

            return -1;
        }

        #endregion
    }
}
