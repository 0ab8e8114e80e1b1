using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Microsoft.Win32;

namespace Device
{
    /// <summary>
    /// Stand-in for the docking station (the device) at the far end of the serial line: a Modbus
    /// RTU slave with address 1 that keeps one setting block per pair of 0x48 subcommands (write
    /// code even, read code one more), stores a write of the block's size and answers every
    /// request for a known block with that block. Arguments: its end of the line, the PC's end,
    /// and an optional memory file (one line a block: read code, then the bytes in hex).
    /// </summary>
    class Program
    {
        const byte Address = 1;
        const byte Function = 0x48;

        /// <summary>
        /// Block sizes by read code, as the PC's setting classes write and read them.
        /// </summary>
        static readonly Dictionary<byte, int> BlockSize = new Dictionary<byte, int>
        {
            { 3, 23 }, { 5, 50 }, { 7, 14 }, { 9, 4 }, { 13, 11 },
            { 15, 6 }, { 19, 14 }, { 23, 29 }, { 27, 8 }, { 35, 5 }
        };

        static Dictionary<byte, byte[]> Memory = new Dictionary<byte, byte[]>();

        static int Main(string[] args)
        {
            foreach (KeyValuePair<byte, int> b in BlockSize)
                Memory[b.Key] = new byte[b.Value];
            if (args.Length > 2)
                LoadMemory(args[2]);

            SerialPort port = new SerialPort(args[0], 19200, Parity.Even, 8, StopBits.One);
            port.DtrEnable = true;
            port.RtsEnable = true;
            port.Open();

            // The adapter's driver registers the PC's end of the line, as it does on Windows.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(
                @"SYSTEM\CurrentControlSet\ENUM\FTDIBUS\VID_0403+PID_D18B+DS400SIM\0000\Device Parameters"))
            {
                key.SetValue("PortName", args[1]);
            }
            Console.WriteLine("ready");

            List<byte> request = new List<byte>();
            Stopwatch quiet = Stopwatch.StartNew();
            while (true)
            {
                if (port.BytesToRead > 0)
                {
                    byte[] buffer = new byte[port.BytesToRead];
                    int n = port.Read(buffer, 0, buffer.Length);
                    for (int i = 0; i < n; i++)
                        request.Add(buffer[i]);
                    quiet.Restart();
                }
                else if (request.Count > 0 && quiet.ElapsedMilliseconds >= 20)
                {
                    byte[] reply = Answer(request.ToArray());
                    request.Clear();
                    if (reply != null)
                        port.Write(reply, 0, reply.Length);
                }
                else
                    Thread.Sleep(2);
            }
        }

        static void LoadMemory(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;
                byte[] block = new byte[parts.Length - 1];
                for (int i = 0; i < block.Length; i++)
                    block[i] = Convert.ToByte(parts[i + 1], 16);
                Memory[Convert.ToByte(parts[0])] = block;
            }
        }

        /// <summary>
        /// The reply to one request, or null for a frame to ignore (bad CRC, other address).
        /// </summary>
        static byte[] Answer(byte[] rq)
        {
            if (rq.Length < 4 || rq[0] != Address)
                return null;
            int crc = Crc(rq, rq.Length - 2);
            if (rq[rq.Length - 2] != (byte)crc || rq[rq.Length - 1] != (byte)(crc >> 8))
                return null;

            List<byte> reply = new List<byte> { Address };
            byte sub = rq[2];
            byte readCode = (byte)(sub | 1);
            if (rq[1] == Function && Memory.ContainsKey(readCode) && (sub == readCode || readCode != 23))
            {
                byte[] block = Memory[readCode];
                int dataLength = rq.Length - 5;
                if (sub != readCode && dataLength == block.Length)
                    Array.Copy(rq, 3, block, 0, dataLength);
                reply.Add(Function);
                reply.Add(sub);
                reply.AddRange(block);
            }
            else
            {
                reply.Add((byte)(rq[1] | 0x80));
                reply.Add(1);
            }
            crc = Crc(reply.ToArray(), reply.Count);
            reply.Add((byte)crc);
            reply.Add((byte)(crc >> 8));
            return reply.ToArray();
        }

        /// <summary>
        /// Modbus RTU CRC16 of the first count bytes.
        /// </summary>
        static int Crc(byte[] data, int count)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }
    }
}
