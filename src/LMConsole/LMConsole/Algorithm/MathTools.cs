/*
 * Static numeric helpers for rounding, fixed or trimmed number formatting, conversion between
 * radians, decimal degrees and degree-minute-second triples, angle wrapping, tolerance
 * comparisons, and small array and unit-conversion utilities. The public static fields Decimal and
 * RoundingType are shared settings. Every rounding and formatting method follows RoundingType, and
 * the overloads without a digit argument also take their place count from Decimal, so changing
 * either field changes the output for every caller. The string helpers chain the numeric ones: for
 * example, Rad2DegStr converts with Rad2Deg and then formats through RoundStr or SimplifyRoundStr.
 */
using System;

namespace Algorithm
{
    /// <summary>
    /// 数学工具类
    /// </summary>
    public static class MathTools
    {
        /// <summary>
        /// 小数点后的数位，默认两位
        /// </summary>
        public static int Decimal = 2;
        /// <summary>
        /// 舍入类型
        /// 1:四舍五入
        /// 2:银行家算法
        /// </summary>
        public static int RoundingType = 2;

        /// <summary>
        /// 2π
        /// </summary>
        public static double TwicePi
        {
            // Returns a fixed literal rather than 2*Math.PI, and ProcessRadInNormalRange wraps by
            // exactly this value.
            get
            {
                return 6.283185307;
            }
        }
        #region ForRound
        /// <summary>
        /// 舍入，根据是采用"四舍五入"或者"银行家算法" 根据数位修约
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static double Round(double num)
        {
            // RoundingType 1 rounds midpoints away from zero, and any other value uses
            // Math.Round's default to-even rule. With Decimal 2, 0.125 (exact in binary) becomes
            // 0.13 under type 1 and 0.12 otherwise.
            if (RoundingType == 1)
                return Math.Round(num, Decimal, MidpointRounding.AwayFromZero);
            else
                return Math.Round(num, Decimal);

        }
        /// <summary>
        /// 舍入，根据是采用"四舍五入"或者"银行家算法" 根据数位修约
        /// </summary>
        /// <param name="num"></param>
        /// <param name="Decimal">数位</param>
        /// <returns></returns>
        public static double Round(double num, int Decimal)
        {
           
            // The Decimal parameter hides the static field, so only the digit count is overridden
            // while RoundingType still applies; Math.Round throws ArgumentOutOfRangeException for
            // digit counts outside 0 to 15.
            if (RoundingType == 1)
                return Math.Round(num, Decimal, MidpointRounding.AwayFromZero);
            else
                return Math.Round(num, Decimal);

        }

        /// <summary>
        /// 舍入字符串(根据Decimal)
        /// </summary>
        /// <param name="num"></param>
        /// <param name="isSimplify">是否需要将结尾的"0"去掉</param>
        /// <returns></returns>
        public static string RoundStr(double num,bool isSimplify=false)
        {
            if (isSimplify)
                return SimplifyRoundStr(num);
            else
            {
                // Rounding first and then formatting with "f" plus the digit count pads to exactly
                // that many places: 1.5 with Decimal 2 gives "1.50", whereas the simplified path
                // gives "1.5".
                return Round(num, Decimal).ToString("f" + Decimal.ToString());
            }
        }
        /// <summary>
        /// 舍入字符串(根据Decimal)
        /// </summary>
        /// <param name="num"></param>
        /// <param name="Decimal">数位</param>
        /// <param name="isSimplify">是否需要将结尾的"0"去掉</param>
        /// <returns></returns>
        public static string RoundStr(double num, int Decimal, bool isSimplify = false)
        {
            if (isSimplify)
                return SimplifyRoundStr(num, Decimal);
            else
            {
                return Round(num, Decimal).ToString("f" + Decimal.ToString());
            }
        }

