/*
 * Encodes rawData as a Code 128 module string, with '1' for a bar and '0' for a space. EncodeCode
 * gets the symbol values from one of two methods: EncodeFixed keeps one set, and EncodeDynamic,
 * used for Dynamic, walks the data and writes start, CODE and SHIFT symbols as the set changes.
 * EncodeCode then appends the modulo-103 check symbol and the stop symbol, and expands every
 * symbol through its width pattern.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Branebex.Common.BarCode
{
    /// <summary>
    /// Code 128条码编码（A、B、C字符集，Dynamic时按数据自动选择并切换字符集）
    /// </summary>
    public class Code128 : BarCodeBase
    {
        /// <summary>
        /// 符号0~106的条空宽度（条、空交替，单位为模块），103~105为起始符A/B/C，106为终止符
        /// </summary>
        private static readonly string[] Patterns =
        {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "2331112"
        };

        /// <summary>
        /// StartB and StartC are reached as StartA + 1 and StartA + 2, so the start-symbol
        /// arithmetic below expects Code128Type's A, B and C to be 1, 2 and 3.
        /// </summary>
        private const int Shift = 98;
        private const int CodeC = 99;
        private const int CodeB = 100;
        private const int CodeA = 101;
        private const int StartA = 103;
        private const int Stop = 106;

        private readonly Code128Type type;

        public Code128(string rawData)
            : this(rawData, Code128Type.Dynamic)
        {
        }

        public Code128(string rawData, Code128Type type)
        {
            this.rawData = rawData;
            this.type = type;
        }

        public override string EncodeCode()
        {
            if (string.IsNullOrEmpty(rawData))
            {
                BarCodeHelper.ThrowBarCodeException("条码数据不能为空", BarCodeType);
            }
            var symbols = type == Code128Type.Dynamic ? EncodeDynamic() : EncodeFixed();
            // The check value is the start symbol plus each later symbol times its position, mod
            // 103. For "A-42" in Dynamic the symbols are 104, 33, 13, 20 and 18, giving 104 + 33 +
            // 26 + 60 + 72 = 295, and 295 % 103 = 89.
            int check = symbols[0];
            for (int i = 1; i < symbols.Count; i++)
            {
                check += symbols[i] * i;
            }
            symbols.Add(check % 103);
            symbols.Add(Stop);

            var modules = new StringBuilder();
            foreach (var symbol in symbols)
            {
                // Each width digit becomes that many modules, bars at even positions and spaces at
                // odd ones. "212222" (symbol 0) gives 11011001100, so each data symbol is 11
                // modules and the seven-digit stop pattern is 13.
                for (int i = 0; i < Patterns[symbol].Length; i++)
                {
                    modules.Append(i % 2 == 0 ? '1' : '0', Patterns[symbol][i] - '0');
                }
            }
            return modules.ToString();
        }

        private BarCodeType BarCodeType
        {
            get
            {
                switch (type)
                {
                    case Code128Type.A: return BarCodeType.Code128A;
                    case Code128Type.B: return BarCodeType.Code128B;
                    case Code128Type.C: return BarCodeType.Code128C;
                    default: return BarCodeType.Code128;
                }
            }
        }

        private List<int> EncodeFixed()
        {
            var symbols = new List<int> { StartA + (int)type - 1 };
            if (type == Code128Type.C)
            {
                // Set C packs two digits per symbol, so odd lengths and non-digits are rejected;
                // "0425" becomes start C (105), then 4 and 25.
                if (rawData.Length % 2 != 0 || !rawData.All(IsDigit))
                {
                    BarCodeHelper.ThrowBarCodeException("C字符集只能编码偶数位的数字：" + rawData, BarCodeType);
                }
                for (int i = 0; i < rawData.Length; i += 2)
                {
                    symbols.Add(int.Parse(rawData.Substring(i, 2)));
                }
                return symbols;
            }
            foreach (var c in rawData)
            {
                if (!InSet(c, type))
                {
                    BarCodeHelper.ThrowBarCodeException(type + "字符集不能编码字符：" + c, BarCodeType);
                }
                symbols.Add(Value(c, type));
            }
            return symbols;
        }

        private List<int> EncodeDynamic()
        {
            var bad = rawData.FirstOrDefault(c => c > 127);
            if (bad != default(char))
            {
                BarCodeHelper.ThrowBarCodeException("Code128不能编码字符：" + bad, BarCodeType);
            }
            var symbols = new List<int>();
            // Dynamic here means no start symbol has been written yet. The first set chosen gets a
            // start symbol, and each later change gets a CODE symbol.
            Code128Type current = Code128Type.Dynamic;
            int i = 0;
            while (i < rawData.Length)
            {
                int digits = DigitRun(i);
                // In C, digits go out in pairs while at least two remain; a lone digit or any
                // other character falls through to leave C.
                if (current == Code128Type.C && digits >= 2)
                {
                    symbols.Add(int.Parse(rawData.Substring(i, 2)));
                    i += 2;
                    continue;
                }
                // 4位以上偶数个连续数字（或整段数据都是偶数个数字）改用C字符集
                if (current != Code128Type.C && digits % 2 == 0 && (digits >= 4 || digits == rawData.Length))
                {
                    // Take "X12345": 'X' opens B, and the odd run of five sends '1' in B. The run
                    // of four then gets CODE C (99), followed by 23 and 45. A string made only of
                    // an even number of digits starts straight in C.
                    symbols.Add(current == Code128Type.Dynamic ? StartA + 2 : CodeC);
                    current = Code128Type.C;
                    continue;
                }
                char c = rawData[i];
                if (current == Code128Type.Dynamic || current == Code128Type.C || !InSet(c, current))
                {
                    Code128Type next = SetFor(i);
                    if (current == Code128Type.A || current == Code128Type.B)
                    {
                        // 只有这一个字符需要另一个字符集时用SHIFT，否则切换字符集
                        if (i + 1 < rawData.Length && InSet(rawData[i + 1], current) && !InSet(rawData[i + 1], next))
                        {
                            symbols.Add(Shift);
                            symbols.Add(Value(c, next));
                            i++;
                            continue;
                        }
                    }
                    symbols.Add(current == Code128Type.Dynamic ? StartA + (int)next - 1 : (next == Code128Type.A ? CodeA : CodeB));
                    current = next;
                }
                symbols.Add(Value(c, current));
                i++;
            }
            return symbols;
        }

        /// <summary>
        /// 从index起，控制字符先于小写字符出现时用A字符集，否则用B字符集
        /// </summary>
        private Code128Type SetFor(int index)
        {
            for (int i = index; i < rawData.Length; i++)
            {
                if (rawData[i] < 32) return Code128Type.A;
                if (rawData[i] >= 96) return Code128Type.B;
            }
            return Code128Type.B;
        }

        private int DigitRun(int index)
        {
            int count = 0;
            while (index + count < rawData.Length && IsDigit(rawData[index + count]))
            {
                count++;
            }
            return count;
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static bool InSet(char c, Code128Type set)
        {
            // Set A takes codes 0-95 (controls, digits, upper case) and set B takes 32-127. Both
            // share 32-95, so SetFor only looks for controls and for codes from 96 up.
            return set == Code128Type.A ? c < 96 : c >= 32 && c < 128;
        }

        private static int Value(char c, Code128Type set)
        {
            return set == Code128Type.A && c < 32 ? c + 64 : c - 32;
        }
    }
}
