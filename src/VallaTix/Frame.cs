using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Timers;
using System.Windows.Forms;

#pragma warning disable 0162, 0219, 0414, 1591

namespace VallaTix
{
    /// <summary>
    /// GeneralFrame is the base where all protocols are afterwards build
    /// </summary>
    /// <remarks>The idea is, to get a sort of general frame structure, which can be later used for
    /// different protocols.
    /// </remarks>
    public class GeneralFrame
    {
        private int             RXByteCount;

        private ushort          RXIndex;

        private MemoryStream    fReadDataStream;
        private MemoryStream    fWriteDataStream;

        private BinaryWriter    fTxWriter;
        private BinaryReader    fRxReader;

        /// <summary>
        /// Both buffers start empty with capacity MaxFrameSize; the constructor taking a size sets
        /// MaxFrameSize before this runs.
        /// </summary>
        private void InitFrame()
        {
            this.RXByteCount = 0;
            this.RXIndex = 0;

            fReadDataStream = new MemoryStream(MaxFrameSize);
            fReadDataStream.Seek(0, SeekOrigin.Begin);
            fReadDataStream.SetLength(0);
            fRxReader = new BinaryReader(fReadDataStream, Encoding.Default);

            fWriteDataStream = new MemoryStream(MaxFrameSize);
            fWriteDataStream.Seek(0, SeekOrigin.Begin);
            fWriteDataStream.SetLength(0);
            fTxWriter = new BinaryWriter(fWriteDataStream, Encoding.Default);
        }

        int MaxFrameSize=512;
     /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="MaxFrameSize">Maximum Size of the buffer. Depends on the maximum size of the Frame</param>
        public GeneralFrame(int MaxFrameSize)
        {
            this.MaxFrameSize = MaxFrameSize;
            InitFrame();
        }

        /// <summary>
        /// Standard Constructor
        /// </summary>
        public GeneralFrame()
        {
            InitFrame();
        }

        /// <summary>
        /// Destructor releases the Memory Streams and Binary Readers / Writers
        /// </summary>
        ~GeneralFrame()
        {
            fRxReader.Dispose();
            
            fTxWriter.Dispose();
        }


        /// <summary>
        /// a byte will be written to the receive buffer
        /// </summary>
        /// <param name="b">Byte which will get into the Buffer</param>
        /// <remarks>CheckSum can be calculated. In this case add in overwritten function</remarks>
        public virtual void ByteToBuffer(byte b)
        {
            // Bytes past MaxFrameSize are dropped from the buffer but still counted in
            // RXByteCount, so RXCounter can exceed the stored length.
            if (RXIndex < MaxFrameSize)
            {
                fReadDataStream.WriteByte(b);
                RXIndex++;
            }
            // The count saturates at Int32.MaxValue instead of wrapping.
            if (RXByteCount < Int32.MaxValue)
                RXByteCount++;
        }
        /// <summary>
        /// Reset receive Byte Stream
        /// </summary>
        ///<remarks>Additional specific protocol attributes must also be reseted in overwritten function</remarks>
        public virtual void RxDataClear()
        {
            this.RXIndex = 0;
            this.fReadDataStream.Seek(0, SeekOrigin.Begin);
            this.fReadDataStream.SetLength(0);
        }

        /// <summary>
        /// Reset transmit Byte Stream
        /// </summary>
        ///<remarks>Additional specific protocol attributes must also be reseted in overwritten function</remarks>
        public virtual void TxDataClear()
        {
            fTxWriter.BaseStream.Seek(0, SeekOrigin.Begin);
            fTxWriter.BaseStream.SetLength(0);
        }
        
        /// <summary>
        /// BinaryWriter object associated to MemoryStream Buffer. 
        /// Write your binary byte to the MemoryStream, in little endian
        /// </summary>
        public BinaryWriter TxWriter { get { return fTxWriter; } }   

        /// <summary>
        /// MemoryStream object which is a byte array of Transmit Data
        /// </summary>
        /// <remarks>To get the byte array use <CODE>WriteDataStream.ToArray()</CODE> </remarks>
        public MemoryStream WriteDataStream { get { return fWriteDataStream; } }


        /// <summary>
        /// MemoryStream object which is a byte array of Receive Data
        /// </summary>
        /// <remarks>To get the byte array use <CODE>ReadDataStream.ToArray()</CODE> </remarks>
        public MemoryStream ReadDataStream { get { return fReadDataStream; } }

        /// <summary>
        /// BinaryReader Stream Object to read the Receive Byte Stream
        /// </summary>
        public BinaryReader RxReader { get { return fRxReader; } }

        /// <summary>
        /// Number of bytes which were passed to the receiver Stream
        /// </summary>
        public int RXCounter { get { return RXByteCount; } }
    }

    
    /// <summary>
    /// Modbus master over SerialCom: appends the CRC to the transmit frame, sends it and blocks
    /// until a reply with a valid CRC arrives or the timeout fires.
    /// </summary>
    public class ModBus :GeneralFrame
    {
         
        /// <summary>
        /// Running CRC16 of the received bytes - becomes 0 when a
        /// frame with valid CRC high and low byte was received
        /// </summary>
        ushort RxChk;

        SerialCom MBPort;
        string PortName;
        System.Timers.Timer TimerTimeOut = null;

        bool fIsWork = false;
        bool fTimeOut = false;
        