        /// <summary>
        /// 带符号的舍入字符串(根据Decimal)
        /// </summary>
        /// <param name="num"></param>
        /// <param name="isSimplify">是否需要将结尾的"0"去掉</param>
        /// <returns></returns>
        public static string RoundStrWithSymbol(double num, bool isSimplify = false)
        {
            // Only strictly positive values get a "+", zero stays unsigned, and negatives keep the
            // "-" produced by formatting. A small positive value that rounds to zero still gets
            // the sign: 0.001 with Decimal 2 gives "+0.00".
            if (num > 0)
                return "+" + RoundStr(num, isSimplify);
            else
                return RoundStr(num, isSimplify);
        }

        /// <summary>
        /// 带有符号的舍入字符串(根据Decimal)
        /// </summary>
        /// <param name="num"></param>
        /// <param name="Decimal">数位</param>
        /// <param name="isSimplify">是否需要将结尾的"0"去掉</param>
        /// <returns></returns>
        public static string RoundStrWithSymbol(double num, int Decimal, bool isSimplify = false)
        {
            if (num > 0)
                return "+" + RoundStr(num, Decimal, isSimplify);
            else
                return RoundStr(num, Decimal, isSimplify);
        }

        /// <summary>
        /// 带有符号的本Number字符串(保留自带数位)
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string StrWithSymbol(double num)
        {
            // No rounding is applied; the value's default ToString text is used unchanged.
            if (num > 0)
                return "+" + num.ToString();
            else
                return num.ToString();
        }


        /// <summary>
        /// 默认的舍入字符串(根据Decimal)，不补"0"(Simplify)
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string SimplifyRoundStr(double num)
        {
            // Repeats Round's branch but uses plain ToString, which drops trailing zeros: with
            // Decimal 2, 2.50 prints as "2.5" and 3.0 prints as "3".
            if (RoundingType == 1)
                return Math.Round(num, Decimal, MidpointRounding.AwayFromZero).ToString();
            else
                return Math.Round(num, Decimal).ToString();
        }

        /// <summary>
        /// 默认的舍入字符串(根据Decimal)，不补"0"(Simplify)
        /// </summary>
        /// <param name="num"></param>
        /// <param name="Decimal">数位</param>
        /// <returns></returns>
        public static string SimplifyRoundStr(double num, int Decimal)
        {
            if (RoundingType == 1)
                return Math.Round(num, Decimal, MidpointRounding.AwayFromZero).ToString();
            else
                return Math.Round(num, Decimal).ToString();
        }
        #endregion
        #region forR2D

        /// <summary>
        /// 角度转弧度
        /// </summary>
        /// <param name="deg">1+0+0 eg.1° 或者 -0+0+0 eg.-0°</param>
        /// <returns></returns>
        public static double Deg2Rad(double deg)
        {
            // Multiplies by π/180, so 180 gives Math.PI and 90 gives π/2.
            return deg * Math.PI / 180;
        }

        /// <summary>
        /// 角度转弧度字符串
        /// </summary>
        /// <param name="deg"></param>
        /// <param name="isSimplify">是否需要将结尾的"0"去掉</param>
        /// <returns></returns>
        public static string Deg2RadStr(double deg, bool isSimplify = false)
        {
            if (isSimplify)
                return SimplifyRoundStr(Deg2Rad(deg));
            else
                return RoundStr(Deg2Rad(deg), false);
        }

        /// <summary>
        /// 度分秒转换为弧度(+-分秒)
        /// </summary>
        /// <param name="a">度:1+0+0 eg.1°</param>
        /// <param name="b">分:0+1+1 eg.1′1″</param>
        /// <param name="c">秒:0+0+1 eg.1″</param>
        /// <returns></returns>
        public static double Deg2Rad(double a, double b, double c)
        {
            // Follows the sign convention of Sexagesimal2Decimal, so (0, -30, 0) is converted as
            // -0.5°.
            double deg = Sexagesimal2Decimal(a, b, c);
            return Deg2Rad(deg);
        }

