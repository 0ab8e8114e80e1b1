/*
 * Decodes a block of device state, 29 bytes in all, into flags and raw readings; it has no
 * ToStream, because the block is only parsed. Single-byte states become booleans that are true for
 * any non-zero byte. SD card details are masked by the card-detect bit, and the flow state code is
 * mapped to text.
 */
using System;
using System.IO;

namespace DS400
{
    class DSDebugInfo
    {
        private byte  f_Valve;
        private byte  f_Charge400;
        private byte f_ChargePump;
        private byte f_D13Green;
        private byte f_D13Red;
        private byte f_Pump;
        private byte f_OptSen;
        private byte f_PreSen;
        private short f_MicVal;
        private short f_Pre1Val;
        private short f_Pre2Val;
        private short f_UBVal;
        private byte f_SDFlags;
        private uint f_SDSectors;
        private short f_FlowState;
        private short f_FlowValue;
        private short f_FlowErrors;
        private short f_FlowPWM;

        /// <summary>
        /// Layout: eight status bytes, four 16-bit readings, the SD flag byte, a 32-bit sector
        /// count, then four 16-bit flow values; reads must stay in this order.
        /// </summary>
        public void FromStream(BinaryReader bRead)
        {
             f_Valve = bRead.ReadByte();
             f_Charge400 = bRead.ReadByte();
             f_ChargePump = bRead.ReadByte();
             f_D13Green = bRead.ReadByte();
             f_D13Red = bRead.ReadByte();
             f_Pump = bRead.ReadByte();
             f_OptSen = bRead.ReadByte();
             f_PreSen = bRead.ReadByte();
             f_MicVal = bRead.ReadInt16();
             f_Pre1Val = bRead.ReadInt16();
             f_Pre2Val = bRead.ReadInt16();
             f_UBVal = bRead.ReadInt16();
             f_SDFlags = bRead.ReadByte();
             f_SDSectors = bRead.ReadUInt32();
             f_FlowState = bRead.ReadInt16();
             f_FlowValue = bRead.ReadInt16();
             f_FlowErrors = bRead.ReadInt16();
             f_FlowPWM = bRead.ReadInt16();
        }

        public bool ValveState
        {
            get { return !(f_Valve == 0); }
        }

        public bool Charge400State
        {
            get { return !(f_Charge400 == 0); }
        }

        public bool ChargePumpState
        {
            get { return !(f_ChargePump == 0); }
        }

        public bool ChargeState
        {
            // Uses the non-short-circuit | on two bools, so both getters run; the result is true
            // when either charge byte is non-zero.
            get { return (Charge400State | ChargePumpState); }
        }

        public bool D13Green
        {
            get { return !(f_D13Green == 0); }
        }

        public bool D13Red
        {
            get { return !(f_D13Red == 0); }
        }

        public bool Pump
        {
            get { return !(f_Pump == 0); }
        }

        public bool OptSen
        {
            get { return !(f_OptSen == 0); }
        }

        public bool PressureSen
        {
            get { return !(f_PreSen == 0); }
        }

        public Int16 MicValue
        {
            get { return f_MicVal; }
        }

        public Int16 PREVal2wire
        {
            get { return (f_Pre2Val); }
        }

        public Int16 PREVal1wire
        {
            get { return (f_Pre1Val); }
        }

        public Int16 UBValue
        {
            get { return (f_UBVal); }
        }

        /// <summary>
        /// A card counts as present when bit 0x80 is clear, so a flag byte of 0x80 reads as no
        /// card; the other SD properties below all AND their bit with this.
        /// </summary>
        public bool SDDetect
        {
            get { return !((f_SDFlags & 0x80) == 0x80); }
        }

        
        public bool SDWriteProtect
        {
            get { return ((f_SDFlags & 0x40) == 0x40) & SDDetect; }
        }

        /// <summary>
        /// Inverted like SDDetect: true when bit 0x20 is clear and a card is present; for example,
        /// flags 0x10 make both SDCRC7 and SDFAT32 true.
        /// </summary>
        public bool SDCRC7
        {
            get { return !((f_SDFlags & 0x20) == 0x20) & SDDetect; }
        }

        public bool SDFAT32
        {
            get { return ((f_SDFlags & 0x10) == 0x10) & SDDetect; }
        }

        public bool SDFAT16
        {
            get { return ((f_SDFlags & 0x08) == 0x08) & SDDetect; }
        }

        public bool SDFAT12
        {
            get { return ((f_SDFlags & 0x04) == 0x04) & SDDetect; }
        }

        /// <summary>
        /// Reports 0 instead of the received count whenever SDDetect is false.
        /// </summary>
        public uint SDSectors
        {
            get 
            {
                if (SDDetect)
                    return f_SDSectors;
                return 0;
            }
        }

        public string FlowState
        { 
            get
            {
                // Codes 0 to 3 map to text; any other code, including negative ones, yields a
                // single space rather than an empty string or an exception.
                switch (f_FlowState)
                {
                        case 0: return "OFF";
                        case 1: return "ON";
                        case 2: return "ERROR";
                        case 3: return "INIT";
                        default: return " ";
                }
            }
        }

        public Int16 FlowValue
        { 
            get{ return f_FlowValue;}
        }

        public Int16 FlowErrors
        {
            get { return f_FlowErrors; }
        }
        
        public Int16 FlowPWM
        {
            get { return f_FlowPWM; }
        }

    }
}
