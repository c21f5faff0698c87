/*
 * Tests the measuring cycle, the parsers, the menu items and the file output by passing recorded
 * device replies straight to the code, with no serial port opened.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GSM_NET_MONITOR;
using Xunit;

// One class, so that the Windows Forms tests run one after another.
public class MonitorTests
{
    // The devices' replies as the main window hands them on: each line as SerialPort.ReadLine()
    // returns it, with the modem's \r, joined by single spaces.
    const string MoniHead = "AT^MONI\r\r Serving Cell                        I Dedicated channel\r"
        + " chann rs  dBm   MCC  MNC  LAC  cell NCC BCC PWR RXLev C1  I chann TS timAdv PWR dBm  Q  ChMod\r"
        + "    82 38  -72   230  01   0E44 2F15  4   0  33  -105  30  I";
    /// <summary>
    /// During a call the dedicated-channel part gives timeslot 2 and timing advance 3, which the
    /// tests expect shown as "1641m - 2188m", that is 3 × 547 to 4 × 547 metres. MoniIdle has "No
    /// connection" there instead.
    /// </summary>
    const string MoniInCall = MoniHead + "   82  2    3     5  -72  0  S_FR\r \r OK\r";
    const string MoniIdle = MoniHead + " No connection\r \r OK\r";
    /// <summary>
    /// Seven cells of nine values each. The last three cells are all zeros with "-" for C1 and C2,
    /// and they are still listed as rows.
    /// </summary>
    const string Smonc = "AT^SMONC\r\r ^SMONC: 230,01,0E44,2F15,32,82,38,30,30,230,01,0E44,2F16,36,88,26,18,18,"
        + "230,01,0E44,3A01,32,112,23,15,15,230,01,0E45,4B0C,34,90,17,9,9,000,000,0000,0000,00,0,0,-,-,"
        + "000,000,0000,0000,00,0,0,-,-,000,000,0000,0000,00,0,0,-,-\r \r OK\r";
    const string Csq = "AT+CSQ\r\r +CSQ: 20,2\r \r OK\r";
    /// <summary>
    /// Latitude 5005.2040 is 50° and 5.2040 minutes, and 0.2040 × 60 = 12.24 gives 12 seconds.
    /// Longitude 01425.3360 gives 014°25' and 0.336 × 60 = 20.16, so 20 seconds.
    /// </summary>
    const string Rmc = "$GPRMC,123519.000,A,5005.2040,N,01425.3360,E,0.5,54.7,131226,,,A*57\r";
    const string Gga = "$GPGGA,123519.000,5005.2040,N,01425.3360,E,1,08,0.9,245.0,M,45.0,M,,*50\r";

    // LoadBuffer always shows a MessageBox: this closes it from the box's own message loop.
    static Timer ClosingMessageBoxes()
    {
        Timer Closer = new Timer { Interval = 100 };
        // The open forms are copied to an array first, because closing a form changes
        // Application.OpenForms during the loop.
        Closer.Tick += (s, e) => { foreach (Form Open in Application.OpenForms.Cast<Form>().ToArray()) Open.Close(); };
        Closer.Start();
        // Returned so that a using block disposes the timer, which stops it.
        return Closer;
    }

    static MainForm FormWithOneRecord()
    {
        MainForm Form = new MainForm();
        Form.GPSdata.ParseGPSMessage(Rmc);
        // The RMC fix is parsed before the cycle, so the single record also carries a position.
        foreach (string Reply in new[] { null, MoniInCall, Smonc, Csq }) Form.HandleReply(Reply);
        return Form;
    }

    [Fact]
    public void MeasuringCycleShowsAndRecordsTheThreeReplies()
    {
        MainForm Form = new MainForm();
        Assert.False(Form.Buffer.saveitem.Enabled);

        // HandleReply is called in the order PollTimer_Tick would call it, one complete answer at
        // a time.
        Assert.Equal("AT^MONI\r", Form.HandleReply(null));
        Assert.Equal("AT^SMONC\r", Form.HandleReply(MoniInCall));
        Assert.Equal("AT+CSQ\r", Form.HandleReply(Smonc));
        Assert.Null(Form.HandleReply(Csq));

        Assert.Equal("2", Form.TSbox.Text);
        Assert.Equal("1641m - 2188m", Form.TAbox.Text);
        Assert.Equal(7, Form.BTSlist.viewer.Items.Count);
        Assert.Equal("0,4%", Form.BERlow.Text);
        BufferItem Item = Assert.IsType<BufferItem>(Assert.Single(Form.Buffer.Data));
        Assert.Equal("2F15", Item.BTSsNames[0]);
        Assert.Equal("3", Item.TA);
        Assert.Equal(GSMreadState.GSMIddle, Form.BTSlist.ModemStatus);
        Assert.True(Form.Buffer.saveitem.Enabled);
    }

    [Fact]
    public void PortThatCannotBeOpenedLeavesMeasuringStopped()
    {
        MainForm Form = new MainForm();
        Form.ModemPort.Text = "/nonexistent/modem";
        Form.GPSPort.Text = "/nonexistent/gps";
        // Nonexistent port names make Open throw, so the click goes through the catch branch and
        // its message box.
        using (ClosingMessageBoxes()) Form.StartButton.PerformClick();
        Assert.False(Form.PollTimer.Enabled);
        Assert.Equal("Start", Form.StartButton.Text);
    }

    [Fact]
    public void ServingCellShowsTimeslotAndDistanceOnlyDuringACall()
    {
        BTSParamsList List = new BTSParamsList();
        TextBox TA = new TextBox(), TS = new TextBox();
        List.LoadMoni(MoniInCall);
        List.ShowTA_TS(TA, TS);
        Assert.Equal("2", TS.Text);
        Assert.Equal("1641m - 2188m", TA.Text);

        List.LoadMoni(MoniIdle);
        List.ShowTA_TS(TA, TS);
        Assert.Equal("N/A", TS.Text);
        Assert.Equal("N/A", TA.Text);
    }

    [Fact]
    public void CellOverviewShowsSevenCellsWithRssiInDbm()
    {
        // The viewer has to be set, because ShowStoredOverview writes into it.
        BTSParamsList List = new BTSParamsList { viewer = new ListView() };
        List.LoadOverview(BTSParamsList.PrepareMessage(Smonc));
        List.ShowStoredOverview();

        Assert.Equal(7, List.viewer.Items.Count);
        ListViewItem Serving = List.viewer.Items[0];
        Assert.Equal(new[] { "230", "01", "0E44", "2F15", "32", "82", "-75", "30", "30" },
            Serving.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(Sub => Sub.Text));
        Assert.Equal("0000", List.viewer.Items[6].SubItems[3].Text);
    }

    [Fact]
    public void SignalQualityShowsBerRangeAndNotKnownCode()
    {
        BTSParamsList List = new BTSParamsList();
        TextBox Low = new TextBox(), High = new TextBox();
        List.LoadCSQMessage(BTSParamsList.PrepareMessage(Csq));
        List.ShowCSQParams(Low, High);
        Assert.Equal("0,4%", Low.Text);
        Assert.Equal("0,8%", High.Text);

        // A BER code of 99 makes both bounds read "N/A".
        List.LoadCSQMessage(BTSParamsList.PrepareMessage("AT+CSQ\r\r +CSQ: 20,99\r \r OK\r"));
        List.ShowCSQParams(Low, High);
        Assert.Equal("N/A", Low.Text);
        Assert.Equal("N/A", High.Text);
    }

    [Fact]
    public void GpsFixAndNoFixFillTheFiveLabels()
    {
        GPSParams Gps = new GPSParams();
        Label[] Views = Enumerable.Range(0, 5).Select(i => new Label()).ToArray();
        Gps.ParseGPSMessage(Rmc);
        Gps.ParseGPSMessage(Gga);
        Gps.ShowGPSInfo(Views[0], Views[1], Views[2], Views[3], Views[4]);
        string[] Fix = { "Pozice:  50°05'12\"N 014°25'20\"E", "Viditelné satelity: 08",
            "Čas/Datum:  13/12/26  12:35:19", "Rychlost: 0.5", "Směr: 54.7" };
        Assert.Equal(Fix, Views.Select(View => View.Text));

        // Sentences cut short, and a time without a date, change nothing.
        Gps.ParseGPSMessage("$GPRMC,123520.000,A,50\r");
        Gps.ParseGPSMessage("$GPGGA,123520.000,5005\r");
        Gps.ShowGPSInfo(Views[0], Views[1], Views[2], Views[3], Views[4]);
        Assert.Equal(Fix, Views.Select(View => View.Text));
        // An RMC sentence with an empty date field leaves the time and date label as it was.
        Gps.ParseGPSMessage("$GPRMC,123520.000,V,,,,,,,,,,N*4F\r");
        Gps.ShowGPSInfo(Views[0], Views[1], Views[2], Views[3], Views[4]);
        Assert.Equal(Fix[2], Views[2].Text);

        // A no-fix RMC that still carries a date, followed by a no-fix GGA, turns the position and
        // course into the unknown texts.
        Gps.ParseGPSMessage("$GPRMC,123520.000,V,,,,,,,131226,,,N*4F\r");
        Gps.ParseGPSMessage("$GPGGA,123520.000,,,,,0,00,,,M,,M,,*7F\r");
        Gps.ShowGPSInfo(Views[0], Views[1], Views[2], Views[3], Views[4]);
        Assert.Equal("Pozice: NEZNÁMÁ", Views[0].Text);
        Assert.Equal("Směr: NEZNÁMÝ", Views[4].Text);
    }

    [Fact]
    public void RecordingEnablesAndNewDisablesTheFileItems()
    {
        DataBuffer Buffer = FormWithOneRecord().Buffer;
        Assert.True(Buffer.newitem.Enabled && Buffer.saveitem.Enabled && Buffer.saveasitem.Enabled);

        Buffer.BufferClear();
        Assert.Empty(Buffer.Data);
        Assert.False(Buffer.newitem.Enabled || Buffer.saveitem.Enabled || Buffer.saveasitem.Enabled);
    }

    [Fact]
    public void SavedBufferLoadsBackAndMalformedFileFails()
    {
        DataBuffer Buffer = FormWithOneRecord().Buffer;
        BufferItem Saved = (BufferItem)Buffer.Data[0];
        string File = Path.GetTempFileName();
        // SaveBuffer returns 1 after writing one line for the one record, with 17 fields separated
        // by semicolons.
        Assert.Equal(1, Buffer.SaveBuffer(File));
        Assert.Equal(17, System.IO.File.ReadAllLines(File).Single().Split(';').Length);

        using (ClosingMessageBoxes()) Assert.Equal(1, Buffer.LoadBuffer(File));
        BufferItem Loaded = (BufferItem)Assert.Single(Buffer.Data);
        // The times are compared as text, because reading back from the file can lose part of the
        // stored value.
        Assert.Equal(Saved.cas.ToString(), Loaded.cas.ToString());
        Assert.Equal(Saved.BTSsNames, Loaded.BTSsNames);
        Assert.Equal(Saved.BTSsRSSI, Loaded.BTSsRSSI);
        Assert.Equal("3", Loaded.TA);
        Assert.Equal("5005.2040N01425.3360E", Loaded.GPS);

        // A first field that cannot be read as a time makes LoadBuffer return -1.
        System.IO.File.WriteAllText(File, "not a time;2F15\n");
        using (ClosingMessageBoxes()) Assert.Equal(-1, Buffer.LoadBuffer(File));
        System.IO.File.Delete(File);
    }

    [Fact]
    public void PrintWritesOneTableRowPerItem()
    {
        DataBuffer Buffer = FormWithOneRecord().Buffer;
        // Adding the same item again gives two records to print.
        Buffer.AddItem((BufferItem)Buffer.Data[0]);
        string File = Path.GetTempFileName();
        Assert.Equal(1, Buffer.PrintBuffer(File));
        string Html = System.IO.File.ReadAllText(File);
        System.IO.File.Delete(File);
        // Splitting on "<TR>" gives one more part than there are tags, so three tags are expected
        // for the two records.
        Assert.Equal(3, Html.Split(new[] { "<TR>" }, System.StringSplitOptions.None).Length - 1);
        Assert.Contains("<TD width =\"45\">2F15</TD>", Html);
    }
}
