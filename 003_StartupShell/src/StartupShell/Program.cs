/*
 * Entry point that shows the startup form and lets other processes drive it over a local TCP port.
 * Main creates the form, starts an AllStreamsTcpListener on port 13100, sets the initial display
 * state and subscribes OnScrollText before entering the message loop. Each received line reaches
 * Parse on a listener thread. Tag lines of the form <NAME=value/> set form properties or edit the
 * shared item collection, and the form's setters move the repaint onto the UI thread.
 */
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

        /// <summary>
        /// Characters trimmed from both ends of a tag line, and the single separator between tag
        /// name and value.
        /// </summary>
        static private char[] delims = new[] { '<', '/', '>' };
        static private char[] seperators = new[] { '=' };

        static MagellanShell m_Shell;
        static int counter;

        /// <summary>
        /// One collection shared by all connections, handed to the form by reference after every
        /// well-formed ITEM command.
        /// </summary>
        static StartupShell.SSItemCollection m_ItemCollection;
        #endregion

        [MTAThread]
        static void Main()
        {
            m_Shell = new MagellanShell();

            AllStreamsTcpListener listener = new AllStreamsTcpListener(m_allStreamsListenerPort);

            m_ItemCollection = new SSItemCollection();

            m_Shell.BackgroundImageFile = "\\Agilent\\Magellan\\FieldFox_SplashScreen.png";

            // Hide scroll text
            m_Shell.ShowScrollText = false;

            // Disable Progress bar in start screen
            m_Shell.ShowProgressBar = false;

            // Enable Main Status display
            m_Shell.ShowMainStatusText = true;

            // Initializing progress bar
            m_Shell.ProgressBarValue = 0;

            System.Windows.Forms.Timer autoTimer = new System.Windows.Forms.Timer();
            autoTimer.Interval = 250;
            autoTimer.Enabled = false;
            autoTimer.Tick += new System.EventHandler(autoTimer_Tick);
            
            listener.m_StreamsReadLine += new AllStreamsTcpListener.AllStreamsInDelegate(OnScrollText);
            Application.Run(m_Shell);
        }

        static void OnScrollText(string line)
        {
            Parse(line);
        }
        static void autoTimer_Tick(object sender, EventArgs e)
        {
            counter++;
        }

        /// <summary>
        /// Accepts only lines that start with &lt; and end with /&gt;; any other line is ignored.
        /// Trimming removes every &lt;, / and &gt; at either end, and the rest is split on =, e.g.
        /// &lt;TITLE=Hello/&gt; gives TITLE and Hello. A value containing = is cut at that sign,
        /// since only the second piece is read, and only the tag name is upper-cased.
        /// </summary>
        private static void Parse(string input)
        {
            #region tag command processing
            // Format of tag input checking consists of a tag prefix <, string, then
            // the suffix /> at the right end i.e. <...../>
            if (input.StartsWith("<") && input.EndsWith("/>"))
            {
                string[] tokens = input.Trim(delims).Split(seperators);
                tokens[0] = tokens[0].ToUpper();	// enforce case-insensitive
                if (tokens.Length == 1) tokens = new string[] { tokens[0], "" };	// a tag without a value reads as an empty one

                switch (tokens[0])
                {
                    case "TITLE": m_Shell.Title = tokens[1]; break;
                    case "PNAME": m_Shell.ProductNumber = tokens[1]; break;
                    case "PDESC": m_Shell.ProductDescripter = tokens[1]; break;
                    case "PURL": m_Shell.ProductUrl = tokens[1]; break;
                    case "PVER": m_Shell.FirmwareVersion = tokens[1]; break;
                    case "PCPR": m_Shell.CopyrightInfo = tokens[1]; break;
                    case "PIMG": m_Shell.BackgroundImageFile = tokens[1]; break;
                    // The value is a visibility flag and a text, separated by a comma, or by a
                    // colon when the comma split does not give exactly two parts, e.g. ON,Booting.
                    // An unrecognized first part keeps the current visibility, but the text is
                    // still set.
                    case "PMSG":
                        string[] MSG = tokens[1].Split(',');
                        if (MSG.Length != 2)
                        {
                            MSG = tokens[1].Split(':');
                        }
                        
                        if (MSG.Length == 2)
                        {
                            if (MSG[0].ToUpper() == "ON") { m_Shell.ShowMainStatusText = true; }
                            else if (MSG[0].ToUpper() == "OFF") { m_Shell.ShowMainStatusText = false; }

                            m_Shell.MainStatusText = MSG[1];
                        }
                        break;

                    // The value is ON or OFF plus a percent, e.g. ON,40; a bad number is ignored,
                    // while the visibility change still applies.
                    case "PBAR":
                        string[] ONOFF = tokens[1].Split(',');
                        
                        if (ONOFF.Length == 2)
                        {
                            if (ONOFF[0].ToUpper() == "ON") { m_Shell.ShowProgressBar = true; }
                            else if (ONOFF[0].ToUpper() == "OFF") { m_Shell.ShowProgressBar = false; }
                            
                            try { m_Shell.ProgressBarValue = Convert.ToInt32(ONOFF[1]); }
                            catch { }
                        }
                        break;

                    // Duration is in seconds, because the form's timer multiplies it by 1000; e.g.
                    // <PBAUTO=10,0,100/> fills the bar over about ten seconds. A non-numeric part
                    // skips the whole command, since every conversion happens before any setter
                    // runs.
                    case "PBAUTO":  // PBAUTO = Duration, Begin, End=100
                        string[] RUN = tokens[1].Split(',');
                       
                        if (RUN.Length == 3)
                        {
                            
                            try
                            {
                                int d = Convert.ToInt32(RUN[0]);
                                int b = Convert.ToInt32(RUN[1]);
                                int e = Convert.ToInt32(RUN[2]);

                                m_Shell.ProgressBarEnd = e; // end and begin must be set before the duration, which resets the progress bar
                                m_Shell.ProgressBarBegin = b;
                                m_Shell.ProgressBarDuration = d;
                                
                            }
                            catch { }
                        }

                        break;

                    case "ITEM":

                        SSItem item = null;    // default
                        // Every verb requires exactly four comma-separated parts, e.g.
                        // ADD,net,OK,Network or CLR,,,, and verbs are case-sensitive. ADD of an
                        // existing id updates that item, UPD of an unknown id does nothing, and an
                        // empty status or description keeps the old value.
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
                                if (parts[2] != "") item.status = parts[2];
                                
                                if (parts[3] != "") item.description = parts[3];
                            }
                            // Reassigned after each four-part ITEM command, including unknown
                            // verbs, which triggers a full repaint.
                            m_Shell.Items = m_ItemCollection;
                        }
                        break;

                    #region Close
                    case "QUIT":
                        m_Shell.Close(); break; 
                    #endregion

                    // These tags are accepted and ignored, so they are not echoed to the log.
                    case "DBG":
                    case "ACTION":
                        break;

                    default:
                        // Unknown tags are shown in the log as the whole raw line.
                        m_Shell.ScrollingText = input;
                        break;
                }
            }
            #endregion
        }
    }
}