        /// <summary>
        /// 度分秒转换为弧度字符串(+-分秒)
        /// </summary>
        /// <param name="a">1+0+0 eg.1° 或者 -0+0+0 eg.-0°</param>
        /// <param name="b">0+1+1 eg.1′1″</param>
        /// <param name="c">0+0+1 eg.1″</param>
        /// <param name="isSimplify">是否处理掉小数点结尾的零</param>
        /// <returns></returns>
        public static string Deg2RadStr(double a, double b, double c, bool isSimplify = false)
        {
            double deg = Sexagesimal2Decimal(a, b, c);
            return Deg2RadStr(deg, isSimplify);
        }
        #endregion

        #region forD2R
        /// <summary>
        /// 弧度转角度
        /// </summary>
        /// <param name="rad"></param>
        /// <returns></returns>
        public static double Rad2Deg(double rad)
        {
            return rad * 180 / Math.PI;
        }
        /// <summary>
        /// 弧度转角度字符串
        /// </summary>
        /// <param name="rad"></param>
        /// <param name="isSimplify">是否处理掉小数点结尾的零</param>
        /// <returns></returns>
        public static string Rad2DegStr(double rad, bool isSimplify = false)
        {
            if (isSimplify)
                return SimplifyRoundStr(Rad2Deg(rad));
            else
                return RoundStr(Rad2Deg(rad), false);
        }

        /// <summary>
        /// 弧度转换为度分秒
        /// </summary>
        /// <param name="rad"></param>
        /// <returns></returns>
        public static int[] Rad2SexagesimalDeg(double rad)
        {
            // Returns the triple from Decimal2Sexagesimal, so seconds come back rounded to whole
            // numbers.
            return Decimal2Sexagesimal(Rad2Deg(rad));
        }
        /// <summary>
        /// 弧度转换为度分秒字符串
        /// </summary>
        /// <param name="rad"></param>
        /// <returns></returns>
        public static string Rad2SexagesimalDegStr(double rad)
        {
            return Decimal2SexagesimalStr(Rad2Deg(rad));
        }
        #endregion

        #region others

        /// <summary>
        /// 度分秒转换为十进制度
        /// </summary>
        /// <param name="a">度</param>
        /// <param name="b">分</param>
        /// <param name="c">秒</param>
        /// <returns></returns>
        public static double Sexagesimal2Decimal(double a,double b,double c)
        {
            // The sign of the whole angle is taken from the first nonzero component; the
            // magnitudes are summed and that sign is applied once at the end.
            bool isNegative = false;
            if (a < 0)
            {
                // With a nonzero degree part, the signs of minutes and seconds are ignored: (-1,
                // 30, 0) and (-1, -30, 0) both give -1.5.
                a = -a;isNegative = true;
            }
            else if (a == 0)
            {
                // When degrees are zero, the sign comes from minutes, or from seconds when minutes
                // are also zero. For example, (0, -30, 15) gives -(30/60 + 15/3600) ≈ -0.504167.
                if (b < 0)
                {
                    isNegative = true;
                    b = -b; c =Math.Abs(c);
                }
                else if (b == 0)
                {
                    if (c < 0)
                    {
                        isNegative = true;
                        c = -c;
                    }
                }
                else
                {
                    c = Math.Abs(c);
                }
            }
            else
            {
                // Positive degrees (and NaN, which fails both earlier tests) land here, and both
                // lower components are treated as magnitudes.
                b = Math.Abs(b);
                c = Math.Abs(c);
            }
                
                if (isNegative)
                    return -(a + b / 60 + c / 3600);
                else
                    return a + b / 60 + c / 3600;
        }
        /// <summary>
        /// 度分秒转换为十进制度字符串
        /// </summary>
        /// <param name="a">度</param>
        /// <param name="b">分</param>
        /// <param name="c">秒</param>
        /// <param name="isSimplify">是否处理掉小数点结尾的零</param>
        /// <returns></returns>
        public static string Sexagesimal2DecimalStr(double a, double b, double c,
            bool isSimplify = false)
        {
            if (isSimplify)
                return SimplifyRoundStr(Sexagesimal2Decimal(a, b, c));
            else
                return RoundStr(Sexagesimal2Decimal(a, b, c), false);
        }

