/*
 * Tests of the rotating-text demo. RotatingText's private angle grows by 0 to 5 degrees on each
 * transform call. Painting MainForm into a bitmap yields the gradient background, a black-outlined
 * light ellipse and green text, and repeated paints do not grow memory much.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TordaZa.Tests
{
	public class DemoTest
	{
		/// <summary>
		/// Subclass that exposes the protected OnPaint so the form can paint onto any Graphics,
		/// here a bitmap's.
		/// </summary>
		private class PaintedForm : MainForm
		{
			public void paintOn(Graphics g)
			{
				OnPaint(new PaintEventArgs(g, ClientRectangle));
			}
		}

		[Fact]
		public void eachTickAdvancesTheAngleByZeroToFiveDegrees()
		{
			RotatingText text = new RotatingText(null);
			FieldInfo angle = typeof(RotatingText).GetField("myAngle", BindingFlags.NonPublic | BindingFlags.Instance);
			// A thousand calls, one for each millisecond of the same second, must leave the angle
			// above 1000 degrees, so it keeps growing rather than wrapping at 360.
			for (int ms = 0; ms < 1000; ms++) {
				double before = (double) angle.GetValue(text);
				text.transform(new DateTime(2026, 1, 1, 0, 0, 0, ms));
				Assert.InRange((double) angle.GetValue(text) - before, 0, 5);
			}
			Assert.True((double) angle.GetValue(text) > 1000);
		}

		[Fact]
		public void paintDrawsTheEllipseAndTheText()
		{
			PaintedForm form = new PaintedForm();
			Rectangle client = form.ClientRectangle;
			Bitmap bitmap = new Bitmap(client.Width, client.Height);
			using (Graphics g = Graphics.FromImage(bitmap)) {
				form.paintOn(g);
			}
			Color corner = bitmap.GetPixel(2, 2);
			Assert.True(corner.B > corner.R, "background gradient in the corner: " + corner);
			Color outline = bitmap.GetPixel(client.Width / 2, 10);
			Assert.True(outline.GetBrightness() < 0.3, "black outline at the ellipse's top: " + outline);
			Color inside = bitmap.GetPixel(client.Width / 2, 20);
			Assert.True(inside.R > 220 && inside.G > 200, "light gradient inside the ellipse: " + inside);
			int green = 0;
			for (int x = 0; x < client.Width; x++) {
				for (int y = 0; y < client.Height; y++) {
					Color c = bitmap.GetPixel(x, y);
					if (c.G > c.R + 60 && c.G > c.B + 60) {
						green++;
					}
				}
			}
			Assert.True(green > 200, "green text pixels: " + green);
			using (Graphics g = Graphics.FromImage(bitmap)) {
				Process process = Process.GetCurrentProcess();
				long before = process.WorkingSet64;
				// Each paint makes 100 fonts and brushes: kept, fifty paints hold some 17 MB.
				for (int i = 0; i < 50; i++) {
					form.paintOn(g);
				}
				process.Refresh();
				// Working set may fall, so only its growth is capped, at 5 MB (5 << 20 bytes).
				Assert.InRange(process.WorkingSet64 - before, long.MinValue, 5L << 20);
			}
		}
	}
}
