using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Sources
{
	public class SplashScreen : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Timer timer;
		
		/// <summary>
		/// Milliseconds before the splash closes on its own. With the closing delay added, an
		/// unattended splash stays up 5000 + 1200 = 6200 ms.
		/// </summary>
		private const int WaitForCloseCommandTime = 5000;
		private const int DelayBeforeClosingTime = 1200;

		/// <summary>
		/// Set true on load; the closing handler clears it, so it cancels only one close.
		/// </summary>
		private bool delayBeforeClosing;
		/// <summary>
		/// Stays empty unless the bitmap exists, and the paint handler then skips drawing it.
		/// </summary>
		private string splashFilename = string.Empty;

		public SplashScreen()
		{
			//
			// Required for Windows Form Designer support
			//

			// Get the location of the splash screen image, so that it can be painted
			// *manually* in the pictureBox_Paint event handler
			string splashFilename = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)) + @"\SVSplash.bmp";
			// The path is two directory levels above the executable: for C:\App\bin\SmartView.exe
			// it becomes C:\App\SVSplash.bmp. The local variable shadows the field, and only an
			// existing file is kept.
			if (File.Exists(splashFilename))
			{
				this.splashFilename = splashFilename;
			}

			InitializeComponent();
		}
		
		private void SplashScreen_Load(object sender, System.EventArgs e)
		{
			this.timer.Stop();
			this.timer.Interval = WaitForCloseCommandTime;
			this.delayBeforeClosing = true;
			this.timer.Start();
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			this.timer.Stop();
			this.Close();
		}

		private void SplashScreen_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (this.delayBeforeClosing) // Debounce: needed for computers that process the closing faster than the splash
			{
				this.timer.Stop();
				this.delayBeforeClosing = false;
				this.timer.Interval = DelayBeforeClosingTime;
				this.timer.Start();
				// Cancelling keeps the form open. The flag is now false, so the close from the
				// next tick goes through: a close at 2000 ms ends the splash at 3200 ms.
				e.Cancel = true;
			}
		}

		private void pictureBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{			
			if (!string.IsNullOrEmpty(this.splashFilename))
			{
				Bitmap splashImage = new Bitmap(this.splashFilename);
				e.Graphics.DrawImage(splashImage, new Point(0, 0));
			}

			//Copyright on splashscreen
			string copyrightText = "Copyright © 2006-2020 Selmetra Corporation.";
			int copyrightXPos = 143;
			const int copyrightFontSize = 16;
			Font copyrightFont = new Font("Microsoft Sans Serif", copyrightFontSize, FontStyle.Bold);
			Brush copyrightBrush = new SolidBrush(Color.Black);
			e.Graphics.DrawString(copyrightText, copyrightFont, copyrightBrush, copyrightXPos, 450);
			
			//Version splashscreen

			StringFormat sf = StringFormat.GenericDefault;
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Near;
			
			const int versionFontSize = 20;
			string assemblyVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(2);
			string version = LanguageLookup.GetString("VERSION_PERCENT_1").Replace("%1", assemblyVersion);
			Font versionFont = new Font("Microsoft Sans Serif", versionFontSize, FontStyle.Bold);

			e.Graphics.DrawString(version, versionFont, System.Drawing.SystemBrushes.ControlText, new Rectangle(copyrightXPos, 240, 180, 30), sf);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.timer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox
			// 
			this.pictureBox.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
			this.pictureBox.Location = new System.Drawing.Point(0, 0);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(640, 480);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			this.pictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox_Paint);
			// 
			// timer
			// 
			this.timer.Interval = 5000;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// SplashScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.Controls.Add(this.pictureBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SplashScreen";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SplashScreen";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SplashScreen_FormClosing);
			this.Load += new System.EventHandler(this.SplashScreen_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