        public void ModBusInit(string APortName)
        {
            if (TimerTimeOut!=null) TimerTimeOut.Dispose();
            // 0xFFFF is the CRC16 start value; the running receive CRC must start from it for
            // every frame.
            RxChk = 0xffff;
            
            PortName = APortName;
            
            // Any old timer is disposed first so repeated init does not leave a second timer
            // raising timeouts.
            TimerTimeOut = new System.Timers.Timer(10000);
            TimerTimeOut.Elapsed += new ElapsedEventHandler(OnTimeOutEvent);

            
            try
            {
                // The port is opened at 19200 baud, 8 data bits, even parity, one stop bit; an
                // existing SerialCom is reopened instead of being replaced.
                if (MBPort == null)
                    MBPort = new SerialCom(PortName, 19200, 8, StopBits.One, Parity.Even, Handshake.None);
                else
               
                    MBPort.DoOpen(PortName, 19200, 8, StopBits.One, Parity.Even, Handshake.None);
            }
            catch (Exception) { throw; }
        }
            
        /// <summary>
        /// Constructor
        /// </summary>
        public ModBus() 
        {
            if (MBPort == null)
                MBPort = new SerialCom();
            RxChk = 0xffff;
        }

        ~ModBus()
        {
            if (TimerTimeOut != null)
            { 
                TimerTimeOut.Dispose();
                TimerTimeOut = null;
            }

            MB_PortClose();
        }

        public void MB_PortClose()
        {
                if (MBPort != null)
                {
                    try
                    {
                        MBPort.PortClose();
                    }
                    catch (Exception) { throw; }
                }
        }
        
        /// <summary>
        /// Indicated that Modbus is Busy due to sending and receiving data
        /// </summary>
        public bool MB_Work { get { return fIsWork; } }

            
        /// <summary>
        /// Runs on a timer thread; it only flags a timeout while an exchange is still in progress,
        /// so a late tick after a complete answer does nothing. The flags change under a lock
        /// shared with the end of a complete answer.
        /// </summary>
        private void OnTimeOutEvent(Object source, ElapsedEventArgs e)
        {
            this.TimerTimeOut.Stop();
            lock (this)
            {
                if (fIsWork == true) 
                { 
                    fIsWork = false;
                    fTimeOut = true;
                }
            }
        }

        /// <summary>
        /// The caller must have written the full frame including two trailing placeholder bytes;
        /// they are overwritten with the CRC, low byte first.
        /// </summary>
        public void MB_SendReceive()
        {
            fIsWork = true;
            byte[] Data = this.WriteDataStream.ToArray();

            ushort CRCChk = CheckSum.CRC16MB(Data, (ushort)(this.WriteDataStream.Length - 2));

            Data[this.WriteDataStream.Length - 2] = (byte)(CRCChk);
            Data[this.WriteDataStream.Length - 1] = (byte)(CRCChk >> 8);

            // The receive buffer and CRC are reset before sending so no earlier bytes mix into the
            // reply.
            RxDataClear();
            fTimeOut = false;
            try
            {
                MBPort.SendBuffer(Data, (int)WriteDataStream.Length);
            }
            catch
            {
                fIsWork = false;
                throw;
            }
            // The timeout is reset to one second and one shot for each exchange, overriding the
            // interval set at init.
            TimerTimeOut.Interval = 1000;
            TimerTimeOut.AutoReset = false;
            TimerTimeOut.Start();
            

            // Busy loop pumping Windows messages so the UI keeps responding; it ends when a valid
            // CRC arrives or the timer clears fIsWork.
            while (fIsWork == true)
            {
                System.Windows.Forms.Application.DoEvents();
                try
                {
                    if (MBPort.rxReady == true)
                    {
                        while (MBPort.rxReady == true)
                        {
                            ByteToBuffer(MBPort.GetByte);

                            // Running a CRC over a frame including its own CRC gives zero, so zero
                            // marks the end of a complete frame, which clears a timeout that a
                            // tick raised meanwhile.
                            if (this.RxChk == 0) 
                            { 
                                TimerTimeOut.Stop();
                                lock (this)
                                {
                                    fIsWork = false;
                                    fTimeOut = false;
                                }
                            }

                        }
                    }
                }
                catch
                {
                    // A receive error is reported as a timeout as well, so ModBusFree stays false
                    // until the next exchange.
                    fTimeOut = true;
                    fIsWork = false;
                    TimerTimeOut.Enabled = false;
                    throw;
                }
       
            }
        }
        
        /// <summary>
        /// Set by data exchange after 1 sec. without answer
        /// </summary>
        public bool MB_TimeOut { get { return fTimeOut; } }

        /// <summary>
        /// Flag to indicate that receive state machine is free for changes and the modbus master
        /// </summary>
        public bool ModBusFree { get { return ((!fTimeOut) & (!fIsWork)); } }

        /// <summary>
        /// Additionally adding a byte calculate CRC
        /// </summary>
        /// <param name="b">Byte received</param>
        public override void ByteToBuffer(byte b)
        {
            
            base.ByteToBuffer(b);
            // The CRC is updated for every byte, including bytes the base class drops when the
            // buffer is full.
            RxChk = CheckSum.SumCRC16(b, RxChk);
        }

        /// <summary>
        /// Reset ReceiveStream and parameters of ModBus
        /// </summary>
        public override void RxDataClear()
        {
            base.RxDataClear();
            RxChk = 0xffff;
        }
 
    }
}
