/*
 * Drives the configuration exchange with one device over a ModBus link and keeps one object per
 * configuration block. DoTS400Command calls ToDeviceStream, which writes the client ID, command
 * 0x48, the subcommand and, for handled write subcommands, the block's bytes. It then sends the
 * frame and at once parses the reply with FromDeviceStream, which reads the reply block into the
 * matching object and raises ExchangeEvent. Timeouts and exceptions reach callers through that
 * same event with ID 0xFF, and device error replies arrive with their own command and error bytes.
 */
using System;

using System.Windows.Forms;
using System.IO;
using VallaTix;

namespace DS400
{
/*----------------------------------------------------------------------------*/
/*  Definition der Zugriffstabelle auf die Konfiguration                      */
/*                                                                            */
/*                                                                            */
/*----------------------------------------------------------------------------*/

    class TS400Config
    {
        /// <summary>
        /// Write codes are even, and each read code is the write code plus one; for most blocks
        /// FromDeviceStream treats both codes of a pair alike, since either reply carries the
        /// block.
        /// </summary>
        public enum SubComandList : byte
        {
            DSCnfWrite = 2,
            DSCnfRead = 3,
            DSGasWrite = 4,
            DSGasRead =5,
            DSAirCountWrite = 6,
            DSAirCountRead = 7,
            DSTimeWrite = 8,
            DSTImeRead = 9,
            DSIDWrite = 10,
            DSIDRead = 11,
            DSFlowWrite = 12,
            DSFlowRead = 13,
            DSFlushWrite = 14,
            DSFlushRead = 15,
            DSEMVWrite = 16,
            DSEMVREAD = 17,
            DSGasCountWrite = 18,
            DSGasCountRead = 19,
            DSDeviceInfoWrite = 20,
            DSDeviceInfoRead = 21,
            DSDebugCMWrite = 22,
            DSDebugRead = 23,
            DSTestResult = 25,
            DSFlagWrite = 26,
            DSFlagRead = 27,
            DSServiceWrite = 34,
            DSServiceRead = 35,
        };



        /// <summary>
        /// Used as the first byte of every outgoing frame and checked against the first byte of
        /// each reply; a reply with another ID is left unparsed and raises no event.
        /// </summary>
        private byte ClientID { get; set; }

        public event EventHandler<DvEvtArgs> ExchangeEvent;
        /// <summary>
        /// Raises ExchangeEvent with the ID, the command and either the subcommand or an error
        /// code; with no subscriber the call does nothing.
        /// </summary>
        public void RXDataEvent(
            byte aID,
            byte aCM,
            byte aSubCm)
        {
            if (ExchangeEvent != null)
                ExchangeEvent(this, new DvEvtArgs(aID, aCM, aSubCm));

        }
        
        ModBus Bus;
        bool isConnect;


        DSConfig DSCNF = new DSConfig();
        DSFlushConfig DSFlushCNF = new DSFlushConfig();
        DSFlowConfig DSFlowCNF = new DSFlowConfig();
        /// <summary>
        /// One class serves both counters, and air-count and gas-count replies fill separate
        /// instances.
        /// </summary>
        DSAirGasCntConfig  DSAirCount = new DSAirGasCntConfig();
        DSAirGasCntConfig DSGasCount = new DSAirGasCntConfig();
        DSGasBottle DSGasCNF = new DSGasBottle();
        FlagConfig DSFlagCnF = new FlagConfig();
        ServiceConfig DSService = new ServiceConfig();
        DSDebugInfo DSDebug = new DSDebugInfo();
        ActDateTime DSTime = new ActDateTime();


        public TS400Config()
        {
            this.ClientID = 1;
            this.isConnect = false;
            Bus = new ModBus();
        }

        /// <summary>
        /// isConnect becomes true only if ModBusInit returns; on any exception it is set false and
        /// the exception is rethrown to the caller.
        /// </summary>
        public void ConnectDevice(string APort)
        {
            try
            {
                Bus.ModBusInit(APort);
            }
            catch (Exception )
            {
                isConnect = false;
                throw;
            }
            isConnect = true;
       
        }

