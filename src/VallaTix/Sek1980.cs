/*
 * Converts between DateTime and a uint count of seconds, or a ushort count of days, from
 * 1980-01-01 00:00. Day numbers are the seconds divided by 86400.
 */
using System;

namespace VallaTix
{
    class Sek1980
    {
        public static uint ToSek(DateTime WinDateTime)
        {
            DateTime dt80 = new DateTime(1980, 1, 1, 0, 0, 0);
            
            // Adding 0.5 before the uint cast rounds to the nearest second, so 1.6 s gives 2 and
            // 1.4 s gives 1.
            return ((uint)((WinDateTime - dt80).TotalSeconds + 0.5));

            
        }

        public static DateTime ToDateTime(uint Sek)
        {
            DateTime dt80 = new DateTime(1980, 1, 1, 0, 0, 0);
                        
            return dt80.AddSeconds(Sek);
        }

        public static UInt32 SysTimeSek()
        {
            DateTime dt = System.DateTime.Now;

            return ToSek(dt);
        }

        public static UInt16 DateOnly(DateTime WinDateTime)
        { 
            return (ushort)(ToSek(WinDateTime)/86400); 
        }

        public static UInt16 DateOnly(uint Sek)
        {
            return (ushort)(Sek / 86400);
        }

        public static DateTime DateToDateTime(UInt16 ADate)
        {
            return ToDateTime(ADate * 86400u);
        }
    }
}
