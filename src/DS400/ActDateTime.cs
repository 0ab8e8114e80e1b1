/*
 * Holds a device timestamp as one 32-bit value, sent and read as four little-endian bytes, and
 * converts it to and from DateTime through Sek1980.
 */
using System;
using System.IO;
using VallaTix;

namespace DS400
{
    class ActDateTime
    {
        private uint f_Time;

        public void ToStream(BinaryWriter bWrite)
        {
            bWrite.Write(f_Time);
        }

        public void FromStream(BinaryReader bRead)
        {
            f_Time = bRead.ReadUInt32();
        }

        public DateTime ActTime
        {
            get { return Sek1980.ToDateTime(f_Time); }
            set { f_Time = Sek1980.ToSek(value);}
        }
    }
}
