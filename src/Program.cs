/*
 * Enables visual styles and runs the main window until it is closed.
 */
using System;
using System.Windows.Forms;

namespace GSM_NET_MONITOR
{
    static class Program
    {
        //vstupní bod aplikace
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
