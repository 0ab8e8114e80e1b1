/*
 * Holds flow settings exchanged with the device as an 11-byte block: a leading unused byte, four
 * unsigned 16-bit values and two single bytes. ToStream writes them and FromStream reads them back
 * in the same order.
 */
using System.IO;

namespace DS400
{
    class DSFlowConfig
    {
        /// <summary>
        /// Has no property; it only keeps the leading byte of the layout in place.
        /// </summary>
        private byte f_NIU;

        private ushort f_PWMMax;
        public ushort PWMMax
        {
            get { return f_PWMMax; }
            set { f_PWMMax = value; }
        }


        private ushort f_PWMStart;
        public ushort PWMStart
        {
            get { return f_PWMStart; }
            set { f_PWMStart = value; }
        }


        private ushort f_desired;
        public ushort desired
        {
            get { return f_desired; }
            set { f_desired = value; }
        }


        private ushort f_FlowTimer;
        public ushort FlowTimer
        {
            get { return f_FlowTimer; }
            set { f_FlowTimer = value; }
        }


        private byte f_MaxDelta;
        public byte MaxDelta
        {
            get { return f_MaxDelta; }
            set { f_MaxDelta = value; }
        }


        private byte f_MaxError;
        public byte MaxError
        {
            get { return f_MaxError; }
            set { f_MaxError = value; }
        }


        public void ToStream(BinaryWriter bWrite)
        {
            // The leading byte is always sent as zero, whatever FromStream last read into it.
            f_NIU = 0;
            bWrite.Write(f_NIU);
            bWrite.Write(f_PWMMax);
            bWrite.Write(f_PWMStart);
            bWrite.Write(f_desired);
            bWrite.Write(f_FlowTimer);
            bWrite.Write(f_MaxDelta);
            bWrite.Write(f_MaxError);
        }

        /// <summary>
        /// No range checks are applied on read, so the properties return exactly what the device
        /// sent.
        /// </summary>
        public void FromStream(BinaryReader bRead)
        {
             f_NIU = bRead.ReadByte();
             f_PWMMax = bRead.ReadUInt16();
             f_PWMStart = bRead.ReadUInt16();
             f_desired = bRead.ReadUInt16();
             f_FlowTimer = bRead.ReadUInt16();
             f_MaxDelta = bRead.ReadByte();
             f_MaxError = bRead.ReadByte();
        }
    }
}
