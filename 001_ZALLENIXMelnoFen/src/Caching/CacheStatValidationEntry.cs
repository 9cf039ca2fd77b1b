/*
 * Holds serializable hit, miss and total counters. Reset zeroes all three, and HitsRatio turns
 * them into a percentage for display.
 */
using System;

namespace ZALLENIX.MelnoFen.Caching
{
    [Serializable]
    public class CacheStatValidationEntry
    {
        public int Hits { get; set; }
        public int Misses { get; set; }
        public int Total { get; set; }

        public void Reset()
        {
            Misses = 0;
            Hits = 0;
            Total = 0;
        }

        public double? HitsRatio
        {
            get
            {
                var sum = Total + Hits;
                if (sum > 0)
                {
                    // This works out to Hits / Total * 100: with Total 8 and Hits 6, the sum is
                    // 14, and 14 / 8 * 100 - 100 = 75.
                    return ((double)sum / Total * 100) - 100;
                }
                return null;
            }
        }

        public string HitsRatioStr
        {
            get
            {
                var value = HitsRatio;
                if (value.HasValue)
                {
                    return value.Value.ToString(@"F") + @"%";
                }
                // Returns NA when Total plus Hits is zero or less.
                return @"NA";
            }
        }
    }
}