        /// <summary>
        /// 度分秒转换为弧度
        /// </summary>
        /// <param name="a">度</param>
        /// <param name="b">分</param>
        /// <param name="c">秒</param>
        /// <returns></returns>
        public static double Sexagesimal2Rad(double a,double b,double c)
        {
            return Deg2Rad(Sexagesimal2Decimal(a, b, c));
        }

        /// <summary>
        /// 十进制度分秒转换成度分秒(带正负)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int[] Decimal2Sexagesimal(double value)
        {
            // The split is done on the absolute value, and the sign is restored afterwards on a
            // single component.
            bool isNegative = false;
            if (value < 0)
            {
                isNegative = true;
                value = -value;
            }
                
            int[] arr = new int[3];
            // Degrees and minutes are floored and seconds are rounded away from zero: 1.5 gives
            // [1, 30, 0].
            arr[0] = (int)Math.Floor(value);
            arr[1] = (int)Math.Floor((value - arr[0]) * 60);
            arr[2] = (int)Math.Round(((value - arr[0]) * 60 - arr[1]) * 60, MidpointRounding.AwayFromZero);

            // Rounding can produce 60 seconds, which must carry into the higher units. For
            // 0.99999: degrees 0, minutes floor(59.9994) = 59, seconds round(59.964) = 60. The
            // seconds carry to 60 minutes, which carries again, giving [1, 0, 0].
            if (arr[2] == 60)
            {
                arr[1]++;
                arr[2] = 0;
            }
            if (arr[1] == 60)
            {
                arr[0]++;
                arr[1] = 0;
            }
            // The minus sign goes on the first nonzero component only: -0.5 gives [0, -30, 0].
            // This is the same convention Sexagesimal2Decimal reads, so the sign survives a round
            // trip. A value that rounds to all zeros stays [0, 0, 0].
            if (isNegative)
            {
                if (arr[0] != 0)
                    arr[0] *= -1;
                else if (arr[1] != 0)
                    arr[1] *= -1;
                else
                    arr[2] *= -1;
            }
            return arr;
        }

        /// <summary>
        /// 十进制度分秒转换成度分秒(带正负)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Decimal2SexagesimalStr(double value)
        {
            int[] arr = Decimal2Sexagesimal(value);
            // Each component is printed as is, so -0.5 gives "0°-30′0″".
            return arr[0].ToString() + "°" + arr[1].ToString() + "′" + arr[2].ToString() + "″";
        }
        #endregion

        /// <summary>
        /// 处理弧度 使其在0,TwicePi之间
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ProcessRadInNormalRange(double value)
        {
            // Shifts by whole turns of TwicePi, one per iteration, so the number of iterations
            // grows with the magnitude. For -7: one addition gives -0.716814693, and a second
            // gives 5.566370614.
            while (value < 0)
            {
                value += TwicePi;
            }
            while (value >= TwicePi)
            {
                value -= TwicePi;
            }
            return value;
        }

        /// <summary>
        /// 处理角度 使其在0,360之间
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ProcessDegreeInNormalRange(double value)
        {
            // Works the same way in degrees: 725 becomes 5 after two subtractions, and -30 becomes
            // 330. The result lies in [0, 360).
            while (value < 0)
            {
                value += 360;
            }
            while (value >= 360)
            {
                value -= 360;
            }
            return value;
        }

        /// <summary>
        /// 无穷小
        /// </summary>
        public static double Infinitesimal = 0.0000001;
        /// <summary>
        /// 判断小数是否等于0 因为计算误差
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static bool isEqualZero(double a)
        {
            // The bound is strict, so a difference of exactly Infinitesimal counts as nonzero.
            // Infinitesimal is a public mutable field that isEqual also reads.
            return Math.Abs(a) < Infinitesimal;
        }
        /// <summary>
        /// 判断两数是否相等 因为计算误差
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns> 
        public static bool isEqual(double a, double b)
        {
            return Math.Abs(b-a) < Infinitesimal;
        }

