using System;

namespace VallaTix
{
    /// <summary>
    /// Modbus RTU CRC16 (reflected polynomial 0xA001, start value 0xFFFF), sent low byte first.
    /// </summary>
    class CheckSum
    {
        /// <summary>
        /// Advances the running CRC by one byte.
        /// </summary>
        public static ushort SumCRC16(byte b, ushort crc)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
            {
                if ((crc & 0x0001) != 0)
                    crc = (ushort)((crc >> 1) ^ 0xA001);
                else
                    crc = (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// CRC of the first Len bytes of Data, from the start value 0xFFFF.
        /// </summary>
        public static ushort CRC16MB(byte[] Data, ushort Len)
        {
            ushort crc = 0xffff;

            for (int i = 0; i < Len; i++)
                crc = SumCRC16(Data[i], crc);

            return crc;
        }
    }
}
