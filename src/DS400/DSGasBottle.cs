/*
 * Holds one gas bottle definition as a 50-byte block: a 10-byte ID text, hose length, gas count
 * and two unused bytes, followed by six DSGASComponent records of six bytes each. The constructor
 * creates all six components, so the indexer, ClearBottle and both stream methods can use every
 * slot.
 */
using System;
using System.Text;
using System.IO;

namespace DS400
{
    class DSGasBottle
    {
        private const int MaxGasIdLength = 10;
        private byte f_GasCount;
        private byte f_NIU;
        private byte f_NIU1;
        private byte[] f_GasID = new byte[MaxGasIdLength];
        private byte f_BottleHoseLength = 2;

        private const int MaxGasDef = 6;
        private DSGASComponent[] DSGAS = new DSGASComponent[MaxGasDef];

        public DSGasBottle()
        {
            for (int i = 0; i < MaxGasDef; i++)
                 DSGAS[i] = new DSGASComponent();
        }

        public String GasIdStr
        {
            get 
            { 
                 // The last byte is forced to 0 on every read, and the decoded string spans all
                 // ten bytes, zero ones included.
                 f_GasID[MaxGasIdLength - 1] = 0;
                 return Encoding.Default.GetString(f_GasID);
            }
            set
            {
                // Copies at most nine encoded bytes and zero-fills the rest; "-default-" in a
                // single-byte encoding fills exactly bytes 0 to 8, and longer text is cut.
                byte[] _v = Encoding.Default.GetBytes(value);
                for (int i = 0; i < (MaxGasIdLength - 1) ; i++)
                {
                    if (i < _v.Length)
                        f_GasID[i] = _v[i];
                    else
                        f_GasID[i] = 0;
                }
                f_GasID[MaxGasIdLength - 1] = 0;
            }
        }

        public int BottleHoseLength
        {
            get { return f_BottleHoseLength; }
            // The cast keeps only the low byte, so 300 is stored as 44.
            set { f_BottleHoseLength = (byte)value; }
        }


        public int GasCount
        {
            get { return f_GasCount; }
            set 
            {
                // Assigning 0 also resets every component, the hose length to 2 and the ID text;
                // any other value changes only the count.
                if(value == 0)
                    ClearBottle();
                f_GasCount = (byte)value; 
            }
        }

        public DSGASComponent this[int i]
        {
            get  
            {
                // Indexes outside 0 to 5 return null instead of throwing.
                if ((i >= 0) && (i < MaxGasDef))
                     return DSGAS[i]; 
                return null;
            }
        }

        public void ClearBottle()
        {
            for(int i = 0; i < MaxGasDef; i++)
            {
                DSGAS[i].GasTyp = 0;
            }
            f_BottleHoseLength = 2;
            f_GasCount = 0;
            f_NIU = 0;
            f_NIU1 = 0;
            GasIdStr = "-default-";
        }

        public void ToStream(BinaryWriter bWrite)
        {
            bWrite.Write(f_GasID);
            bWrite.Write(f_BottleHoseLength);
            bWrite.Write(f_GasCount);
            bWrite.Write(f_NIU);
            bWrite.Write(f_NIU1);

            for (int i = 0; i < MaxGasDef; i++)
                 DSGAS[i].ToStream(bWrite);
        }

        public void FromStream(BinaryReader bRead)
        {
            // ReadBytes replaces the array with a new one, which is shorter than 10 if the stream
            // ends early; it is padded back to 10 with zeros.
            f_GasID = bRead.ReadBytes(MaxGasIdLength);
            Array.Resize(ref f_GasID, MaxGasIdLength);
            f_BottleHoseLength = bRead.ReadByte();
            f_GasCount = bRead.ReadByte();
            f_NIU = bRead.ReadByte();
            f_NIU1 = bRead.ReadByte();
            for (int i = 0; i < MaxGasDef; i++)
                 DSGAS[i].FromStream(bRead);
        }
    }
}
