/*
 * Provides a lazily built table that maps day numbers to Chinese weekday names.
 */
using System.Collections.Generic;

namespace Branebex.Common.Utility
{
    public class WeekHelper
    {
        private static Dictionary<int, string> _weekDictionary;
        public static Dictionary<int, string> WeekDictionary {
            get {
                if (_weekDictionary == null)
                {
                    _weekDictionary = new Dictionary<int, string>();
                    _weekDictionary.Add(1, "星期一");
                    _weekDictionary.Add(2, "星期二");
                    _weekDictionary.Add(3, "星期三");
                    _weekDictionary.Add(4, "星期四");
                    _weekDictionary.Add(5, "星期五");
                    _weekDictionary.Add(6, "星期六");
                    // Sunday is 0 and Monday to Saturday are 1 to 6, matching the numeric values
                    // of System.DayOfWeek, so (int)date.DayOfWeek can serve as the key.
                    _weekDictionary.Add(0, "星期日");
                }
                return _weekDictionary;
            }
        }
    }
}
