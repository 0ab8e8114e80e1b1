/*
 * Event data carrying three bytes, ID, CM and SubCm, set by the constructor and writable
 * afterwards through the properties; the class does nothing with them itself.
 */
using System;

namespace DS400
{
    public class DvEvtArgs : EventArgs

    {
        private byte f_ID;
                      
        private byte f_CM;
        
        private byte f_SubCm;


        public DvEvtArgs(byte AID, byte ACM, byte ASubcm) 
        {
            f_ID = AID;
            f_CM = ACM;
            f_SubCm = ASubcm;
        }


        public byte ID { get { return f_ID; } set { f_ID = value; } }
        public byte CM { get { return f_CM; } set { f_CM = value; } }
        public byte SubCm { get { return f_SubCm; } set { f_SubCm = value; } }
    }
}