        /// <summary>
        /// 求和
        /// </summary>
        /// <param name="nums"></param>
        /// <returns></returns>
        public static double Sum(double[] nums)
        {
            // An empty array returns 0.
            double sum = 0;
            foreach (double item in nums)
            {
                sum += item;
            }
            return sum;
        }
        /// <summary>
        /// 平方和开根
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <returns></returns>
        public static double SqrtSumOfSquares(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }
        /// <summary>
        /// 平方差开根
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double SqrtDifferenceOfSquares(double x, double y)
        {
            // Math.Sqrt returns NaN when |y| > |x|, because the radicand is negative.
            return Math.Sqrt(x * x - y * y);
        }
        /// <summary>
        /// 分数字符串 1/N
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string FractionStr(double num)
        {
            // The cast truncates toward zero: 2000.7 gives "1/2000" and -3.9 gives "1/-3".
            int denominator = (int)(num);
            return "1/" + denominator;
        }
        /// <summary>
        /// 判断是不是偶数
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static bool IsNumberEven(int number)
        {
            // A negative odd number gives remainder -1, so it is still reported as odd; -4 is
            // reported as even.
            return number % 2 == 0;
        }
        /// <summary>
        /// 交换两个数
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static void Swap(ref double a,ref double b)
        {
            double temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// 求多个数最小值
        /// </summary>
        /// <param name="paras"></param>
        /// <returns></returns>
        public static double getMin(params double[] paras)
        {
            // An empty array throws IndexOutOfRangeException here. The loop starts at index 0, so
            // the first element is harmlessly compared with itself.
            double targetMin = paras[0];

            for (int i = 0; i < paras.Length; i++)
            {
                if (targetMin > paras[i])
                {
                    targetMin = paras[i];
                }
            }

            return targetMin;
        }

        /// <summary>
        /// 求多个数最大值
        /// </summary>
        /// <param name="paras"></param>
        /// <returns></returns>
        public static double getMax(params double[] paras)
        {
            double targetMax = paras[0];
            for (int i = 0; i < paras.Length; i++)
            {
                if (targetMax < paras[i])
                {
                    targetMax = paras[i];
                }
            }
            return targetMax;
        }

        /// <summary>
        /// 通过单位将读数转换为毫米
        /// </summary>
        /// <param name="ReadingUnit"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static double ConvertReading(int ReadingUnit,double num)
        {
            // Unit code 2 multiplies by 10 and code 3 by 1000; any other code, including 1,
            // returns num unchanged.
            if (ReadingUnit == 2)
                num = num * 10;
            else if (ReadingUnit == 3)
                num = num * 1000;
            return num;
        }

        /// <summary>
        /// 通过单位将水准尺值转换为米
        /// </summary>
        /// <param name="ReadingUnit"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static double ConvertHeight(int ReadingUnit, double num)
        {
            // Uses a different scale from ConvertReading: code 1 divides by 1000 and code 2 by
            // 100, and other codes are unchanged. For example, 1500 with code 1 gives 1.5.
            if (ReadingUnit == 1)
                num = num / 1000;
            else if (ReadingUnit == 2)
                num = num / 100;
            return num;
        }

        /// <summary>
        /// 转换为精度设定单位
        /// </summary>
        /// <param name="ReadingUnit"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static double ConvertToReadingUnit(int ReadingUnit,double num)
        {
            // Reverses ConvertReading for codes 2 and 3 (1500 with code 3 gives 1.5); other codes
            // pass num through.
            if (ReadingUnit == 2)
                num = num / 10;
            else if (ReadingUnit == 3)
                num = num / 1000;
            return num;
        }

        /// <summary>
        /// 求多个数平均值
        /// </summary>
        /// <param name="paras"></param>
        /// <returns></returns>
        public static double GetAverageValue(params double[] paras)
        {
            double sum = 0;
            for (int i = 0; i < paras.Length; i++)
                sum += paras[i];
            // An empty array gives 0/0, which is NaN for doubles.
            return  sum/ paras.Length;
        }

    }
}
