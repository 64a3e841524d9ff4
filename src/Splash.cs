/*
 * Borderless, centered splash window that shows a status label and a picture over a vertical
 * gradient. It hides itself three seconds after creation, driven by a timer whose handler runs on
 * the form's thread.
 */
namespace Galralia
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
    using System.Resources;
    using System.Timers;
    using System.Drawing.Drawing2D;
	
	public class Splash : Form 
	{
        private Label label1;
        private PictureBox pictureBox1;
        private Panel panel1;
        /// <summary>
        /// SynchronizingObject is the form, so Elapsed is raised on the UI thread, where Hide may
        /// be called.
        /// </summary>
        private System.Timers.Timer timer1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public Splash()
		{
            //
            // Required for Windows Form Designer support
            //
			InitializeComponent();
            timer1.Start();
		}
        /// <summary>
        /// Replaces the status text shown in the centre of the window.
        /// </summary>
        public String Message
        {
            get
            {
                return label1.Text;
            }
            set
            {
                label1.Text = value;
            }

        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Splash));
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.timer1 = new System.Timers.Timer();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timer1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            //
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(16, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(296, 120);
            this.label1.TabIndex = 1;
            this.label1.Text = "Initializing, Please Wait...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            //
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(216, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(328, 208);
            this.panel1.TabIndex = 3;
            // 
            // timer1
            //
            this.timer1.Enabled = true;
            this.timer1.Interval = 3000;
            this.timer1.SynchronizingObject = this;
            this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
            // 
            // Splash
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(328, 208);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Splash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Galralia Teamwork";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.timer1)).EndInit();
            this.ResumeLayout(false);

		}
		       
      
        /// <summary>
        /// Fills the form from near-white at the top to a pale grey-green at the bottom. The brush
        /// is disposed after each paint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;
            LinearGradientBrush lb = new LinearGradientBrush(this.ClientRectangle,
                Color.FromArgb(250,253,255),
                Color.FromArgb(222,235,231),
                LinearGradientMode.Vertical
           );

          g.FillRectangle(lb,0,0,this.Width,this.Height);
          lb.Dispose();
        }
		#endregion

        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams baseParams = base.CreateParams;
               
                if (System.Environment.OSVersion.Version >= new Version(5, 1)) 
                    baseParams.ClassStyle |= 0x00020000; // Drop shadows

                return baseParams;
            }
        }

        /// <summary>
        /// Stopping the timer makes this run once. The form is only hidden, not closed or disposed.
        /// </summary>
        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer1.Stop();
            Hide();
        }
	}
}
