/*
 * Turns modem text responses into per-cell records and link values, then writes them into WinForms
 * controls. LoadOverview fills BTSList from a comma-separated cell overview. LoadMoni sets TS and
 * TA, and LoadCSQMessage sets BER. ShowStoredOverview, ShowTA_TS and ShowCSQParams only read these
 * shared fields, so each should run after its matching Load call. PrepareMessage is a separate
 * static filter that reduces raw text to the characters the parsers need.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace GSM_NET_MONITOR
{
    /// <summary>
    /// One cell record. Every field is a string copied verbatim from the overview response, except
    /// RSSI, which LoadOverview converts or sets to "N/A".
    /// </summary>
    class BTSParams
    {
        public string MobileCountryCode = string.Empty;
        public string MobileNetworkCode = string.Empty;
        public string LocalAreaIdentity = string.Empty;
        public string CellID = string.Empty;
        public string BaseStationIdentityCode = string.Empty;
        public string Channel = string.Empty;
        public string RSSI = string.Empty;
        public string C1 = string.Empty;
        public string C2 = string.Empty;
    }

    class BTSParamsList
    {
        //globální proměnné
        public System.Windows.Forms.ListView viewer;                            //listview pro náhled uložených BTS     
        /// <summary>
        /// Holds BTSParams in response order. Each LoadOverview clears and refills it. The
        /// constructor argument only sets the starting capacity.
        /// </summary>
        public ArrayList BTSList = new ArrayList(7);                            //buffer pro uložené BTS
        public GSMreadState ModemStatus = GSMreadState.GSMIddle;                //stav modemu
        public string BER = "N/A";                                              //chybovost kanálu
        public string TA = "N/A";                                               //vzdálenost od BTS
        public string TS = "N/A";                                               //aktuálně zvolený timeslot
        /// <summary>
        /// BER codes index this table as a range: entry i is the lower bound shown for code i, and
        /// entry i+1 is the upper bound. Percentages use a decimal comma.
        /// </summary>
        public static string[] BERs = new string[] { "0%", "0,2%", "0,4%", "0,8%", "1,6%", "3,2%", "6,4%", "12,8%", "25,6%" };  //převodní tabulka
        
        
        
        //funkce pro odstranění nežádoucích znaků zpráv
        public static string PrepareMessage(string InputMessage)                
        {
            string FilteredMessage = string.Empty;
            bool CutOFF = false;

            foreach (char inchar in InputMessage)
            {
                // The colon itself is dropped, but it switches on keeping the letters A–F for the
                // rest of the input. Digits, commas and minus signs are kept everywhere. For
                // example, "+CSQ: 18,0" becomes "18,0", because the C before the colon is still
                // discarded.
                if(inchar==':') CutOFF = true;

                if (char.IsDigit(inchar) || (inchar == ','))
                {
                    FilteredMessage += inchar;
                    continue;
                }
                if (inchar == '-')
                {
                    FilteredMessage += inchar;
                    continue;
                }
                if (CutOFF && (inchar >= 'A' && inchar <= 'F')) FilteredMessage += inchar;
            }
            return FilteredMessage;
        }
        

        //zpracování odpovědi s parametry obsluhující buňky
        public void LoadMoni(string Input)
        {
            string Current = string.Empty;
            // Splitting on spaces, dropping empty words and joining the rest with commas makes
            // both spaces and commas act as separators. The join leaves a trailing comma, so the
            // final split ends with an empty element.
            string[] Params = Input.Split(' ');

            foreach (string word in Params)
                if (word != "") Current += word + ',';

            Params = Current.Split(',');
            
            //testuje, zda odpověď obsahuje dostupné informace. Pokud ne, vloží N/A
            if (Params.Length == 49)
            {
                TS = Params[40];
                TA = Params[41];
            }
            else
            {
                TS = "N/A";
                TA = "N/A";
            }
        }
        
        //zobrazení TS podle kódu, dále přepočtu TA do vzdálenosti v metrech
        public void ShowTA_TS(TextBox TimeAdvance, TextBox TimeSlot)
        {
            TimeSlot.Text = TS;
            
            try
            {
                // A TA of 3 gives "1641m - 2188m". "N/A" or any other non-integer text fails to
                // parse and shows "N/A".
                int Temp = Int32.Parse(TA);
                TimeAdvance.Text = ((Temp * 547).ToString()) + "m - "
                        + (((Temp + 1) * 547).ToString()) + "m";
            }
            catch { TimeAdvance.Text = "N/A"; }    
        }


        //zobrazení tabulky systémových parametrů 
        public void ShowStoredOverview()
        {
            // Rows are rebuilt from scratch. Columns run from country code to C2 in the order of
            // BTSParams, and viewer must be assigned before this is called.
            viewer.Items.Clear();
            ListViewItem LineItem;
            
            foreach(BTSParams line in BTSList)
            {
                LineItem = new ListViewItem();
                LineItem.Text = line.MobileCountryCode;
                LineItem.SubItems.Add(line.MobileNetworkCode);
                LineItem.SubItems.Add(line.LocalAreaIdentity);
                LineItem.SubItems.Add(line.CellID);
                LineItem.SubItems.Add(line.BaseStationIdentityCode);
                LineItem.SubItems.Add(line.Channel);
                LineItem.SubItems.Add(line.RSSI);
                LineItem.SubItems.Add(line.C1);
                LineItem.SubItems.Add(line.C2);
                viewer.Items.Add(LineItem);
            }
            viewer.Refresh();
        }

        //zpracování response zprávy s přehledem buněk
        //rozdělí zprávu na tuple struktury BTSParams
        public void LoadOverview(string Input)
        {
            int InnerLoopIdx = 0;
            string[] CCIDparams = Input.Split(',');

            BTSParams temp = new BTSParams();
            BTSList.Clear();

            foreach (string param in CCIDparams)
            {
                // Fields are consumed in groups of nine. The ninth field completes a record, adds
                // it to the list and resets the counter. If the response ends with fewer than nine
                // leftover fields, that partial record is never added.
                InnerLoopIdx++;                 
                switch (InnerLoopIdx)
                {
                    case 1:
                        temp.MobileCountryCode = param;
                        break;
                    case 2:
                        temp.MobileNetworkCode = param;
                        break;
                    case 3:
                        temp.LocalAreaIdentity = param;
                        break;
                    case 4:
                        temp.CellID = param;
                        break;
                    case 5:
                        temp.BaseStationIdentityCode = param;
                        break;
                    case 6:
                        temp.Channel = param;
                        break;
                    case 7:
                        try
                        {
                            // A raw value of 40 is stored as "-73". Non-numeric text is stored as
                            // "N/A".
                            temp.RSSI = (Int32.Parse(param) - 113).ToString();
                        }
                        catch { temp.RSSI = "N/A"; }
                        break;
                    case 8:
                        temp.C1 = param;
                        break;
                    case 9:
                        temp.C2 = param;                        
                        InnerLoopIdx = 0;
                        BTSList.Add(temp);
                        temp = new BTSParams();
                        break;
                }                                         
            }
        }

        //zpracování odpověď +CSQ
        public void LoadCSQMessage(string input)
        {
            string[] Params = input.Split(',');

            // Only a two-part "x,y" reply is read, and the second part is the BER code. With any
            // other part count, the previous BER is kept.
            if (Params.Length == 2)
            {
                try
                {
                    Int32 RawBER = Int32.Parse(Params[1]);
                    
                    if (RawBER == 99)
                    {
                        BER = "N/A";
                        return;
                    }

                    BER = RawBER.ToString();
                }
                catch { BER = "N/A"; }
            }
        }
        
        //zobrazení CSQ parametrů jako řetězec výsledků
        public void ShowCSQParams(TextBox field_low, TextBox field_hi)
        {
            if (BER != "N/A" && BER!= string.Empty)
            {
                // BER "3" shows "0,8%" as the low bound and "1,6%" as the high bound.
                int index = Int32.Parse(BER);
                field_low.Text = BERs[index];
                field_hi.Text = BERs[index + 1];
            }
            else
            {
                field_low.Text = "N/A";
                field_hi.Text = "N/A";
            }
        }
    }
}
