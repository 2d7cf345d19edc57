using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;


namespace TordaZa
{
	public class RotatingText
	{
		private double myAngle;
		
		private MainForm myForm;
		
		public RotatingText(MainForm mainForm)
		{
			myForm = mainForm;
		}
		
		/// <summary>
		/// Advances the angle by between 0 and 5 degrees per tick, taking the sine of the
		/// millisecond count as radians.
		/// </summary>
		public void transform(DateTime d) {
			double delta = Math.Abs(Math.Sin(d.Millisecond) * 5);
			myAngle += delta;
		}
		
		public virtual void draw(Graphics g) {
			// Draws the same text at the same angle 100 times, each with a new font and brush.
			for (int i = 0; i < 100; i++) {
				using (Font font = new Font("serif", 32, FontStyle.Bold)) {
					drawText(g, // Graphics to draw
					         "Hello world", // Text to draw
					         myAngle, // Rotation angle
					         font, // The text's font
					         Color.Green); // The text's color
				}
			}
		}
		
		private void drawText(Graphics graphics, String text, double rotationAngle,
		                      Font font, Color color)
		{
			graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			
			Brush textBrush = new SolidBrush(color);
			
			// measure text width & height with the font
			float width;
			float height;
			SizeF stringSize = graphics.MeasureString(text, font);
			width = stringSize.Width;
			height = stringSize.Height;
			
			// transform degrees into radians
			double rotationInRadian = rotationAngle / 180 * Math.PI;
			
			// translate with trigonometric function
			graphics.TranslateTransform((myForm.ClientRectangle.Width + (float) (height * Math.Sin(rotationInRadian)) - (float)(width * Math.Cos(rotationInRadian))) / 2, (myForm.ClientRectangle.Height - (float) (height * Math.Cos(rotationInRadian)) - (float) (width * Math.Sin(rotationInRadian))) / 2);
			
			// rotate the graphics to have a rotated string
			graphics.RotateTransform((float)rotationAngle);
			
			// draw the string
			graphics.DrawString(text, font, textBrush, 0, 0);
			textBrush.Dispose();
			
			// restore rotation and translation
			graphics.ResetTransform();
		}
	}
}
