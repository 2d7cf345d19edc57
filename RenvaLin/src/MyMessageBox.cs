/*
 * A fixed-size dialog centred on the screen, with one question label and two buttons; each
 * button's DialogResult value ends a modal ShowDialog as soon as it is clicked.
 */
namespace RenvaLin
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Asks whether to launch the profiler UI; ShowDialog returns Yes or No.
	/// </summary>
	public class MyMessageBox : Form
	{
		public MyMessageBox()
		{
			Text = "TordaZa Profiler";
			ClientSize = new Size(320, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;

			Label label = new Label();
			label.Text = "Launch the profiler UI?";
			label.Location = new Point(20, 20);
			label.Size = new Size(280, 20);
			Controls.Add(label);

			Button yes = new Button();
			yes.Text = "Yes";
			yes.DialogResult = DialogResult.Yes;
			yes.Location = new Point(130, 60);
			Controls.Add(yes);

			Button no = new Button();
			no.Text = "No";
			no.DialogResult = DialogResult.No;
			no.Location = new Point(220, 60);
			Controls.Add(no);

			// Enter answers Yes and Escape answers No.
			AcceptButton = yes;
			CancelButton = no;
		}
	}
}
