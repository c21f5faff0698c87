/*
 * Builds the measuring window and runs the measuring loop. Start opens the modem and GPS serial
 * ports, and a 250 ms timer then polls both. Each tick hands every waiting GPS line to GPSdata,
 * then sends the first modem command when the modem is idle and collects modem lines into Reply
 * until the answer ends. HandleReply moves BTSlist.ModemStatus through the three queries, shows
 * each answer and adds one BufferItem when a cycle completes. The File menu items are kept in
 * Buffer, which saves, loads and prints the recorded items.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace GSM_NET_MONITOR
{
    class MainForm : Form
    {
        //globální proměnné
        public BTSParamsList BTSlist = new BTSParamsList();                 //parametry buněk a stav modemu
        public GPSParams GPSdata = new GPSParams();                         //poslední údaje z GPS
        public DataBuffer Buffer = new DataBuffer();                        //naměřená data
        public ComboBox ModemPort, GPSPort;                                 //porty modemu a GPS
        public Button StartButton;
        public TextBox TAbox, TSbox, BERlow, BERhigh;
        public Label[] GPSLabels = new Label[5];                            //pozice, satelity, čas/datum, rychlost, směr
        public Timer PollTimer = new Timer();                               //takt čtení portů
        SerialPort Modem, GPS;
        /// <summary>
        /// Kept between ticks, so an answer whose lines arrive over several ticks is still passed
        /// on whole.
        /// </summary>
        string Reply = string.Empty;                                        //dosud přijaté řádky odpovědi modemu
        /// <summary>
        /// Stays empty until the first Save As with a chosen name, which is what makes Save ask for
        /// a name.
        /// </summary>
        string FileName = string.Empty;                                     //soubor pro Uložit
        const string TextFilter = "Textové soubory (*.txt)|*.txt";

        public MainForm()
        {
            Text = "GSM NET MONITOR";
            ClientSize = new Size(640, 420);

            //menu Soubor
            MenuStrip Menu = new MenuStrip();
            ToolStripMenuItem FileMenu = new ToolStripMenuItem("Soubor");
            // The items are handed to Buffer so it can switch them on and off; the tests check
            // that BufferClear turns all three off and a new record turns them on.
            Buffer.newitem = new ToolStripMenuItem("Nový", null, (s, e) => Buffer.BufferClear());
            Buffer.saveitem = new ToolStripMenuItem("Uložit", null, (s, e) => Save());
            Buffer.saveasitem = new ToolStripMenuItem("Uložit jako…", null, (s, e) => SaveAs());
            FileMenu.DropDownItems.AddRange(new ToolStripItem[] { Buffer.newitem,
                new ToolStripMenuItem("Otevřít…", null, Open_Click), Buffer.saveitem, Buffer.saveasitem,
                new ToolStripMenuItem("Tisk (HTML)…", null, Print_Click), new ToolStripMenuItem("Konec", null, (s, e) => Close()) });
            Menu.Items.Add(FileMenu);
            Controls.Add(Menu);
            MainMenuStrip = Menu;
            // Starting from a cleared buffer leaves the items off, so Save is unavailable before
            // the first record.
            Buffer.BufferClear();

            //volba portů a spuštění měření
            ModemPort = AddControl(new ComboBox(), "Modem:", 10, 35, 120);
            GPSPort = AddControl(new ComboBox(), "GPS:", 210, 35, 120);
            // Ports are listed only here, when the window is built, so a port that appears later
            // is not offered.
            string[] PortNames = SerialPort.GetPortNames();
            ModemPort.Items.AddRange(PortNames);
            GPSPort.Items.AddRange(PortNames);
            StartButton = AddControl(new Button { Text = "Start" }, null, 420, 34, 80);
            StartButton.Click += StartButton_Click;

            //tabulka buněk
            BTSlist.viewer = AddControl(new ListView { View = View.Details, Height = 170 }, null, 10, 70, 620);
            foreach (string Column in new string[] { "MCC", "MNC", "LAC", "CellID", "BSIC", "Kanál", "RSSI", "C1", "C2" })
                BTSlist.viewer.Columns.Add(Column, 65);

            //TA, TS, chybovost a GPS
            TAbox = AddControl(new TextBox { ReadOnly = true }, "TA:", 10, 250, 120);
            TSbox = AddControl(new TextBox { ReadOnly = true }, "TS:", 210, 250, 120);
            BERlow = AddControl(new TextBox { ReadOnly = true }, "BER od:", 10, 280, 120);
            BERhigh = AddControl(new TextBox { ReadOnly = true }, "BER do:", 210, 280, 120);
            string[] GPSTexts = new string[] { "Pozice:", "Viditelné satelity:", "Čas/Datum:", "Rychlost:", "Směr:" };
            // The five labels stack 20 px apart from y = 315, at 315, 335, 355, 375 and 395.
            for (int i = 0; i < GPSLabels.Length; i++) GPSLabels[i] = AddControl(new Label { Text = GPSTexts[i] }, null, 10, 315 + 20 * i, 400);

            PollTimer.Interval = 250;
            PollTimer.Tick += PollTimer_Tick;
        }

        //umístí prvek do okna, případně s popiskem vlevo
        T AddControl<T>(T Item, string Caption, int x, int y, int width) where T : Control
        {
            // A caption gets a 70 px label 3 px lower, and the control moves right by 70 px;
            // ModemPort at (10, 35) puts its label at (10, 38) and the combo box at (80, 35), 120
            // px wide.
            if (Caption != null) Controls.Add(new Label { Text = Caption, Location = new Point(x, y + 3), Width = 70 });
            Item.Location = new Point(Caption == null ? x : x + 70, y);
            Item.Width = width;
            Controls.Add(Item);
            return Item;
        }

        //spuštění a zastavení měření
        void StartButton_Click(object sender, EventArgs e)
        {
            // A running timer means both ports are open, so the same button stops polling and
            // closes them.
            if (PollTimer.Enabled)
            {
                PollTimer.Stop();
                Modem.Close();
                GPS.Close();
                StartButton.Text = "Start";
                return;
            }

            try
            {
                // NMEA 0183 posílá 4800 Bd; SerialPort čte řádky až po "\n", takže modemu zůstává "\r"
                Modem = new SerialPort(ModemPort.Text, 9600) { ReadTimeout = 2000 };
                GPS = new SerialPort(GPSPort.Text, 4800) { ReadTimeout = 2000 };
                Modem.Open();
                GPS.Open();
            }
            catch
            {
                // When the GPS port fails after the modem port opened, the modem port is closed so
                // the next Start can open it again.
                if (Modem != null) Modem.Close();
                MessageBox.Show("Chyba při otevírání portu", "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Stopping mid-cycle can leave the state at GSMSmonc or GSMCsq, and the tick sends a
            // command only when idle; without this reset nothing would be sent. Clearing Reply
            // drops lines left over from the stopped cycle.
            BTSlist.ModemStatus = GSMreadState.GSMIddle;
            Reply = string.Empty;
            PollTimer.Start();
            StartButton.Text = "Stop";
        }

        //Mono nevyvolává DataReceived, porty se proto čtou v taktu časovače
        void PollTimer_Tick(object sender, EventArgs e)
        {
            // Reads every GPS line already waiting, refreshing the labels after each. ReadLine
            // waits up to the 2000 ms ReadTimeout for the rest of a line.
            while (GPS.BytesToRead > 0)
            {
                GPSdata.ParseGPSMessage(GPS.ReadLine());
                GPSdata.ShowGPSInfo(GPSLabels[0], GPSLabels[1], GPSLabels[2], GPSLabels[3], GPSLabels[4]);
            }

            // In the idle state HandleReply ignores its input and only switches to GSMMoni,
            // returning "AT^MONI\r".
            if (BTSlist.ModemStatus == GSMreadState.GSMIddle) Modem.Write(HandleReply(null));

            while (Modem.BytesToRead > 0)
            {
                // řádky odpovědi i s ozvěnou příkazu a "\r" se spojují mezerou
                string Line = Modem.ReadLine();
                Reply += Line + " ";
                // A trimmed line of "OK", or any line containing "ERROR", ends the answer. The
                // joined lines, echo included, go to HandleReply. An ERROR answer advances the
                // state all the same.
                if (Line.Trim() == "OK" || Line.Contains("ERROR"))
                {
                    string Command = HandleReply(Reply);
                    Reply = string.Empty;
                    // At the end of a cycle no command is sent. The state is then idle, so the
                    // next tick starts a new cycle.
                    if (Command != null) Modem.Write(Command);
                }
            }
        }

        //zpracování celé odpovědi modemu podle stavu; vrací další příkaz, na konci cyklu null
        public string HandleReply(string Input)
        {
            // The state names the answer being passed in, and the returned command asks for the
            // next one. In the tests, null gives "AT^MONI\r", the MONI answer gives "AT^SMONC\r",
            // the SMONC answer gives "AT+CSQ\r", and the CSQ answer gives null, adds one record
            // and leaves the state idle.
            switch (BTSlist.ModemStatus)
            {
                case GSMreadState.GSMIddle:
                    BTSlist.ModemStatus = GSMreadState.GSMMoni;
                    return "AT^MONI\r";
                case GSMreadState.GSMMoni:
                    // The MONI answer is passed to LoadMoni as it came in, while the SMONC and CSQ
                    // answers go through PrepareMessage first.
                    BTSlist.LoadMoni(Input);
                    BTSlist.ShowTA_TS(TAbox, TSbox);
                    BTSlist.ModemStatus = GSMreadState.GSMSmonc;
                    return "AT^SMONC\r";
                case GSMreadState.GSMSmonc:
                    BTSlist.LoadOverview(BTSParamsList.PrepareMessage(Input));
                    BTSlist.ShowStoredOverview();
                    BTSlist.ModemStatus = GSMreadState.GSMCsq;
                    return "AT+CSQ\r";
                default:
                    BTSlist.LoadCSQMessage(BTSParamsList.PrepareMessage(Input));
                    BTSlist.ShowCSQParams(BERlow, BERhigh);
                    // The record is built only after CSQ, so it combines all three answers of the
                    // cycle with the latest GPS data.
                    BufferItem Item = new BufferItem();
                    Item.LoadDataFrom(BTSlist, GPSdata);
                    Buffer.AddItem(Item);
                    BTSlist.ModemStatus = GSMreadState.GSMIddle;
                    return null;
            }
        }

        //dotaz na jméno souboru; null, když uživatel nic nevybral
        static string AskFile(FileDialog Dialog, string Filter)
        {
            // An all-files choice is added after the given filter. Cancelling the dialog gives
            // null, and the callers then do nothing.
            Dialog.Filter = Filter + "|Všechny soubory (*.*)|*.*";
            return Dialog.ShowDialog() == DialogResult.OK ? Dialog.FileName : null;
        }

        void Save()
        {
            if (FileName == string.Empty) SaveAs();
            else Buffer.SaveBuffer(FileName);
        }

        void SaveAs()
        {
            string Name = AskFile(new SaveFileDialog(), TextFilter);
            // The chosen name is stored so that later Saves write to the same file without asking.
            if (Name != null) Buffer.SaveBuffer(FileName = Name);
        }

        void Open_Click(object sender, EventArgs e)
        {
            string Name = AskFile(new OpenFileDialog(), TextFilter);
            // Opening a file leaves FileName unchanged, so a later Save writes to the name from
            // the last Save As, or asks for one.
            if (Name != null) Buffer.LoadBuffer(Name);
        }

        void Print_Click(object sender, EventArgs e)
        {
            string Name = AskFile(new SaveFileDialog(), "HTML (*.html)|*.html");
            if (Name != null) Buffer.PrintBuffer(Name);
        }
    }
}
