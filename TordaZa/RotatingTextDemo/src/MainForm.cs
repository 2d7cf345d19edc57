/*
 * Hosts the demo window. Each timer tick advances the rotating text's angle and invalidates the
 * form. Each paint fills a diagonal gradient backdrop, then draws the ellipse and then the text.
 * Resizing also repaints, so both drawings follow the client area.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Drawing.Drawing2D;


namespace TordaZa
{
	public class MainForm : Form
	{
		private RotatingText myRotatingText;
		private Background myBackground;
		private System.Windows.Forms.Timer myTimer;
		
		public MainForm()
		{
			Thread.CurrentThread.Name = "Demo";
			InitializeComponent();
			myRotatingText = new RotatingText(this);
			myBackground = new Background(this);
			// Started only once both drawing helpers exist, since each tick calls into the
			// rotating text.
			myTimer.Start();
			
			// User painting with double buffering reduces flicker on the per-tick repaints.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			
			BackColor = Color.LightSteelBlue;
			
			Size = new Size(500, 500);
		}
		
		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
			myTimer.Stop();
		}


		private void InitializeComponent()
		{
			this.myTimer = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// myTimer
			// 
			this.myTimer.Tick += new System.EventHandler(this.tick);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(389, 322);
			this.Name = "MainForm";
			this.Text = "Demo";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.paint);
			this.Resize += new System.EventHandler(this.resize);
			this.ResumeLayout(false);
		}

	
		[STAThread]
		private static void Main() {
			try {
				Application.Run(new MainForm());
			}
			catch (Exception e) {
				MessageBox.Show(e.Message);
			}
		}
		
		private void paint(Object sender, System.Windows.Forms.PaintEventArgs e) {
			Graphics graphics = e.Graphics;
			
			using (Brush brush = new LinearGradientBrush(ClientRectangle, BackColor, Color.MidnightBlue, LinearGradientMode.BackwardDiagonal)) {
				graphics.FillRectangle(brush, ClientRectangle);
			}
			
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			
			// The ellipse goes over the backdrop and the text on top, both antialiased.
			myBackground.draw(graphics);
			myRotatingText.draw(graphics);
		}
		
		private void resize(Object sender, System.EventArgs e) {
			Invalidate();
		}
		
		private void tick(Object sender, System.EventArgs e) {
			myRotatingText.transform(DateTime.Now);
			Invalidate();
		}
	}
}
