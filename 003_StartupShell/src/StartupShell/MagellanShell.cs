/*
 * Full-screen form that paints a startup screen: background image, title, product texts, a list of
 * status items, an optional progress bar, a status line and a scrolling text log. Each public
 * property stores its value and then repaints only the region that value occupies. The private
 * Invalidate and Refresh helpers move that repaint onto the UI thread, so the properties may be
 * set from worker threads. On load, a command script beside the executable is read on a
 * thread-pool thread; it can set the image, run programs, sleep and change the memory division. A
 * 200 ms timer advances an automatic progress run defined by ProgressBarBegin, ProgressBarEnd and
 * ProgressBarDuration.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace StartupShell
{
    public partial class MagellanShell : Form
    {
        #region Native Interfaces
        /// <summary>
        /// Platform calls into the Windows CE core library; the SYSMEMDIV script command uses them
        /// to read the current store and RAM page counts and to set a new store page count.
        /// </summary>
        [DllImport("CoreDll.dll")]
        public extern static int GetSystemMemoryDivision(ref uint lpdwStorePages, ref uint lpdwRamPages, ref uint lpdwPageSize);

        [DllImport("CoreDll.dll")]
        public extern static int SetSystemMemoryDivision(uint lpdwStorePages);

        /// <summary>
        /// Called only from SetCursorOffscreen, to move the pointer to a fixed position.
        /// </summary>
        [DllImport("CoreDll.dll")]
        public extern static bool SetCursorPos(int X, int Y);	// set Cursor Position
        #endregion

        #region Member
        private Bitmap m_backgroundImage;
        private Font m_fontScrollText;
        private Font m_fontTitle;
        private Font m_fontProductNumber;
        private Font m_fontProductDescription;
        private Font m_fontCopyright;
        private Font m_fontUrl;
        private Font m_fontMainStatusText;
        private Font m_fontWingDing;

        /// <summary>
        /// Counts every append to ScrollingText and is never reset, so once it reaches
        /// m_maxScrollLines every further append drops the oldest entry.
        /// </summary>
        private int m_Lines;
        /// <summary>
        /// Log text built by ScrollingText as newline-separated entries; each entry is appended
        /// with a leading newline.
        /// </summary>
        private string m_scrollText;
        private Rectangle m_scrollTextArea;
        /// <summary>
        /// Set to 20 in the constructor; it controls both the trimming in ScrollingText and the
        /// height of m_scrollTextArea.
        /// </summary>
        private int m_maxScrollLines;
      
        /// <summary>
        /// Recomputed on every resize by splashScreen_Resize; these rectangles also serve as the
        /// regions passed to Invalidate by the property setters.
        /// </summary>
        private Rectangle m_progressBarArea;
        private Rectangle m_mainStatusArea;
        private Rectangle m_productArea;

        private SolidBrush m_ProductBrush;
        private SolidBrush m_progressBarBrush;
        /// <summary>
        /// Single-character marks drawn with m_fontWingDing for items whose status is exactly "OK"
        /// or "FAIL".
        /// </summary>
        private string m_OK;
        private string m_FAIL;
        private int m_cycle;

        private bool m_showScrollText;
        private string m_mainStatusText;
        private string m_firmWareVersion;
        private string m_title;
        private string m_productNumber;
        private string m_productDescripter;
        private string m_productUrl;
        private string m_copyrightInfo;

        private int m_progressBarValue;
        /// <summary>
        /// Length of an automatic progress run in seconds; the timer multiplies it by 1000 to
        /// compare it with elapsed milliseconds.
        /// </summary>
        private int m_progressDuration;
        /// <summary>
        /// Number of timer ticks since the current automatic run started; reset to 0 by
        /// ProgressBarDuration.
        /// </summary>
        private int m_autoDuration;
        private bool m_showProgressBar;
        private bool m_showMainStatusText;
        private SSItemCollection m_itemCollection;
        #endregion

        #region Properties
        /// <summary>
        /// Write-only; a path that does not exist is ignored, and the previous image is kept.
        /// </summary>
        public string BackgroundImageFile
        {
            set
            {
                if (File.Exists(value))
                {
                    m_backgroundImage = new Bitmap(value);
                    InvalidateImage();
                }
            }
        }

        public bool ShowScrollText
        {
            get
            {
                return (m_showScrollText);
            }
            set
            {
                m_showScrollText = value;
                RefreshText();
            }
        }

        public string MainStatusText
        {
            get
            {
                return (m_mainStatusText);
            }
            set
            {
                m_mainStatusText = value;
                InvalidateSplashScreen(m_mainStatusArea);
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return (m_firmWareVersion);
            }
            set
            {
                m_firmWareVersion = value;
                InvalidateSplashScreen(m_productArea);
            }
        }

        public string Title
        {
            get
            {
                return (m_title);
            }
            set
            {
                m_title = value;
                InvalidateSplashScreenArea();
            }
        }

        public string ProductNumber
        {
            get
            {
                return (m_productNumber);
            }
            set
            {
                m_productNumber = value;
                InvalidateSplashScreen(m_productArea);
            }
        }

        public string ProductDescripter
        {
            get
            {
                return (m_productDescripter);
            }
            set
            {
                m_productDescripter = value;
                InvalidateSplashScreen(m_productArea);
            }
        }

        public string ProductUrl
        {
            get
            {
                return (m_productUrl);
            }
            set
            {
                m_productUrl = value;
                InvalidateSplashScreen(m_productArea);
            }
        }

        public string CopyrightInfo
        {
            get
            {
                return (m_copyrightInfo);
            }
            set
            {
                m_copyrightInfo = value;
                InvalidateSplashScreenArea();
            }
        }

        /// <summary>
        /// Clamps the value to 0..100 before storing it, e.g. 150 becomes 100 and -5 becomes 0; the
        /// area is repainted only when the clamped value differs from the stored one.
        /// </summary>
        public int ProgressBarValue
        {
            get
            {
                return (m_progressBarValue);
            }
            set
            {
                if (value > 100)
                {
                    value = 100;
                }
                if (value < 0)
                {
                    value = 0;
                }
                if (value != m_progressBarValue)
                {
                    m_progressBarValue = value;
                    InvalidateSplashScreen(m_progressBarArea);
                }
            }
        }

        /// <summary>
        /// Start and end percent of an automatic run. A nonzero ProgressBarEnd is what makes
        /// m_timer1_Tick advance the bar, and the tick sets it back to 0 when the run is complete.
        /// </summary>
        public int ProgressBarBegin
        {
            get;
            set;
        }

        public int ProgressBarEnd
        {
            get;
            set;
        }

        public int ProgressBarDuration
        {
            get
            {
                return (m_progressDuration);
            }
            // Starts a new automatic run. The tick counter restarts and, if an end is set, the bar
            // jumps to ProgressBarBegin without a repaint, so Begin and End must already hold
            // their new values.
            set
            {
                m_progressDuration = value;
                m_autoDuration = 0;
                if (ProgressBarEnd != 0)
                {
                    m_progressBarValue = ProgressBarBegin;
                }
            }

        }
      
        public bool ShowProgressBar
        {
            get
            {
                return (m_showProgressBar);
            }
            set
            {
                m_showProgressBar = value;
                InvalidateSplashScreen(m_progressBarArea);
            }
        }

        public string ScrollingText
        {
            get
            {
                return (m_scrollText);
            }
            set
            {
                // Trimming removes everything up to and including the first newline, which is the
                // oldest entry; because entries start with a newline, the first trim removes only
                // the empty line at the start. An entry containing its own newlines still counts
                // as one.
                m_Lines++;
                if (m_Lines >= m_maxScrollLines)
                {
                    int nIndex = m_scrollText.IndexOf(NewLine());
                    m_scrollText = m_scrollText.Substring(nIndex + 1);
                }
                m_scrollText += NewLine() + value;
                // While the log is hidden, text still accumulates; it appears the next time
                // ShowScrollText is set to true.
                if (m_showScrollText)
                {
                    RefreshText();
                }
            }
        }

        /// <summary>
        /// Write-only; the form keeps the caller's collection reference and paints from it, so
        /// later changes to that collection show only at the next repaint.
        /// </summary>
        public SSItemCollection Items
        {
            set
            {
                m_itemCollection = value;
                InvalidateSplashScreenArea();
            }
        }

        public bool ShowMainStatusText
        {
            get
            {
                return (m_showMainStatusText);
            }
            set
            {
                m_showMainStatusText = value;
                InvalidateSplashScreen(m_mainStatusArea);
            }
        }
        #endregion

        /// <summary>
        /// The explicit resize call builds the fonts, brushes and layout rectangles before the
        /// first paint. It must come after the m_maxScrollLines assignment, which sizes the scroll
        /// area.
        /// </summary>
        public MagellanShell()
        {
            InitializeComponent();
          
            #region Settings
            m_maxScrollLines = 20;
            m_mainStatusText = "";
            #endregion
            splashScreen_Resize(this, EventArgs.Empty);
        }

        private void MagellanShell_Load(object sender, EventArgs e)
        {
            SetCursorOffscreen();

            string exe     = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;                                        // Get the full name of the currently executing assembly
            // The script is the executable's own path with the extension replaced by .txt, e.g.
            // \Dir\App.exe gives \Dir\App.txt. It is processed off the UI thread because its
            // commands can block.
            string ini     = Path.GetDirectoryName(exe) + "\\" + Path.GetFileNameWithoutExtension(exe) + ".txt";                        // Get the name of the .ini file we need to pull

            // Read in INI file for custom splash screen
            if (File.Exists(ini))
            {
                ThreadPool.QueueUserWorkItem(ProcessINIFile, ini);
            }
        }


        /// <summary>
        /// Reads the script line by line and runs each command in order; SLEEP and foreground
        /// commands block this worker until they finish, so later lines wait for them. Lines
        /// starting with # are skipped. A line beginning with a space yields an empty first token
        /// and is skipped too.
        /// </summary>
        private void ProcessINIFile(object obj)
        {
            // Process lines in INI file
            string ini = (string)obj;
            using (TextReader tr = new StreamReader(ini))
            {
                string line;

                while ((line = tr.ReadLine()) != null)
                {
                    // Read until end of file
                    if (line.StartsWith("#"))
                        continue;   // Skip the commented lines

                    string[] tokens = line.Split(new char[] { ' ' });
                    // The keyword is the text before the first space, upper-cased, so keywords are
                    // case-insensitive; the argument is everything after the keyword with leading
                    // spaces removed.
                    string token    = tokens[0].ToUpper().Trim();

                    if (token.Length == 0)
                        continue;

                    switch (token)
                    {
                        case "SPLASH":                  // format : SPLASH <file name>
                            string imageName = line.Substring(token.Length).TrimStart(new char[] { ' ' });
                            // A name not starting with a backslash is taken relative to the
                            // executable's directory, e.g. logo.png becomes <exe dir>\logo.png.
                            if (!imageName.StartsWith("\\"))
                            {
                                // Splash file need to be with full path
                                string exe = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                                imageName = Path.GetDirectoryName(exe) + "\\" + imageName;
                            }

                            BackgroundImageFile = imageName;
                            break;

                        case "FGEXE":                   // format : FGEXE <command line>
                            ExecuteCommand(line.Substring(token.Length).TrimStart(new char[] { ' ' }), false, false);
                            break;

                        case "FGEXE_EXIT1":             // format : FGEXE_EXIT1 <command line>
                            // Closes the form only when the foreground command exits with code 1;
                            // a launch failure returns -1 and the script continues. CloseDown only
                            // queues the close, and the short sleep gives the UI thread time to
                            // run it while this loop keeps reading.
                            if (ExecuteCommand(line.Substring(token.Length).TrimStart(new char[] { ' ' }), false, false) != 1)
                                break;
                            CloseDown();
                            Thread.Sleep(50);
                            break;

                        case "BGEXE":                   // format : BGEXE <command line>
                            ExecuteCommand(line.Substring(token.Length).TrimStart(new char[] { ' ' }), true, false);
                            break;

                        case "FGCMD":                   // format : FGCMD <command line>
                            ExecuteCommand(line.Substring(token.Length).TrimStart(new char[] { ' ' }), false, true);
                            break;

                        case "BGCMD":                   // format : BGCMD <command line>
                            ExecuteCommand(line.Substring(token.Length).TrimStart(new char[] { ' ' }), true, true);
                            break;

                        case "SLEEP":                   // format : SLEEP <delay in ms>
                            // The delay is taken from the second space-separated word; a value of
                            // 0 skips the sleep.
                            int ms = Convert.ToInt32(tokens[1]);
                            if (ms == 0)
                                break;
                            System.Threading.Thread.Sleep(ms);
                            break;

                        case "SYSMEMDIV":               // format : SYSMEMDIV <percentage of total memory given to store pages>

                            uint dwStore = 0;
                            uint dwRam = 0;
                            uint dwPageSize = 0;
                            // The argument is the percentage of all pages to give to the store:
                            // with 1000 store pages, 3000 RAM pages and 25, the new store count is
                            // (1000 + 3000) * 25 / 100 = 1000 pages.
                            uint nMADiv = Convert.ToUInt32(tokens[1]);

                            GetSystemMemoryDivision(ref dwStore, ref dwRam, ref dwPageSize);

                            dwStore = (dwStore + dwRam) * nMADiv / 100;

                            SetSystemMemoryDivision(dwStore);
                            break;

                        default:
                            ShowScrollText = true;
                            // Any unknown keyword makes the log visible and appends the script
                            // path and the offending line.
                            ScrollingText = ini + " : Syntax Error\n ->" + line + "\n";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits cmdline at its first space into program and arguments; with no space, the whole
        /// string is the program. With bg true, the process starts without waiting and 0 is
        /// returned; otherwise the method waits and returns the exit code. Any exception is logged
        /// to the now visible scroll text, and -1 is returned.
        /// </summary>
        private int ExecuteCommand(string cmdline, bool bg, bool shell)
        {
            int returnValue = 0;
            int start = cmdline.IndexOf(' ');
            System.Diagnostics.ProcessStartInfo psi = null;

            if (start == -1)
            {
                psi = new System.Diagnostics.ProcessStartInfo(cmdline, "");
            }
            else if (shell)
            {
                // With shell true, the interpreter path and the program name together form the
                // file name, and only the text after the first space is passed as arguments.
                psi = new System.Diagnostics.ProcessStartInfo("\\Windows\\cmd.exe " + cmdline.Substring(0, start), cmdline.Substring(start + 1));
            }
            else
            {
                psi = new System.Diagnostics.ProcessStartInfo(cmdline.Substring(0, start), cmdline.Substring(start + 1));
            }
            psi.UseShellExecute = shell;


            try
            {
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi);
                if (!bg)
                {
                    p.WaitForExit();
                    returnValue = p.ExitCode;
                }
            }
            catch (Exception e)
            {
                ShowMainStatusText = true;
                ShowScrollText = true;
                ScrollingText = "Error executing " + cmdline + "\n";
                // The message and then the full exception text are logged as two separate entries.
                ScrollingText = e.ToString();
                returnValue = -1;
            }
            return returnValue;
        }

        #region Painting Routines (event handlers)

        /// <summary>
        /// Fonts and brushes are created on the first call only, detected by the status font still
        /// being null. The rectangles are recomputed on every call from the current Width and
        /// Height.
        /// </summary>
        void splashScreen_Resize(object sender, EventArgs e)
        {
            if (m_fontMainStatusText == null)
            {
                string fontName = "Arial";
                m_fontTitle = new Font(fontName, 18, FontStyle.Bold);
                m_fontProductNumber = new Font(fontName, 24, FontStyle.Bold);
                m_fontProductDescription = new Font(fontName, 18, FontStyle.Bold);
                m_fontCopyright = new Font(fontName, 8, FontStyle.Regular);
                m_fontUrl = new Font(fontName, 12, FontStyle.Regular);
                m_fontMainStatusText = new Font(fontName, 10, FontStyle.Italic);
                m_fontScrollText = new Font("Courier", 8, FontStyle.Regular);
                m_fontWingDing = new Font("Wingdings", 24, FontStyle.Bold);

                m_ProductBrush = new SolidBrush(Color.FromArgb(156, 132, 24));
                m_progressBarBrush = new SolidBrush(Color.FromArgb(247, 214, 148));

                m_OK = "ü"; 
                m_FAIL = "û";

                m_autoDuration = 0;

            }


            ///////////////////////////////////////////////
            // Setup areas
            ///////////////////////////////////////////////
            int nMaxScrollSize = (int)(m_fontScrollText.Size + 6) * m_maxScrollLines;
            // The scroll area height is (8 + 6) * 20 = 280 pixels for the 8-point font and 20
            // lines. On a 480-pixel form it starts at 480 - 40 - 280 = 160 and spans the left half
            // of the width.
            m_scrollTextArea = new Rectangle(2, 
                                              Height - 40 - nMaxScrollSize, 
                                              Width / 2 - 1, 
                                              nMaxScrollSize);

            // area for Main Status
            m_mainStatusArea = new Rectangle(1, 448, Width * 2 / 4 - 2, 16);

            // The status line and progress bar sit at fixed y positions 448 and 464, fitted to the
            // 480-pixel design height. With a 640-pixel width the bar is 640 * 3 / 4 - 2 = 478
            // wide, and the product texts start at the horizontal middle.
            m_progressBarArea = new Rectangle(1, 464, Width * 3 / 4 - 2, 16);
            m_productArea = new Rectangle(Width / 2, 250, 320, 100);
            ///////////////////////////////////////////////            
        }


        /// <summary>
        /// Paints everything from stored state on each call, so any property can be redrawn at any
        /// time; the system clips the output to the invalidated rectangle.
        /// </summary>
        void splashScreen_Paint(object sender, PaintEventArgs e)
        {

            Graphics g = e.Graphics;

            g.DrawString(m_title, m_fontTitle, new SolidBrush(Color.Black), 2, 2);
            DrawStringShadow(m_productNumber, g, m_fontProductNumber, m_productArea.X, m_productArea.Y, 2);
            DrawStringShadow(m_productDescripter, g, m_fontProductDescription, m_productArea.X, m_productArea.Y + 32, 1);
            DrawStringShadow(m_productUrl, g, m_fontUrl, m_productArea.X, m_productArea.Y + 60, 0);
            DrawStringShadow(m_firmWareVersion, g, m_fontUrl, m_productArea.X, m_productArea.Y + 80, 0);
            DrawStringShadow(m_copyrightInfo, g, m_fontCopyright, m_productArea.X, 432, 0);

            if (m_showProgressBar)
            {
                //////////////////////
                // draw Progress Bar 
                StringBuilder sb = new StringBuilder();
                // The fill width scales the inner width by the percent: at 50% on a 478-pixel
                // area, (478 - 4) * 50 / 100 = 237 pixels. The percent text starts at the bar's
                // midpoint.
                int nBarWidth = (m_progressBarArea.Width - 4) * m_progressBarValue / 100;
                g.FillRectangle(m_progressBarBrush, m_progressBarArea.X + 2, m_progressBarArea.Y + 2, nBarWidth, m_progressBarArea.Height - 4);

                ////////////////////////
                // Draw Progres Text  
                sb.AppendFormat("{0}%", m_progressBarValue);
                g.DrawString(sb.ToString(), m_fontMainStatusText, new SolidBrush(Color.Black), m_progressBarArea.X + m_progressBarArea.Width / 2, m_progressBarArea.Y);
            }

            if (m_showMainStatusText)
            {
                /////////////////////////////////////////////
                // Draw Main Status
                g.DrawString(m_mainStatusText, m_fontMainStatusText, new SolidBrush(Color.White), m_mainStatusArea.X, m_mainStatusArea.Y);
            }

            if (m_itemCollection != null)
            {
                ////////////////////////
                // Draw Items, one line each: mark or status, then description
                int y = 40;
                foreach (SSItem item in m_itemCollection)
                {
                    if (item.status == "OK") { g.DrawString(m_OK, m_fontWingDing, new SolidBrush(Color.Black), 2, y); }
                    else if (item.status == "FAIL") { g.DrawString(m_FAIL, m_fontWingDing, new SolidBrush(Color.Black), 2, y); }
                    else { g.DrawString(item.status, m_fontUrl, new SolidBrush(Color.Black), 2, y + 8); }
                    g.DrawString(item.description, m_fontUrl, new SolidBrush(Color.Black), 40, y + 8);
                    y += 32;
                }
            }

            if (m_showScrollText)
            {
                ////////////////////////
                // Draw Scroll Text
                // define scroll text area
                Region oldRegion = g.Clip;
                g.Clip = new Region(m_scrollTextArea);
                g.DrawString(m_scrollText, m_fontScrollText, new SolidBrush(Color.Black), m_scrollTextArea.Left, m_scrollTextArea.Top);
                g.Clip = oldRegion;
            }
        }
        #endregion

        #region SplashScreen Change (async function)

        /// <summary>
        /// Delegate types the helpers below use to call themselves again on the UI thread.
        /// </summary>
        private delegate void VoidSplashScreenDelegate(Rectangle r);
        private delegate void VoidSplashScreenArea();
        private delegate void RefreshTextDelegate();
        private delegate void VoidImage();
        private delegate void CloseDelegate();

        #endregion

        /// <summary>
        /// The same separator is used for appending and for trimming in ScrollingText, so the two
        /// always agree.
        /// </summary>
        char NewLine()
        {
            return '\n';
        }

        /// <summary>
        /// Repaints the whole picture box immediately; from a worker thread the call is queued with
        /// BeginInvoke and returns at once.
        /// </summary>
        private void InvalidateSplashScreenArea()
        {
            if (InvokeRequired)
            {
                m_splashScreen.BeginInvoke(new VoidSplashScreenArea(InvalidateSplashScreenArea));
                return;
            }
            m_splashScreen.Invalidate();
            m_splashScreen.Update();
        }
        private void InvalidateImage()
        {
            if (InvokeRequired)
            {
                m_splashScreen.BeginInvoke(new VoidImage(InvalidateImage));
                return;
            }
            m_splashScreen.Image = m_backgroundImage;
            m_splashScreen.Invalidate();
            m_splashScreen.Update();
        }

        /// <summary>
        /// Unlike the other helpers, this one uses Invoke, so a worker thread setting a property
        /// waits until the area has been repainted.
        /// </summary>
        private void InvalidateSplashScreen(Rectangle r)
        {
            if (InvokeRequired)
            {
                Invoke(new VoidSplashScreenDelegate(InvalidateSplashScreen), new object[] { r });
                return;
            }
            m_splashScreen.Invalidate(r);
            m_splashScreen.Update();
        }

        /// <summary>
        /// Only invalidates, without calling Update, so the log repaints on the next normal paint
        /// cycle rather than immediately.
        /// </summary>
        private void RefreshText()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RefreshTextDelegate(RefreshText));
                return;
            }
            m_splashScreen.Invalidate(m_scrollTextArea);
        }

        /// <summary>
        /// Lets the script worker close the form, since Close has to run on the UI thread.
        /// </summary>
        private void CloseDown()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new CloseDelegate(CloseDown));
                return;
            }
            Close();
        }

        /// <summary>
        /// Escape toggles the log; q (lower case only) closes the form, which ends Application.Run.
        /// </summary>
        private void MagellanShell_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                ShowScrollText = !ShowScrollText;
            }
            if (e.KeyChar == 'q')
            {
                Close();
            }
        }

        #region Drawing Helper

        /// <summary>
        /// Draws a gray copy offset by shadowPix pixels to the right and down, then the text itself
        /// in the product color on top; a shadowPix of 0 draws no shadow.
        /// </summary>
        private void DrawStringShadow(string str, Graphics g, Font font, int x, int y, int shadowPix)
        {
            if (shadowPix != 0)
            {
                g.DrawString(str, font, new SolidBrush(Color.Gray), x + shadowPix, y + shadowPix);
            }
            g.DrawString(str, font, m_ProductBrush, x, y);
        }

        /// <summary>
        /// Works like DrawStringShadow, but wraps the text inside drawingArea and draws it in
        /// white.
        /// </summary>
        private static void DrawStringShadowInRectangle(string str, Graphics g, Font font, Rectangle drawingArea, int shadowPix)
        {
            if (shadowPix != 0)
            {
                Point gravity = new Point(drawingArea.X + shadowPix, drawingArea.Y + shadowPix);
                Rectangle newArea = new Rectangle(gravity.X, gravity.Y, drawingArea.Size.Width, drawingArea.Height);
                g.DrawString(str, font, new SolidBrush(Color.Gray), newArea);
            }
            g.DrawString(str, font, new SolidBrush(Color.White), drawingArea);
        }

        #endregion

        /// <summary>
        /// While ProgressBarEnd is nonzero, Value = Begin + (End - Begin) * elapsed ms / (duration
        /// s * 1000). With Begin 0, End 100 and 10 s, tick n gives 100 * n * 200 / 10000 = 2n, so
        /// the bar reaches 100 at tick 50. The next tick sees Value &gt;= End and sets End to 0,
        /// which stops the run.
        /// </summary>
        private void m_timer1_Tick(object sender, EventArgs e)
        {
            if (ProgressBarEnd != 0)
            {
                if (ProgressBarValue >= ProgressBarEnd)
                {
                    ProgressBarEnd = 0;
                }
                else
                {
                    ProgressBarValue = ProgressBarBegin + (int)((double)(ProgressBarEnd - ProgressBarBegin) * (double)(m_autoDuration * m_timer1.Interval) / (m_progressDuration * 1000));
                }
                m_autoDuration++;
            }
        }

        public static void SetCursorOffscreen()
        {
            // This is the bottom-right pixel of the 640 x 480 design size, which puts the pointer
            // at the screen's corner.
            SetCursorPos(639, 479);
        }
    }
}
