/*
 * Keeps a fixed table of gas names paired with one-byte numbers and translates between them.
 * GasList fills the table once in its constructor. The lookups search it linearly, by exact
 * case-sensitive name or by number, and report a miss as 0, an empty string or -1. The numbers in
 * the table are all distinct, so a number lookup has at most one match.
 */
using System;
using System.Collections.Generic;

namespace DS400
{
    /// <summary>
    /// One table row; the table gives TalneZoGasunit, Flags and inuse zero or false in every row,
    /// so only GasType and TalneZoGasno carry distinct values.
    /// </summary>
    class Gasdef
    {
        public string GasType
        {
            set;
            get;
        }

        public byte TalneZoGasno
        {
            set;
            get;
        }

        public byte TalneZoGasunit
        {
            set;
            get;
        }

        public byte Flags
        {
            set;
            get;
        }

        public bool inuse
        {
            set;
            get;
        }
    }

    class GasList
    {
        /// <summary>
        /// Order matters because GetGasListIDX and the indexer expose positions: the placeholder is
        /// index 0 and CH4 is index 1.
        /// </summary>
        List<Gasdef> AGasList;

        public GasList()
        {
            // Entry 0 is the no-gas placeholder with number 0, so an unknown name maps back to it
            // through GetTalneZoNo.
            AGasList = new List<Gasdef>()
            {
                new Gasdef{GasType = "-- none --", TalneZoGasno = 0 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "CH4", TalneZoGasno = 59 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "C3H8", TalneZoGasno = 81 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "C4H10", TalneZoGasno = 15 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "C5H12", TalneZoGasno = 76 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "Acetylen", TalneZoGasno = 3 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "H2S", TalneZoGasno = 92 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "H2", TalneZoGasno = 104 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "CO", TalneZoGasno = 56 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "CO2", TalneZoGasno = 55 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "O2", TalneZoGasno = 89 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "N2", TalneZoGasno = 144 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "SO2", TalneZoGasno = 90 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "i-Butylen", TalneZoGasno = 22 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "NO2", TalneZoGasno = 94 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "NO", TalneZoGasno = 95 , TalneZoGasunit = 0, Flags = 0, inuse = false},
                new Gasdef{GasType = "VOC", TalneZoGasno = 149 , TalneZoGasunit = 0, Flags = 0, inuse = false}
            };
      
        }

        public byte GetTalneZoNo(string aType)
        {
            Gasdef found = AGasList.Find(delegate(Gasdef typ) { return typ.GasType == aType; });
           if (found == null) return 0;
            return found.TalneZoGasno;
        }

        public string GetGasStr(byte aGasno)
        {
            // Number 0 finds the placeholder and returns its text, while a number found in no row
            // returns an empty string.
            Gasdef found = AGasList.Find(delegate(Gasdef no) { return no.TalneZoGasno == aGasno; });
            if (found == null) return "";
            return found.GasType;
        }

        public int GetGasListIDX(byte aGasno)
        {
            // Returns the row position, so 59 gives 1; FindIndex returns -1 when no row has the
            // number.
            return AGasList.FindIndex(delegate(Gasdef AGasdef) { return AGasdef.TalneZoGasno == aGasno; });
        }

        public int GasListCount { get { return AGasList.Count; } }

        /// <summary>
        /// Returns the stored row object itself, so changes made through it persist in the table.
        /// </summary>
        public Gasdef this [int i]
        {
            get 
            {
                // Out-of-range indexes return null instead of throwing, so callers must check for
                // null.
                if (i > (AGasList.Count-1)) return null;
                if (i < 0) return null;

                return AGasList[i];
            }
        }
    }
}
