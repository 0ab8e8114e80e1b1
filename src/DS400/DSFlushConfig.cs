/*
 * Holds flush timing bytes and one gas-time selector as a six-byte block sent to and read from the
 * device. The selector byte encodes one of three exclusive choices, 0, 50 or 90, which are exposed
 * through the TNix, T50 and T90 flags.
 */
using System;
using System.IO;

namespace DS400
{
    class DSFlushConfig
    {
        private byte f_BumpTime;
        private byte f_BumpFlush;
        private byte f_ZPFlush;
        private byte f_CALFlush;
        private byte f_Flush;
        private byte f_GasTime;

        public byte BumpTime
        {
            get { return f_BumpTime; }
            set { f_BumpTime = value; }
        }

        public byte BumpFlush
        {
            get { return f_BumpFlush; }
            set { f_BumpFlush = value; }
        }

        public byte ZPFlush
        {
            get { return f_ZPFlush; }
            set { f_ZPFlush = value; }
        }

        public byte CALFlush
        {
            get { return f_CALFlush; }
            set { f_CALFlush = value; }
        }
        
        public byte Flush
        {
            get { return f_Flush; }
            set { f_Flush = value; }
        }

        /// <summary>
        /// The getter rewrites any stored value other than 50 or 90 to 0 before testing, so reading
        /// it normalizes a byte loaded by FromStream; setting false leaves the byte as it was.
        /// </summary>
        public bool TNix
        {
            get 
            {
                if (f_GasTime != 50 && f_GasTime != 90)
                    f_GasTime = 0;
                return f_GasTime == 0;
            }
            set
            {
                if (value)
                    f_GasTime = 0;
            }
        }

        public bool T50
        {
            get {return f_GasTime == 50;}
            // Assigning either value first clears the byte, so setting T50 to false also clears a
            // selected 90, and setting it to true replaces any other choice.
            set
            {
                f_GasTime = 0;
                if (value)
                    f_GasTime = 50;
            }
        }

        public bool T90
        {
            get { return f_GasTime == 90; }
            set
            {
                f_GasTime = 0;
                if (value)
                    f_GasTime = 90;
            }
        }


        public void ToStream(BinaryWriter bWrite)
        {
            bWrite.Write(f_BumpTime);
            bWrite.Write(f_BumpFlush);
            bWrite.Write(f_ZPFlush);
            bWrite.Write(f_CALFlush);
            bWrite.Write(f_Flush);
            bWrite.Write(f_GasTime);
        }

        public void FromStream(BinaryReader bRead)
        {
            // If the stream ends part way, the exception is rethrown, and fields read before it
            // keep their new values.
            try
            {
                 f_BumpTime = bRead.ReadByte();
                 f_BumpFlush = bRead.ReadByte();
                 f_ZPFlush = bRead.ReadByte();
                 f_CALFlush = bRead.ReadByte();
                 f_Flush = bRead.ReadByte();
                 f_GasTime = bRead.ReadByte();
            }
            catch (Exception )
            {	
                 throw;
            }
        }
    }
}
