/*
 * Wraps one serial port that every instance shares through a static field, so constructing a new
 * instance closes any port an earlier one had open. Callers open it with DoOpen or the
 * parameterized constructor, then poll rxReady and read single bytes through GetByte, or send with
 * SendBuffer. FillPortList does not touch the port: it builds a list of port names from the system
 * ports and the registry, with a matching adapter port and the last used port moved to the front.
 */
using System.IO.Ports;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Collections.Generic;

namespace VallaTix
{
    public class SerialCom
    {
        const string FTDIPortKey = @"SYSTEM\CurrentControlSet\ENUM\FTDIBUS";
        /// <summary>
        /// Shared by all instances and created by the first constructor call.
        /// </summary>
        static SerialPort MyPort;
        /// <summary>
        /// FillPortList picks one entry by index and compares it, ignoring case, with the start of
        /// each subkey name under FTDIPortKey.
        /// </summary>
        static string[] USBName = { "VID_0403+PID_D18B+",
                                    "VID_0403+PID_D18A+",
                                    "VID_0403+PID_D189+",
                                    "VID_0403+PID_D188+"};
        public enum USBIDNo : byte
        {
            GfGRS485,
            TalneZo1wCom,
            TalneZo2wCom,
            GfGIRCom
        };

        /// <summary>
        /// Reuses the existing port but leaves it closed, so DoOpen must be called before any I/O.
        /// </summary>
        public SerialCom()
        {
            if (MyPort == null)
                MyPort = new SerialPort();
            else
                if (MyPort.IsOpen)
                    MyPort.Close();
        }

        public SerialCom(string PN, int BR, int DB, StopBits SB, Parity PR, Handshake HS)
        {
            if (MyPort == null)
                MyPort = new SerialPort();

            if (MyPort.IsOpen)
                MyPort.Close();

            DoOpen(PN, BR, DB, SB, PR, HS);
        }

        /// <summary>
        /// All line settings are applied before Open. Both buffers are emptied right after opening,
        /// so bytes queued before the call are neither read nor sent. Exceptions from Open reach
        /// the caller unchanged.
        /// </summary>
        public void DoOpen(string PN, int BR, int DB, StopBits SB, Parity PR, Handshake HS)
        {
            MyPort.BaudRate = BR;
            MyPort.DataBits = DB;
            MyPort.StopBits = SB;
            MyPort.Parity = PR;
            MyPort.Handshake = HS;
            MyPort.RtsEnable = true;
            MyPort.DtrEnable = true;
            MyPort.Encoding = System.Text.Encoding.Default;

            MyPort.PortName = PN;
            try
            {
                MyPort.Open();
                MyPort.DiscardOutBuffer();
                MyPort.DiscardInBuffer();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public bool IsOpen
        {
            get { return (MyPort != null && MyPort.IsOpen); }
        }

        public bool rxReady
        {
            get { return MyPort != null && MyPort.IsOpen && (0 < MyPort.BytesToRead); }
        }

        /// <summary>
        /// Returns 0 both for a received zero byte and when nothing is waiting, so check rxReady
        /// first to tell the two apart.
        /// </summary>
        public byte GetByte
        {
            get
            {
                if (MyPort != null && MyPort.IsOpen && MyPort.BytesToRead > 0)
                    return (byte)MyPort.ReadByte();
                return 0;
            }
        }

        /// <summary>
        /// No must be a valid index into USBName. The list is sorted because BinarySearch needs
        /// ordered input. Example: ports COM1, COM3 and COM7, adapter port COM7 and LastPort COM3
        /// give COM3, COM7, COM1.
        /// </summary>
        public static string[] FillPortList(byte No, string LastPort)
        {
            List<string> portlist = new List<string>();
            string fport = "";
            portlist.AddRange(SerialPort.GetPortNames());
            portlist.Sort();

            #region FTDI port search
            RegistryKey RootKey = Registry.LocalMachine;
            RegistryKey SubKey = RootKey.OpenSubKey(FTDIPortKey);
            if (SubKey != null)
            {
                if (SubKey.SubKeyCount > 0)
                {
                    string PSUStr = USBName[No].ToLower();
                    string[] Port = SubKey.GetSubKeyNames();
                    string str;
                    foreach (string s in Port)
                    {
                        // If several subkeys match, the PortName of the last match is kept.
                        str = s.Substring(0, PSUStr.Length).ToLower();
                        if (PSUStr == str)
                        {
                            RegistryKey SubKey2 = SubKey.OpenSubKey(s);
                            RegistryKey SubKey3 = SubKey2.OpenSubKey(@"0000\Device Parameters");
                            fport = (string)SubKey3.GetValue("PortName");
                            SubKey3.Close();
                            SubKey2.Close();
                        }
                    }
                }
                SubKey.Close();
            }
            #endregion
            // fport stays empty when no subkey matched, so the sorted order is left as it is.
            if (fport.Length > 0)
            {
                int rpi = portlist.BinarySearch(fport);
                if (rpi >= 0)
                {
                    portlist.RemoveAt(rpi);
                    portlist.Insert(0, fport);
                }
            }
            // This runs after the adapter port is moved, so the last used port ends up first and
            // the adapter port second. The list is no longer fully sorted here, so it is searched
            // in order.
            if (LastPort.Length > 0)
            {
                int rpi = portlist.IndexOf(LastPort);
                if (rpi >= 0)
                {
                    portlist.RemoveAt(rpi);
                    portlist.Insert(0, LastPort);
                }
            }
            return portlist.ToArray();

        }

        /// <summary>
        /// Returns true without doing anything when the port is already closed or was never
        /// created.
        /// </summary>
        public bool PortClose()
        {
            if (MyPort != null && MyPort.IsOpen)
            {
                try
                {
                    MyPort.Close();
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the first Len bytes of tx, then waits until the output queue is empty. While
        /// waiting it pumps the UI message loop, so the forms keep responding.
        /// </summary>
        public void SendBuffer(byte[] tx, int Len)
        {
            try
            {
                MyPort.Write(tx, 0, Len);
                while (MyPort.BytesToWrite > 0)
                    Application.DoEvents();
            }

            catch (System.Exception)
            {
                throw;
            }

        }

    }

}
