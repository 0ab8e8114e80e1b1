/*
 * Windows Forms window that drives one TS400Config instance: it picks a serial port, connects,
 * sends the chosen subcommand and shows that subcommand's setting block in a PropertyGrid. The
 * grid, the gas slot row and the service labels all read and edit the same block objects held by
 * Ts, so Send transmits what is on screen, and a read replaces what is shown. The outcome of each
 * exchange arrives through Ts.ExchangeEvent and goes to the status line.
 */
using System;
using System.Windows.Forms;
using VallaTix;

namespace DS400
{
    /// <summary>
    /// Main window: port, command, the block of the selected command in a grid, the gas slots of
    /// the bottle, the service dates and a status line with the outcome of each exchange.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// Holds every block that the grid shows; grid edits change these objects directly, and a
        /// later write command sends them.
        /// </summary>
        TS400Config Ts = new TS400Config();
        /// <summary>
        /// GasBox is filled in this list's order, so a GasBox index equals a slot's GasListIDX.
        /// </summary>
        GasList Gases = new GasList();
        /// <summary>
        /// Set only after a successful connect; FillPorts passes it so that port is listed first.
        /// </summary>
        string LastPort = "";

        ComboBox PortBox = new ComboBox();
        ComboBox CommandBox = new ComboBox();
        PropertyGrid Grid = new PropertyGrid();
        /// <summary>
        /// Minimum stays at its default 0, so with Maximum 5 below the box selects slots 0 to 5.
        /// </summary>
        NumericUpDown SlotBox = new NumericUpDown();
        ComboBox GasBox = new ComboBox();
        TextBox ValueBox = new TextBox();
        Label NextServiceLabel = new Label();
        Label LastServiceLabel = new Label();
        Label Status = new Label();

        public MainForm()
        {
            Text = "DS400";
            Width = 720;
            Height = 560;

            CommandBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (TS400Config.SubComandList sub in Enum.GetValues(typeof(TS400Config.SubComandList)))
                CommandBox.Items.Add(sub);
            CommandBox.SelectedIndexChanged += delegate { ShowBlock(); };
            // Refilled each time the list opens, so an adapter plugged in after start appears.
            PortBox.DropDown += delegate { FillPorts(); };

            GasBox.DropDownStyle = ComboBoxStyle.DropDownList;
            GasBox.Width = 100;
            for (int i = 0; i < Gases.GasListCount; i++)
                GasBox.Items.Add(Gases[i].GasType);
            // SelectionChangeCommitted fires only on a user choice, not when ShowSlot sets
            // SelectedIndex, so ShowSlot does not call back into OnGasChosen.
            GasBox.SelectionChangeCommitted += OnGasChosen;
            SlotBox.Maximum = 5;
            SlotBox.Width = 40;
            SlotBox.ValueChanged += delegate { ShowSlot(); };
            // Leave rather than TextChanged, so a half-typed value is never parsed.
            ValueBox.Leave += OnGasValue;

            Status.Dock = DockStyle.Bottom;
            Grid.Dock = DockStyle.Fill;
            // Docking runs from the last-added control back to the first, so the grid, added
            // first, fills what the rows and status line leave, and the port row, the last row
            // added, sits at the top.
            Controls.Add(Grid);
            Controls.Add(Row(new Label { Text = "Service next / last", AutoSize = true }, NextServiceLabel,
                LastServiceLabel, NewButton("New service dates", OnNewServiceDates)));
            Controls.Add(Row(new Label { Text = "Gas slot", AutoSize = true }, SlotBox, GasBox, ValueBox));
            Controls.Add(Row(PortBox, NewButton("Connect", OnConnect), NewButton("Close", OnClose), CommandBox,
                NewButton("Send", OnSend)));
            Controls.Add(Status);

            Ts.ExchangeEvent += OnExchange;
            Load += delegate { FillPorts(); };
            // Setting the index raises SelectedIndexChanged, so the first command's block is
            // already shown at start.
            CommandBox.SelectedIndex = 0;
            ShowServiceDates();
        }

        static FlowLayoutPanel Row(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel();
            row.Dock = DockStyle.Top;
            row.AutoSize = true;
            row.Controls.AddRange(controls);
            return row;
        }

        static Button NewButton(string text, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.Click += click;
            return b;
        }

        /// <summary>
        /// Refills the port list, adapter port and last port first; an empty port text takes the
        /// first entry.
        /// </summary>
        void FillPorts()
        {
            string text = PortBox.Text;
            PortBox.Items.Clear();
            // The tests show the adapter's port first when LastPort is empty, and LastPort first
            // with the adapter's port second otherwise.
            PortBox.Items.AddRange(SerialCom.FillPortList((byte)SerialCom.USBIDNo.GfGRS485, LastPort));
            if (text.Length == 0 && PortBox.Items.Count > 0)
                text = (string)PortBox.Items[0];
            // The saved text is put back after the refill, so a port typed by hand stays even if
            // it is not in the new list.
            PortBox.Text = text;
        }

        void OnConnect(object sender, EventArgs e)
        {
            try
            {
                // On failure the exception goes to the status line and LastPort keeps the previous
                // port.
                Ts.ConnectDevice(PortBox.Text);
                LastPort = PortBox.Text;
                Status.Text = "Connected to " + LastPort;
            }
            catch (Exception ex)
            {
                Status.Text = ex.Message;
            }
        }