        public void ClosePort()
        {
            if (Bus != null)
            {
                Bus.MB_PortClose();
                isConnect = false;
            }
        }


        public DSConfig DS_Config
        {
            get { return DSCNF; }
        }

        public DSFlushConfig DS_Flush
        {
            get { return DSFlushCNF; }
        }


        public DSFlowConfig DS_Flow
        {
            get { return DSFlowCNF; }
        }


        public DSAirGasCntConfig DS_GasCount
        {
            get { return DSGasCount; }
        }


        public DSAirGasCntConfig DS_AIRCount
        {
            get { return DSAirCount; }
        }

        public DSGasBottle DS_GasBottle
        {
            get { return DSGasCNF; }
        }

        public FlagConfig DS_Flags
        {
            get { return DSFlagCnF; }
        }

        public ServiceConfig DS_Service
        {
            get { return DSService; }
        }


        public DSDebugInfo DS_Debug
        {
            get { return DSDebug; }
        }

        public ActDateTime DS_ActTime
        {
            get { return DSTime; }
        }

        /// <summary>
        /// Formats the stored date as a short date in the current culture.
        /// </summary>
        public String DS_NextServDateStr
        {
            get { return (String.Format("{0:d}", VallaTix.Sek1980.DateToDateTime(DSService.NextServiceDate))); }
            // Any assignment sets the next service date to one year after today, whatever the
            // text; the assigned string is not parsed.
            set { DSService.NextServiceDate = VallaTix.Sek1980.DateOnly(DateTime.Now.AddYears(1)); }
        }


        public String DS_LastServDateStr
        {
            get { return String.Format("{0:d}", Sek1980.DateToDateTime(DSService.LastSetDate)); }
            // Likewise, any assignment stamps the last set date with today.
            set { DSService.LastSetDate = Sek1980.DateOnly(DateTime.Now);}
        }

        /*------------------------------------------------------------------------------*/
        /*  MODBUS Befehle                                                              */
        /*------------------------------------------------------------------------------*/




        public bool MB_Iswork
        {
            get { return Bus.MB_Work; }
        }



        /// <summary>
        /// The header is always written into the transmit buffer, but only command 0x48 adds a
        /// payload and is sent; any other command sends nothing and raises no event.
        /// </summary>
        public void ToDeviceStream(byte MsgID, byte MsgCm, SubComandList MsgSubCm)
        {
            Bus.TxDataClear();
            Bus.TxWriter.Write(MsgID);
            Bus.TxWriter.Write(MsgCm);
            Bus.TxWriter.Write((byte)MsgSubCm);
   
            if (MsgCm == 0x48)
            {
                // Only write subcommands with a case here add a payload; read subcommands, and
                // writes without a case such as DSAirCountWrite, send just the header and filler.
                switch (MsgSubCm)
                {
                     case SubComandList.DSCnfWrite:
                                       DSCNF.ToStream(Bus.TxWriter);
                                       break;
                     case SubComandList.DSGasWrite:
                                       DSGasCNF.ToStream(Bus.TxWriter);
                                       break;
                     case SubComandList.DSTimeWrite:
                                       // The time block is refreshed from the local clock just
                                       // before it is serialized, so the device receives the send
                                       // time rather than the last time that was read.
                                       DSTime.ActTime = DateTime.Now;
                                       DSTime.ToStream(Bus.TxWriter);
                                       break;
                     case SubComandList.DSFlushWrite:
                                       DSFlushCNF.ToStream(Bus.TxWriter);
                                       break;
                     case SubComandList.DSFlowWrite:
                                       DSFlowCNF.ToStream(Bus.TxWriter);
                                       break;
                     case SubComandList.DSFlagWrite:
                                       DSFlagCnF.ToStream(Bus.TxWriter);
                                       break;
                     case SubComandList.DSServiceWrite:
                                       DSService.ToStream(Bus.TxWriter);
                                       break;
                 }
               
                Bus.TxWriter.Write((UInt16)0);     /* für Filler */
                // The reply is parsed as soon as MB_SendReceive returns, using the timeout flag
                // and receive buffer that Bus leaves behind.
                Bus.MB_SendReceive();
                FromDeviceStream();
            }
        }
 

