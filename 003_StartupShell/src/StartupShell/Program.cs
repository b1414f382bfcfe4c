using System;
using System.Collections.Generic;
using System.Windows.Forms;
using StartupShell.Properties;

namespace StartupShell
{

    static class Program
    {
        #region Member
        static private int m_allStreamsListenerPort = 13100;

        static private char[] delims = new[] { '<', '/', '>' };
        static private char[] seperators = new[] { '=' };

        static MagellanShell mS;
        static int counter;

        static StartupShell.SSItemCollection m_ItemCollection;
        #endregion

        [MTAThread]
        static void Main()
        {
            mS = new MagellanShell();

            AllStreamsTcpListener l = new AllStreamsTcpListener(m_allStreamsListenerPort);

            m_ItemCollection = new SSItemCollection();

            mS.BackgroundImageFile = "\\Agilent\\Magellan\\FieldFox_SplashScreen.png";

            // Hide scroll text
            mS.ShowScrollText = false;

            // Disable Progress bar in start screen
            mS.ShowProgressBar = false;

            // Enable Main Status display
            mS.ShowMainStatusText = true;

            // Initializing progress bar
            mS.ProgressBarValue = 0;

            System.Windows.Forms.Timer autoT = new System.Windows.Forms.Timer();
            autoT.Interval = 250;
            autoT.Enabled = false;
            autoT.Tick += new System.EventHandler(x_Tick);
            
            l.m_StreamsReadLine += new AllStreamsTcpListener.AllStreamsInDelegate(OnScrollText);
            Application.Run(mS);
        }

        static void OnScrollText(string line)
        {
            Parse(line);
        }
        static void x_Tick(object sender, EventArgs e)
        {
            counter++;
        }

        private static void Parse(string input)
        {
            #region tag command processing
            // Format of tag input checking consists of a tag prefix <, string, then
            // the suffix /> at the right end i.e. <...../>
            if (((input.StartsWith("<")) && (input.EndsWith("/>"))))
            {
                string[] tokens = input.Trim(delims).Split(seperators);
                tokens[0] = tokens[0].ToUpper();	// enforce case-insensitive
                if (tokens.Length == 1) tokens = new string[] { tokens[0], "" };	// a tag without a value reads as an empty one

                switch (tokens[0])
                {
                    case "TITLE": mS.Title = tokens[1]; break;
                    case "PNAME": mS.ProductNumber = tokens[1]; break;
                    case "PDESC": mS.ProductDescripter = tokens[1]; break;
                    case "PURL": mS.ProductUrl = tokens[1]; break;
                    case "PVER": mS.FirmwareVersion = tokens[1]; break;
                    case "PCPR": mS.CopyrightInfo = tokens[1]; break;
                    case "PIMG": mS.BackgroundImageFile = tokens[1]; break;
                    case "PMSG":
                        string[] MSG = tokens[1].Split(',');
                        if (MSG.Length != 2)
                        {
                            MSG = tokens[1].Split(':');
                        }
                        
                        if ((MSG.Length == 2))
                        {
                            if ((MSG[0].ToUpper() == "ON")) { mS.ShowMainStatusText = true; }
                            else if ((MSG[0].ToUpper() == "OFF")) { mS.ShowMainStatusText = false; }

                            mS.MainStatusText = MSG[1];
                        }
                        break;

                    case "PBAR":
                        string[] ONOFF = tokens[1].Split(',');
                        
                        if ((ONOFF.Length == 2))
                        {
                            if ((ONOFF[0].ToUpper() == "ON")) { mS.ShowProgressBar = true; }
                            else if ((ONOFF[0].ToUpper() == "OFF")) { mS.ShowProgressBar = false; }
                            
                            try { mS.ProgressBarValue = Convert.ToInt32(ONOFF[1]); }
                            catch { }
                        }
                        break;

                    case "PBAUTO":  // PBAUTO = Duration, Begin, End=100
                        string[] RUN = tokens[1].Split(',');
                       
                        if ((RUN.Length == 3))
                        {
                            
                            try
                            {
                                int d = Convert.ToInt32(RUN[0]);
                                int b = Convert.ToInt32(RUN[1]);
                                int e = Convert.ToInt32(RUN[2]);

                                mS.ProgressBarEnd = e; // end and begin must be set before the duration, which resets the progress bar
                                mS.ProgressBarBegin = b;
                                mS.ProgressBarDuration = d;
                                
                            }
                            catch { }
                        }

                        break;

                    case "ITEM":

                        SSItem item = null;    // default
                        string[] parts = tokens[1].Split(',');
                       
                        if (parts.Length == 4)
                        {
                            switch (parts[0])
                            {
                                case "ADD": item = m_ItemCollection.Add(parts[1]); break;
                                case "UPD": item = m_ItemCollection.Find(parts[1]); break;
                                case "RMV": m_ItemCollection.Remove(parts[1]); break;
                                case "CLR": m_ItemCollection.Clear(); break;
                            }
                            
                            if (item != null)
                            {
                                if ((parts[2] != "")) item.status = parts[2];
                                
                                if ((parts[3] != "")) item.description = parts[3];
                            }
                            mS.Items = m_ItemCollection;
                        }
                        break;

                    #region Close
                    case "QUIT":
                        mS.Close(); break; 
                    #endregion

                    case "DBG":
                    case "ACTION":
                        break;

                    default:
                        mS.ScrollingText = input;
                        break;
                }
            }
            #endregion
        }
    }
}
