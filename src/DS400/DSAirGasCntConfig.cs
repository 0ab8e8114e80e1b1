/*
 * Holds one counter block of fourteen bytes: two single bytes, then three 32-bit values, in the
 * order ToStream writes and FromStream reads them. TS400Config keeps two separate instances of it,
 * one filled from air-count replies and one from gas-count replies.
 */
using System.IO;

namespace DS400
{
    class DSAirGasCntConfig
    {
        private byte f_HoseLengthAIR;
        public byte HoseLengthAir
        {
            get { return f_HoseLengthAIR; }
            // A value of 0 is stored as 1; FromStream assigns the field directly, so a 0 received
            // from the device is kept.
            set 
            { 
                f_HoseLengthAIR = value;
                if (f_HoseLengthAIR < 1)
                    f_HoseLengthAIR = 1;
            }
        }
        
        private byte f_FilterState;
        public byte FilterState
        {
            get { return f_FilterState; }
            set { f_FilterState = value; }
        }

        private uint  f_LiveTime;
        public uint LiveTime
        {
            get { return f_LiveTime; }
            set { f_LiveTime = value; }
        }

        private uint  f_count;
        public uint Count
        {
            get { return f_count; }
            set { f_count = value; }
        }

        private uint  f_warning;
        public uint Warning
        {
            get { return f_warning; }
            set { f_warning = value; }
        }


        /// <summary>
        /// Field order here must match FromStream and the device layout; reordering shifts every
        /// later value.
        /// </summary>
        public void ToStream(BinaryWriter bWrite)
        {
            bWrite.Write(f_HoseLengthAIR);
            bWrite.Write(f_FilterState);
            bWrite.Write(f_LiveTime);
            bWrite.Write(f_count);
            bWrite.Write(f_warning);
        }

        public void FromStream(BinaryReader bRead)
        {
             f_HoseLengthAIR = bRead.ReadByte();
             f_FilterState = bRead.ReadByte();
             f_LiveTime = bRead.ReadUInt32();
             f_count = bRead.ReadUInt32();
             f_warning = bRead.ReadUInt32();
        }
    }

    
}
