/*
 * Holds one device configuration record and copies it field by field to and from a binary stream.
 * Both directions use the same field order. FromStream reads one, two, one, four, four and one
 * bytes, then ten name bytes. The string, char and DateTime properties convert to and from the raw
 * fields, with dates going through Sek1980.
 */
using System;
using System.Text;

namespace DS400
{
    class DSConfig
    {
        private const int DSNameLength = 10;
        
        private byte f_MemVer;

        private UInt16 f_SVer;

        private byte f_ID;

        private UInt32 f_Serialno;

        private UInt32 f_Prd_Date;

        private byte f_HVer;

        private byte[] f_DSName = new byte[DSNameLength];

        public byte MemVer { get { return f_MemVer; } }

        public UInt16 SVer { get { return f_SVer; } }

        /// <summary>
        /// Splits the stored number into whole and hundredths parts, so 123 shows as "1.23" and
        /// 1005 as "10.05".
        /// </summary>
        public string SVer_Str { get { return string.Format("{0:#0}.{1:00}", SVer / 100, SVer % 100); } }

        public byte ID { get { return f_ID; } set { f_ID = value; } }

        public UInt32 Serialno { get { return f_Serialno; } set { f_Serialno = value; } }

        public string Serialno_Str 
        { 
            get { return string.Format("{0:00000000}", f_Serialno);  }
            // Convert.ToUInt32 throws on text that is not a whole number in the UInt32 range, and
            // the field then stays unchanged.
            set { f_Serialno = Convert.ToUInt32(value); }
        }

        public UInt32 Prd_Date { get { return f_Prd_Date; } set { f_Prd_Date = value; } }

        public DateTime Prd_Date_WIN 
        {
            get { return VallaTix.Sek1980.ToDateTime(f_Prd_Date); }
            set { f_Prd_Date = VallaTix.Sek1980.ToSek(value); }
       }

        /// <summary>
        /// Convert.ToByte throws for a char above 255, so only single-byte characters can be
        /// stored.
        /// </summary>
        public char HVer { get { return Convert.ToChar(f_HVer); } set { f_HVer = Convert.ToByte(value); } }

        public string DSName
        {
            get 
            {
                // Forces the last byte to zero before decoding all ten bytes, so a name loaded by
                // FromStream gets the same final zero that the setter writes.
                f_DSName[DSNameLength-1] = 0;
                return Encoding.Default.GetString(f_DSName); 
            }
            set
            {
                byte[] tmpDSName = Encoding.Default.GetBytes(value);

                // Copies at most nine encoded bytes and zero-fills the rest. A three-byte name
                // fills indices 0–2 and leaves zeros in 3–9, and a longer one is cut to nine
                // bytes.
                for (int i = 0; i < DSNameLength-1; i++)
                {
                    if (i >= tmpDSName.Length) f_DSName[i] = 0;
                    else f_DSName[i] = tmpDSName[i];
                }
                f_DSName[DSNameLength - 1] = 0;
            }
        }

        public void ToStream(System.IO.BinaryWriter bWrite)
        {
            bWrite.Write(MemVer);
            bWrite.Write(SVer);
            bWrite.Write(ID);
            bWrite.Write(Serialno);
            bWrite.Write(Prd_Date);
            bWrite.Write(HVer);
            bWrite.Write(f_DSName);
        }

        public void FromStream(System.IO.BinaryReader bRead)
        {
            f_MemVer = bRead.ReadByte();
            f_SVer = bRead.ReadUInt16();
            f_ID = bRead.ReadByte();
            f_Serialno = bRead.ReadUInt32();
            f_Prd_Date = bRead.ReadUInt32();
            f_HVer = bRead.ReadByte();
            // ReadBytes can return fewer than ten bytes at stream end; the name is padded back to
            // ten with zeros.
            f_DSName = bRead.ReadBytes(DSNameLength);
            Array.Resize(ref f_DSName, DSNameLength);
        }
    }
}
