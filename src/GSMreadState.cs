namespace GSM_NET_MONITOR
{
    //stav modemu: na kterou odpověď se právě čeká
    enum GSMreadState
    {
        /// <summary>
        /// Only in this state does the timer send unprompted; the other states wait for a reply
        /// ending in OK or ERROR.
        /// </summary>
        GSMIddle,                                                           //nic neodesláno, další takt spustí nový cyklus
        GSMMoni,                                                            //čeká se na odpověď AT^MONI
        GSMSmonc,                                                           //čeká se na odpověď AT^SMONC
        GSMCsq                                                              //čeká se na odpověď AT+CSQ
    }
}