        public void FromDeviceStream()
        {
            if (Bus.MB_TimeOut)
            {
                // A timeout is reported as ID 0xFF, command 0 and third byte 0xFF, and the receive
                // buffer is then cleared.
                this.RXDataEvent(0xFF, 0, 0xFF);
                Bus.RxDataClear();
                return;
            }
            
            // Rewinds so that parsing starts at the first received byte, wherever earlier reads
            // left the position.
            Bus.RxReader.BaseStream.Seek(0, SeekOrigin.Begin);
            byte rMBID = Bus.RxReader.ReadByte();
            if (rMBID == ClientID)
            {
                byte rCM = Bus.RxReader.ReadByte();
                // A command byte above 0x7F marks an error reply: the next byte is passed as the
                // third event value, and this path returns without clearing the receive buffer.
                if (rCM > 0x7F)
                {
                    byte rError = Bus.RxReader.ReadByte();
                    RXDataEvent(rMBID, rCM, rError);
                    return;
                }
                
                if (rCM == 0x48)
                {
                   byte rSCM = Bus.RxReader.ReadByte();
                   // Subcommands without a case, such as DSTestResult or DSIDRead, parse no
                   // payload but still raise the event below.
                   switch ((SubComandList)rSCM)
                   {
                       case SubComandList.DSCnfWrite:
                       case SubComandList.DSCnfRead:
                           {
                              DSCNF.FromStream(Bus.RxReader);
                              break; 
                           }
                       case SubComandList.DSGasWrite:
                       case SubComandList.DSGasRead:
                           {
                               DSGasCNF.FromStream(Bus.RxReader);
                               break;
                           }
                       case SubComandList.DSAirCountWrite:
                       case SubComandList.DSAirCountRead:
                           {
                               DSAirCount.FromStream(Bus.RxReader);
                               break;
                           }
                       case SubComandList.DSTimeWrite:
                       case SubComandList.DSTImeRead:
                           {
                               DSTime.FromStream(Bus.RxReader);
                               break;
                           }
                       case SubComandList.DSFlowWrite:
                       case SubComandList.DSFlowRead:
                           {
                               DSFlowCNF.FromStream(Bus.RxReader);
                               break;
                           }
                       case SubComandList.DSFlushWrite:
                       case SubComandList.DSFlushRead:
                           {
                               DSFlushCNF.FromStream(Bus.RxReader);
                               break;
                           }
                       case SubComandList.DSGasCountWrite:
                       case SubComandList.DSGasCountRead:
                            {
                                DSGasCount.FromStream(Bus.RxReader);
                                break;
                            }
                       case SubComandList.DSDebugRead:
                            {
                                DSDebug.FromStream(Bus.RxReader);
                                break;
                            }
                       case SubComandList.DSFlagWrite:
                       case SubComandList.DSFlagRead:
                            {
                                DSFlagCnF.FromStream(Bus.RxReader);
                                break;
                            }
                       case SubComandList.DSServiceWrite:
                       case SubComandList.DSServiceRead:
                            {
                                DSService.FromStream(Bus.RxReader);
                                break;
                            }
                   }
                 // The event fires after the block is updated, so handlers see the new values; the
                 // buffer is cleared only afterwards.
                 RXDataEvent(rMBID, rCM, rSCM);
                 Bus.RxDataClear();
                   
                }
            }
        }


        public void DoTS400Command(SubComandList ASubCM)
        {
            // Any exception from building, sending or parsing, including one thrown by an
            // ExchangeEvent handler, becomes an event with ID 0xFF and third byte 0xFE instead of
            // reaching the caller.
            try
            {
                ToDeviceStream(this.ClientID, 0x48, ASubCM);
            }
            catch (Exception )
            {
                this.RXDataEvent(0xFF, 0, 0xFE);
            }
        }
    }
}
