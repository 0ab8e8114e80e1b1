/*
 * Holds device option flags as an eight-byte block: a time-flag byte, two unsigned 16-bit day
 * intervals and three flag bytes. Each boolean property owns one bit. Its setter clears just that
 * bit with an inverted mask and then sets it again if needed, so properties never disturb each
 * other's bits.
 */
using System.IO;

namespace DS400
{
    class FlagConfig
    {
        /// <summary>
        /// Byte 1 and the unused bits of bytes 0 and 2 have no property, so their received values
        /// are sent back unchanged by ToStream.
        /// </summary>
        private byte[] f_Flags = new byte[3];
        private byte f_TimeFlag;
        private ushort f_deltaBumpDay;
        private ushort f_deltaCalDay;

        public bool ActivateBumpAlarm
        {
            get { return (f_TimeFlag & 1) == 1; }
            set
            {
                // Mask 254 keeps every bit except 1, so only this flag changes; for example, 0x03
                // with the flag set false becomes 0x02.
                f_TimeFlag &= 254;
                if (value)
                    f_TimeFlag |= 1;
            }
        }

        public bool BumpAlarmOff
        {
            get { return (f_TimeFlag & 2) == 2; }
            set
            {
                f_TimeFlag &= 253;
                if (value)
                    f_TimeFlag |= 2;
            }
        }


        public bool CalwithDayCode
        {
            get { return (f_Flags[0]  & 1) == 1; }
            set
            {
                f_Flags[0] &= 254;
                if (value)
                    f_Flags[0] |= 1;
            }
        }

        public bool ClearServiceState 
        {
            get { return (f_Flags[0]  & 2) == 2; }
            set
            {
                f_Flags[0] &= 253;
                if (value)
                    f_Flags[0] |= 2;
            }
        }

        public bool OnlyZpt
        {
            get { return (f_Flags[0] & 8) == 8; }
            set
            {
                f_Flags[0] &= 247;
                if (value)
                    f_Flags[0] |= 8;
            }
        }

        public bool TimeToDevice
        {
            get { return (f_Flags[0] & 16) == 16; }
            set
            {
                f_Flags[0] &= 239;
                if (value)
                    f_Flags[0] |= 16;
            }
        }

        public bool TurnOffDevice
        {
            get { return (f_Flags[0] & 32) == 32; }
            set
            {
                f_Flags[0] &= 223;
                if (value)
                    f_Flags[0] |= 32;
            }
        }

        public bool TestwithoutSD
        {
            get { return (f_Flags[2] & 1) == 1; }
            set
            {
                f_Flags[2] &= 254;
                if (value)
                    f_Flags[2] |= 1;
            }
        }

        public ushort DeltaBumpDays
        {
            get { return f_deltaBumpDay; }
            set { f_deltaBumpDay = value; }
        }

        public ushort DeltaCalDays
        {
            get { return f_deltaCalDay; }
            set { f_deltaCalDay = value; }
        }




        /// <summary>
        /// Writes the time flag and day counts before the three flag bytes, which is not the
        /// declaration order; FromStream must keep this same order.
        /// </summary>
        public void ToStream(BinaryWriter bWrite)
        {
            bWrite.Write(f_TimeFlag);
            bWrite.Write(f_deltaBumpDay);
            bWrite.Write(f_deltaCalDay);
            bWrite.Write(f_Flags);
        }

        public void FromStream(BinaryReader bRead)
        {
            f_TimeFlag = bRead.ReadByte();
            f_deltaBumpDay = bRead.ReadUInt16();
            f_deltaCalDay = bRead.ReadUInt16();
            f_Flags = bRead.ReadBytes(3);
            // ReadBytes returns fewer bytes at the end of the stream, so the array is padded back
            // to three, which keeps the bit properties in range.
            System.Array.Resize(ref f_Flags, 3);
        }
    }
}
