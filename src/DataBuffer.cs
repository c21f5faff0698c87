/*
 * Records timestamped snapshots of the cell list, TA and GPS position into an in-memory list, and
 * moves that list to and from files. BufferItem.LoadDataFrom captures one snapshot from a
 * BTSParamsList and a GPSParams. DataBuffer.AddItem appends it and enables three menu items, and
 * BufferClear empties the list and disables them. SaveBuffer and LoadBuffer share a
 * semicolon-separated line format, and PrintBuffer writes the same columns as an HTML table. The
 * three menu item fields must be assigned before BufferClear, AddItem or LoadBuffer runs.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using ZedGraph;
using System.Windows.Forms;

namespace GSM_NET_MONITOR
{
    /// <summary>
    /// A single snapshot with seven fixed cell slots. Each slot starts as "N/A".
    /// </summary>
    class BufferItem
    {
        //definice proměnných
        public DateTime cas;                                                //aktuální čas
        public string[] BTSsNames = new string[] { "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A" };
        public string[] BTSsRSSI = new string[] { "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A" };
        public string TA;
        public string GPS; 

        //funkce pro nahrání dat do paměti
        public void LoadDataFrom(BTSParamsList BTSlist, GPSParams GPSdata)
        {
            cas = DateTime.Now;                                             //aktuální čas

            //BTSlist = BTSParamsList s aktuálním nastavením buněk
            int i=0;
            // Cells fill slots in list order. Slots with no matching cell keep "N/A", so a
            // two-cell list leaves slots 3–7 as "N/A".
            foreach(BTSParams item in BTSlist.BTSList)
            {
                BTSsNames[i] = item.CellID;
                BTSsRSSI[i] = item.RSSI;
                i++;
            }

            // The GPS value that follows joins latitude, hemisphere, longitude and hemisphere with
            // no separator between them.
            TA = BTSlist.TA;

            //GPSdata = GPSParams.z poslední zprávy $GPRMC a $GPGGA
            GPS = GPSdata.zemepisna_sirka + GPSdata.polokoule_sirky + GPSdata.zemepisna_delka + GPSdata.polokoule_delky; //pozice
        }
    }

    class DataBuffer
    {
        //definice proměnných
        public ArrayList Data = new ArrayList();            //kolekce nahraných údajů
        /// <summary>
        /// Set true by AddItem and false by BufferClear. Whenever these methods change it, the
        /// three menu items' Enabled state changes with it.
        /// </summary>
        public bool buffer_change = false;                  //byl někdy buffer plněn?
        public ToolStripMenuItem newitem;
        public ToolStripMenuItem saveitem;
        public ToolStripMenuItem saveasitem;
        

        //funkce pro mazání bufferu
        public void BufferClear()
        {
            Data.Clear();
            buffer_change = false;
            newitem.Enabled = false;
            saveitem.Enabled = false;
            saveasitem.Enabled = false;
        }
        

        //funkce pro přidání nového bodu do kolekce
        public void AddItem(BufferItem item)
        {
            Data.Add(item);             //přidání prvku
            
            buffer_change = true;   //buffer již není prázdný
            newitem.Enabled = true;
            saveitem.Enabled = true;
            saveasitem.Enabled = true;
        }


        //funkce pro uložení dat do textového souboru
        public int SaveBuffer(string filename)
        {
            StreamWriter SW=null;

            try
            {
                SW = new StreamWriter(filename, false, System.Text.Encoding.ASCII);

                // Each line holds 17 semicolon-separated fields: time, seven cell names, seven
                // RSSI values, TA, then GPS. LoadBuffer reads them back at the same positions.
                foreach (BufferItem item in Data)
                {
                    SW.Write(item.cas.ToString() + ";");
                    foreach (string field in item.BTSsNames) SW.Write(field + ";");
                    foreach (string field in item.BTSsRSSI) SW.Write(field + ";");
                    SW.Write(item.TA + ";");
                    SW.WriteLine(item.GPS);
                }

                SW.Close();
                return 1;
            }
            catch
            {
                // On failure the writer is closed if it was opened, a message box is shown and -1
                // is returned. Lines written before the error stay in the file.
                if(SW != null) SW.Close();
                MessageBox.Show("Chyba při ukládání souboru", "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }


        //funkce pro nahrání dat ze souboru
        public int LoadBuffer(string filename)
        {
            // The buffer is cleared before reading. If a line fails to parse, the items added from
            // earlier lines stay loaded while -1 is returned.
            BufferClear();
                        
            try
            {
                string line;
                string[]buff;
                BufferItem LoadedItem;
                using (StreamReader SR = new StreamReader(filename))
                {
                    //čtení a naplnění dat
                    while ((line = SR.ReadLine()) != null)
                    {
                        LoadedItem = new BufferItem();
                        buff = line.Split(';');

                        // Index 0 is the time, 1–7 are names, 8–14 are RSSI values, 15 is TA and
                        // 16 is GPS. A line with fewer than 17 fields throws and ends loading.
                        // DateTime.Parse and the ToString used in SaveBuffer both use the current
                        // culture.
                        LoadedItem.cas = DateTime.Parse(buff[0]);
                        for(int i=1; i<8; i++) LoadedItem.BTSsNames[i-1]= buff[i];
                        for(int i=8; i<15; i++) LoadedItem.BTSsRSSI[i-8]= buff[i];
                        LoadedItem.TA = buff[15];
                        LoadedItem.GPS = buff[16];

                        AddItem(LoadedItem);                    
                    }
                }
                MessageBox.Show("Soubor byl nahrán", "Informace", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return 1;
            }
            catch
            { 
                MessageBox.Show("Chyba při nahrávání souboru", "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }        
        }


        //funkce pro tisk dat do textového souboru
        public int PrintBuffer(string filename)
        {
            StreamWriter SW = null;

            try
            {
                // Written as UTF-8 and declared as such in the meta tag, so the Czech header text
                // displays correctly.
                SW = new StreamWriter(filename, false, System.Text.Encoding.UTF8);
                SW.Write("<HTML> \n\t<HEAD>\n\t\t");
                SW.Write("<meta http-equiv=\"content-type\" content=\"text/html;charset=utf-8\">\n\t\t");
                SW.Write("<title>GSM NET MONITOR</title>\n\t");
                SW.Write("</HEAD>\n\t");
                SW.Write("<BODY>\n\t\t");
                SW.Write("<FONT FACE=\"Arial\" size=\"8\">\n\t\t");
                SW.Write("<TABLE border = \"1\">\n\t\t\t");
                SW.Write("<TR>\n\t\t\t\t<TD width =\"240\">Čas/Datum</TD><TD width =\"45\">CELL1</TD><TD width =\"45\">CELL2</TD><TD width =\"45\">CELL3</TD><TD width =\"45\">CELL4</TD><TD width =\"45\">CELL5</TD><TD width =\"45\">CELL6</TD><TD width =\"45\">CELL7</TD><TD width =\"35\">RSSI</TD><TD width =\"35\">RSSI</TD><TD width =\"35\">RSSI</TD><TD width =\"35\">RSSI</TD><TD width =\"35\">RSSI</TD><TD width =\"35\">RSSI</TD><TD width =\"35\">RSSI</TD><TD width =\"40\">TA</TD><TD width =\"200\">GPS</TD></TR>\n\t\t\t");

                // Each row follows the 17-column header order: time, seven cells, seven RSSI
                // values, TA and GPS.
                foreach (BufferItem item in Data)
                {
                    SW.Write("<TR>\n\t\t\t\t");
                    SW.Write("<TD width =\"240\">" + item.cas.ToString() + "</TD>");
                    foreach (string field in item.BTSsNames) SW.Write("<TD width =\"45\">" + field + "</TD>");
                    foreach (string field in item.BTSsRSSI) SW.Write("<TD width =\"45\">" + field + "</TD>");
                    SW.Write("<TD width =\"40\">" + item.TA + "</TD>");
                    SW.Write("<TD width =\"200\">" + item.GPS + "</TD>");
                    SW.Write("\n\t\t\t</TR>");
                }
                
                SW.Write("\n\t\t\t</FONT>");
                SW.Write("\n\t\t\t</TABLE>\n\t");
                SW.Write("</BODY>\n</HTML>");
                SW.Close();
                return 1;
            }
            catch
            {
                 if(SW != null) SW.Close();
                MessageBox.Show("Chyba při ukládání souboru", "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }
    }
}
