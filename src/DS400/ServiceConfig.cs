/*
 * Holds the service schedule as a five-byte block: a day count and two 16-bit date values, which
 * are converted to and from DateTime through Sek1980. ServiceState compares the next service date
 * and the day count with the current local time to give a level of 0, 1 or 2.
 */
using System;

using VallaTix;
using System.IO;

namespace DS400
{
    class ServiceConfig
    {
        private const byte  MaxDaysToStop = 60;
        private byte f_DaysToStop;

        private UInt16 f_NextServiceDate;
        public UInt16 NextServiceDate
        {
            get { return f_NextServiceDate; }
            set { f_NextServiceDate = value; }
        }
        public DateTime NextServiceDateWin
        {
            get { return Sek1980.DateToDateTime(f_NextServiceDate); }
            set { f_NextServiceDate = Sek1980.DateOnly(value); }
        }


        private UInt16 f_LastSetDate;
        public UInt16 LastSetDate
        {
            get { return f_LastSetDate; }
            set { f_LastSetDate = value; }
        }
        public DateTime LastSetDateWin
        {
            get { return Sek1980.DateToDateTime(f_LastSetDate); }
            set { f_LastSetDate = Sek1980.DateOnly(value); }
        }

        public byte DaysToStop
        {
            get { return f_DaysToStop; }
            // Values above 60 are stored as 60; FromStream does not apply this limit.
            set 
            { 
                f_DaysToStop = value;
                if (f_DaysToStop > MaxDaysToStop)
                    f_DaysToStop = MaxDaysToStop;
            }
        }


        /// <summary>
        /// Returns 0 when DaysToStop is 0 or the due date D is still ahead, 1 from D on, and 2 once
        /// DaysToStop more days have passed; for example, with 10 days, D+3 gives 1 and D+10 gives
        /// 2.
        /// </summary>
        public int ServiceState
        {
            get
            {
                int _ss = 0;
                if (this.f_DaysToStop != 0)
                {
                    DateTime _df = Sek1980.DateToDateTime(f_NextServiceDate);
                    DateTime _dn = DateTime.Now;
                    if (_dn >=  _df)
                    {
                        _ss = 1;
                        if(_dn >= _df.AddDays(f_DaysToStop))
                            _ss = 2;
                    }
                }
                return _ss;
            }
        }


        public void ToStream(BinaryWriter bWrite)
        {
            bWrite.Write(f_DaysToStop);
            bWrite.Write(f_NextServiceDate);
            bWrite.Write(f_LastSetDate);
        }

        public void FromStream(BinaryReader bRead)
        {
             f_DaysToStop = bRead.ReadByte();
             f_NextServiceDate = bRead.ReadUInt16();
             f_LastSetDate = bRead.ReadUInt16();
        }

    }
}
