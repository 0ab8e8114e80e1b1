/*
 * Converts a decimal number given as text into an integer IntVal and a decimal-point count dzp,
 * with value = IntVal × 10^-dzp. It keeps at most five significant digits and checks IntVal
 * against MinVal and MaxVal. All state is static, so every caller shares one current value.
 * Setting StrOrg parses and scales the number, and reading StrOrg rebuilds the text from IntVal
 * and dzp, which callers can also set directly.
 */
using System;

namespace VallaTix {
    class ValPot {
        private static int fDigits = 5;
        private static int fMaxVal = 32767;
        private static int fMinVal = -32768;
        private static int fdzp;
        private static int fIntValue;
        private static string fValStr;
        private static bool fError = false;
        
        public static int IntVal {
            get { return fIntValue; }
            set { fIntValue = value; }
        }
        public static bool Error { get { return fError; } }
        public static int MaxVal { get { return fMaxVal; } set { fMaxVal = value; } }
        public static int MinVal { get { return fMinVal; } set { fMinVal = value; } }
        public static int dzp { get { return fdzp; } set { fdzp = value; } }
        /// <summary>
        /// pot is the power of ten, the negative of dzp: dzp 2 means pot -2.
        /// </summary>
        public static int pot { get { return -fdzp; } set { fdzp = -value; } }
        public static string StrOrg 
        {
            set 
            {
                fdzp = 0;
                double v;
                
                try
                {
                    v = Convert.ToDouble(value);
                }
                catch (Exception)
                {
                    // On unparsable text, Error is set and IntVal becomes 0; dzp was already reset
                    // to 0 above.
                    fError = true;
                    fValStr = "Error";
                    fIntValue = 0;
                    return;
                }

                bool sign = (v < 0);
                v = Math.Abs(v);

              
                // Integer and fraction parts are handled apart; the sign is restored for the
                // range check and the result.
                int iScale=(int)v;
                v = v - iScale;

                int ilen = (iScale.ToString("G")).Length;
                int vLen=0;
                // A zero integer part counts as no digits, so all five digits go to the fraction:
                // 0.001234 gives IntVal 123 and dzp 5.
                if (iScale == 0) ilen = 0;

                int vdzp=0;

                // Excess integer digits are dropped by truncating division, giving a negative dzp:
                // 1234567 gives IntVal 12345 and dzp -2, shown as 1234500.
                while (ilen > fDigits)
                {
                    vdzp--;
                    iScale = iScale / 10;
                    ilen--;
                }

                if (ilen < fDigits)
                {
                    vLen = fDigits - ilen;
                    // Fraction digits are taken from the rounded value's fixed-point text without
                    // trailing zeros, minus "0.", so 12.5 gives one digit, IntVal 125, dzp 1. A
                    // fraction that rounds up to one is carried, so 9.99999 gives 10.
                    if (Math.Round(v, vLen) >= 1)
                    {
                        iScale++;
                        vLen = 0;
                    }
                    else if (Math.Round(v,vLen) > 0)
                    {
                        vLen = (Math.Round(v, vLen).ToString("F" + vLen).TrimEnd('0')).Length - 2;
                    }
                    else
                        vLen = 0;

                   
                    vdzp = 0;

                    while (vdzp < vLen)
                    {
                        iScale = iScale * 10;
                        v = v * 10;
                        vdzp++;
                    }
                    v = Math.Round(v, 0);
                    // The fraction is added only when fraction digits were kept. After a carry,
                    // vLen is 0 and v may round to 1, which would otherwise be counted twice.
                    if (vdzp > 0)
                        iScale = iScale + (int)v;
                    
                }
                
                // The range check uses the signed value. With the default limits, 40000 fails,
                // which sets Error and makes IntVal 0.
                if (((sign ? -iScale : iScale) > MaxVal) || ((sign ? -iScale : iScale) < MinVal))
                {
                   fError = true;
                   fValStr = "Error";
                   fIntValue = 0;
                   return;
                }
                // Error is cleared only by a successful parse.
                fError = false;
                
                if (sign) fIntValue = -iScale;
                else      fIntValue = iScale;
                fdzp = vdzp;

                v = fIntValue * Math.Pow(10, pot);
                
                if (dzp < 0)
                {
                    fValStr = Math.Round(v, 0).ToString("G");
                }
                else
                {
                    fValStr = Math.Round(v, dzp).ToString("G");
                }
            }
            get 
            { 
                double v = fIntValue * Math.Pow(10, pot);
                
                
                // A negative dzp rounds to a whole number, since Math.Round takes no negative
                // digit count.
                if (dzp < 0)
                {
                    fValStr = Math.Round(v, 0).ToString("G");
                }
                else
                {
                    fValStr = Math.Round(v,dzp).ToString("G");
                }
                
                return fValStr;                        
            }
        }
    }
}
