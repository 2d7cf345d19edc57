/*
 * Paints a gradient-filled ellipse with a black outline, inset 10 pixels from each edge of the
 * owning form's client area.
 */
using System.Drawing;
using System.Drawing.Drawing2D;


namespace TordaZa
{
	public class Background
	{
		private MainForm myForm;
		
		public Background(MainForm form)
		{
			myForm = form;
		}
		
		public void draw(Graphics g) {
			Rectangle clientRectangle = myForm.ClientRectangle;
			using (Brush brush = new LinearGradientBrush(clientRectangle, Color.White, Color.Moccasin, 45)) {
				// Subtracting 20 keeps the 10-pixel inset on both sides: 400 wide gives 380.
				g.FillEllipse(brush, clientRectangle.Left + 10, clientRectangle.Top + 10,
				              clientRectangle.Width - 20, clientRectangle.Height - 20);
			}
			g.DrawEllipse(Pens.Black,  clientRectangle.Left + 10, clientRectangle.Top + 10,
			              clientRectangle.Width - 20, clientRectangle.Height - 20);
		}
	}
}