        void OnClose(object sender, EventArgs e)
        {
            Ts.ClosePort();
            Status.Text = "Closed";
        }

        void OnSend(object sender, EventArgs e)
        {
            // The exchange pumps messages, so a click can arrive while one is running.
            if (Ts.MB_Iswork)
                return;
            // The exchange raises ExchangeEvent once, so OnExchange has set the status by the time
            // this returns; Refresh then shows the values a read put into the shown block, and the
            // labels pick up a service read.
            Ts.DoTS400Command((TS400Config.SubComandList)CommandBox.SelectedItem);
            Grid.Refresh();
            ShowServiceDates();
        }

        void OnExchange(object sender, DvEvtArgs e)
        {
            // 0xFF in ID marks a local outcome: SubCm 0xFF for no answer, 0xFE for a failed send.
            // Otherwise bit 0x80 in CM marks a device error frame; for example CM 0xC8 with SubCm
            // 1 shows "Device error: command 0xC8, code 1".
            if (e.ID == 0xFF && e.SubCm == 0xFF)
                Status.Text = "No answer (time-out)";
            else if (e.ID == 0xFF && e.SubCm == 0xFE)
                Status.Text = "Send failed";
            else if (e.CM > 0x7F)
                Status.Text = string.Format("Device error: command 0x{0:X2}, code {1}", e.CM, e.SubCm);
            else
                Status.Text = string.Format("Answer: ID {0}, command 0x{1:X2}, subcommand {2}",
                    e.ID, e.CM, (TS400Config.SubComandList)e.SubCm);
        }

        /// <summary>
        /// Shows the block that the selected command reads or writes; a read code is the write
        /// code plus 1.
        /// </summary>
        void ShowBlock()
        {
            object block = null;
            // Setting bit 0 turns a write code into its read code and leaves a read code as it is;
            // for example DSCnfWrite and DSCnfRead both select DS_Config. A command with no block
            // leaves block null and the grid empty.
            switch ((TS400Config.SubComandList)((byte)CommandBox.SelectedItem | 1))
            {
                case TS400Config.SubComandList.DSCnfRead: block = Ts.DS_Config; break;
                case TS400Config.SubComandList.DSGasRead: block = Ts.DS_GasBottle; break;
                case TS400Config.SubComandList.DSAirCountRead: block = Ts.DS_AIRCount; break;
                case TS400Config.SubComandList.DSTImeRead: block = Ts.DS_ActTime; break;
                case TS400Config.SubComandList.DSFlowRead: block = Ts.DS_Flow; break;
                case TS400Config.SubComandList.DSFlushRead: block = Ts.DS_Flush; break;
                case TS400Config.SubComandList.DSGasCountRead: block = Ts.DS_GasCount; break;
                case TS400Config.SubComandList.DSDebugRead: block = Ts.DS_Debug; break;
                case TS400Config.SubComandList.DSFlagRead: block = Ts.DS_Flags; break;
                case TS400Config.SubComandList.DSServiceRead: block = Ts.DS_Service; break;
            }
            Grid.SelectedObject = block;
        }

        DSGASComponent Slot
        {
            // Looked up on every access, so it follows both SlotBox and any bottle data a read has
            // just loaded.
            get { return Ts.DS_GasBottle[(int)SlotBox.Value]; }
        }

        void ShowSlot()
        {
            // Relies on GasBox holding the gases in GasList order.
            GasBox.SelectedIndex = Slot.GasListIDX;
            Grid.SelectedObject = Slot;
            Grid.Refresh();
        }

        void OnGasChosen(object sender, EventArgs e)
        {
            Slot.GasListIDX = GasBox.SelectedIndex;
            ShowSlot();
        }

        /// <summary>
        /// Takes a changed value when the box is left.
        /// </summary>
        void OnGasValue(object sender, EventArgs e)
        {
            // Modified is set only by user typing, so leaving the box without an edit does
            // nothing, and clearing it here keeps a second Leave from storing the value again.
            if (!ValueBox.Modified)
                return;
            ValueBox.Modified = false;
            // Assigning StrOrg parses the text into a mantissa and a power of ten; for example
            // "12.5" gives IntVal 125 and pot -1.
            ValPot.StrOrg = ValueBox.Text;
            if (ValPot.Error)
            {
                Status.Text = "Not a valid gas value: " + ValueBox.Text;
                return;
            }
            Slot.GasValue = (short)ValPot.IntVal;
            Slot.GasPot = (sbyte)ValPot.pot;
            ShowSlot();
        }

        void ShowServiceDates()
        {
            NextServiceLabel.Text = Ts.DS_NextServDateStr;
            LastServiceLabel.Text = Ts.DS_LastServDateStr;
        }

        void OnNewServiceDates(object sender, EventArgs e)
        {
            // As DeviceTests shows, sending a service write after clearing both strings stores the
            // next date one year from today and the last date as today. Until then the change is
            // only in Ts, so the grid shows DS_Service ready for DSServiceWrite.
            Ts.DS_NextServDateStr = "";
            Ts.DS_LastServDateStr = "";
            ShowServiceDates();
            Grid.SelectedObject = Ts.DS_Service;
        }
    }
}
