using System;
using System.Globalization;
using System.Windows.Forms;


namespace GSM_NET_MONITOR
{
    class GPSParams
    {
        //globální proměnné pro zpracování NMEA 0183 zpráv
        public string zemepisna_delka = string.Empty;
        public string polokoule_delky = string.Empty;
        public string zemepisna_sirka = string.Empty;
        public string polokoule_sirky = string.Empty;
        public string viditelne_satelity = string.Empty;
        public string cas = string.Empty;
        public string datum = string.Empty;
        public string rychlost = string.Empty;
        public string smer = string.Empty;
        string varovani = string.Empty;

        //rozparsování zpráv $GPRMC a $GPGGA
        public void ParseGPSMessage(string Input)
        {
            string[] ParsedMessage;

            if (Input.Contains("$GPRMC"))
            {
                // Both sentences are split by comma and read by fixed field position; a sentence
                // cut short before the last field read is dropped and the previous values stay.
                ParsedMessage = Input.Split(',');
                if (ParsedMessage.Length < 10) return;

                cas = ParsedMessage[1];
                datum = ParsedMessage[9];
                varovani = ParsedMessage[2];
                zemepisna_sirka = ParsedMessage[3];
                polokoule_sirky = ParsedMessage[4];
                zemepisna_delka = ParsedMessage[5];
                polokoule_delky = ParsedMessage[6];
                rychlost = ParsedMessage[7];
                smer = ParsedMessage[8];
            }
            else if (Input.Contains("$GPGGA"))
            {
                ParsedMessage = Input.Split(',');
                if (ParsedMessage.Length < 8) return;
                viditelne_satelity = ParsedMessage[7];
            }
        }

        //zobrazení získaných GPS dat
        public void ShowGPSInfo (Label LocationView, Label SatelitesView, Label TimeDateView, Label SpeedView, Label DirView)
        {
                      
            // Time and date are shown only when the time field is ten characters long and the date
            // field six; otherwise the label keeps its previous text.
            if (cas.Length == 10 && datum.Length == 6)
                TimeDateView.Text = "Čas/Datum:  " + datum.Substring(0, 2) + "/" + datum.Substring(2, 2) + "/" + datum .Substring(4,2)
                    + "  " + cas.Substring(0,2) + ":" + cas.Substring(2,2) + ":" + cas.Substring(4,2);
            
            // Position is formatted only when the status field is "A". The latitude is read as two
            // degree digits and the longitude as three; the fraction of a minute after them becomes
            // whole seconds.
            if(varovani=="A")
                LocationView.Text = "Pozice:  " + zemepisna_sirka.Substring(0, 2) + "°" + zemepisna_sirka.Substring(2, 2)
                            + "'" + ((int)(Decimal.Parse(zemepisna_sirka.Substring(4), CultureInfo.InvariantCulture) * 60)).ToString("00") + "\"" + polokoule_sirky + " "
                            + zemepisna_delka.Substring(0, 3) + "°" + zemepisna_delka.Substring(3, 2) + "'"
                            + ((int)(Decimal.Parse(zemepisna_delka.Substring(5), CultureInfo.InvariantCulture) * 60)).ToString("00") + "\"" + polokoule_delky;
            else LocationView.Text = "Pozice: NEZNÁMÁ";
            
            SpeedView.Text = "Rychlost: " + rychlost;

            // An empty course field shows as unknown instead of a blank value.
            if (smer.Length > 0) DirView.Text = "Směr: " + smer; else DirView.Text = "Směr: NEZNÁMÝ";

            SatelitesView.Text = "Viditelné satelity: " + viditelne_satelity;
        }
    }
}
