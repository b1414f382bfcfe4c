using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace StartupShell
{
    partial class MagellanShell
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_splashScreen = new System.Windows.Forms.PictureBox();
            this.m_timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // m_splashScreen
            // 
            this.m_splashScreen.BackColor = System.Drawing.Color.LightGray;
            this.m_splashScreen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_splashScreen.Location = new System.Drawing.Point(0, 0);
            this.m_splashScreen.Name = "m_splashScreen";
            this.m_splashScreen.Size = new System.Drawing.Size(640, 480);
            this.m_splashScreen.Resize += new System.EventHandler(this.splashScreen_Resize);
            this.m_splashScreen.Paint += new System.Windows.Forms.PaintEventHandler(this.splashScreen_Paint);
            // 
            // m_timer1
            // 
            this.m_timer1.Enabled = true;
            this.m_timer1.Interval = 200;
            this.m_timer1.Tick += new System.EventHandler(this.m_timer1_Tick);
            // 
            // MagellanShell
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.ControlBox = false;
            this.Controls.Add(this.m_splashScreen);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MagellanShell";
            this.Text = "MagellanShell";
            this.Load += new System.EventHandler(this.MagellanShell_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MagellanShell_KeyPress);
            this.ResumeLayout(false);

        }

        #endregion
        private PictureBox m_splashScreen;
        private System.Windows.Forms.Timer m_timer1;
    }
}
