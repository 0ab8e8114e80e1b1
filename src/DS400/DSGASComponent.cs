/*
 * Describes one gas entry as a six-byte record: type, unit, pot byte, a 16-bit value and a flag
 * byte, in the order ToStream and FromStream use. A type or unit of 0 marks the entry as empty,
 * and the property setters then clear the other fields. The three low flag bits are exposed as
 * booleans.
 */
using System;
using System.IO;

namespace DS400
{
    class DSGASComponent
    {
        private byte f_GasTyp;
        public byte GasTyp
        {
            get { return f_GasTyp; }
            // Setting 0 zeroes unit, pot, value and flags, while other types leave them untouched;
            // FromStream bypasses this, so a stored type of 0 may carry non-zero fields.
            set 
            { 
                f_GasTyp = value;
                if (f_GasTyp == 0)
                {
                     f_GasUnit = 0;
                     f_pot = 0;
                     f_value = 0;
                     f_GasFlags = 0;
                }
            }
        }

        GasList gaslist = new GasList();
        /// <summary>
        /// Converts between the stored type code and a GasList position through GetGasListIDX and
        /// the indexed entry's TalneZoGasno; the setter goes through GasTyp, so an entry whose code
        /// is 0 empties the component.
        /// </summary>
        public int GasListIDX
        {
            get { return gaslist.GetGasListIDX(this.GasTyp);}
            set { this.GasTyp = gaslist[value].TalneZoGasno;}
        }

        private byte f_GasUnit; 
        public byte GasUnit
        {
            get { return f_GasUnit; }
            set 
            { 
                f_GasUnit = value;
                if(f_GasUnit == 0)
                    GasTyp = 0;
            }
        }

        private sbyte f_pot;
        public sbyte GasPot
        {
            get { return f_pot; }
            set { f_pot = value; }
        }

        private Int16 f_value;
        public Int16 GasValue
        {
            get { return f_value; }
            set { f_value = value; }
        }

        public String GasValueStr
        {
            // Hands the raw value and pot to VallaTix.ValPot and returns its StrOrg text.
            get 
            {
                VallaTix.ValPot.IntVal = f_value;
                VallaTix.ValPot.pot = f_pot;
                return VallaTix.ValPot.StrOrg;
            }
        }


        private byte f_GasFlags;
        public byte GasFlags
        {
            get { return f_GasFlags; }
            set { f_GasFlags = value; }
        }

        public bool GasBump
        {
            get { return (f_GasFlags & 0x01) == 0x01; }
            // Mask 254 clears only bit 0x01 before it is optionally set, so the other flag bits
            // stay as they were; GasCal and GasZpt do the same for bits 0x02 and 0x04.
            set
            {
                f_GasFlags &= 254;
                if (value)
                    f_GasFlags |= 0x01;
            }
        }

        public bool GasCal
        {
            get { return (f_GasFlags & 0x02) == 0x02; }
            set
            {
                f_GasFlags &= 253;
                if (value)
                    f_GasFlags |= 0x02;
            }
        }

        public bool GasZpt
        {
            get { return (f_GasFlags & 0x04) == 0x04; }
            set
            {
                f_GasFlags &= 251;
                if (value)
                    f_GasFlags |= 0x04;
            }
        }

        public void ToStream(BinaryWriter bWrite)
        {
            bWrite.Write(f_GasTyp);
            bWrite.Write(f_GasUnit);
            bWrite.Write(f_pot);
            bWrite.Write(f_value);
            bWrite.Write(f_GasFlags);
        }

        public void FromStream(BinaryReader bRead)
        {
            f_GasTyp = bRead.ReadByte();
            f_GasUnit = bRead.ReadByte();
            f_pot = bRead.ReadSByte();
            f_value = bRead.ReadInt16();
            f_GasFlags = bRead.ReadByte();
        }
    }
}
