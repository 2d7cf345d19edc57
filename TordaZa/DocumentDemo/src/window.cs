/*
 * Shows a main window whose button opens a modal document window filled with 25,600 generated text
 * lines, then disposes that window once the user closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TordaZa {

	public class Document : Form {

		private string[] myLines;

		public Document() {
			Text = "Document Window";

			myLines = new string[25600];

			Size = new Size(320, 200);

			TextBox textBox = new TextBox();
			textBox.Multiline = true;
			textBox.AcceptsReturn = true;
			textBox.ScrollBars = ScrollBars.Vertical;
			textBox.Dock = DockStyle.Fill;
			Controls.Add(textBox);

			Random rand = new Random();
			for(int i = 0; i < myLines.Length; i++) {
				string line = "Line " + i + ": ";
				// NextDouble is in [0, 1), so the cast truncates to 0–4 repeats; for example, 0.93
				// * 5 = 4.65 gives 4.
				int loop = (int)(rand.NextDouble() * 5);
				for(int j = 0; j < loop; j++) {
					line += "bla-bla-bla";
				}
				myLines[i] = line;
			}

			textBox.Lines = myLines;
		}
	}

	public class MainForm : Form {

		private List<Document> myDocuments = new List<Document>();

		public MainForm() {
			Text = "Application Window";

			Size = new Size(500, 500);

			Button button = new Button();
			button.Text = "Open Document";
			button.Location = new Point(150, 200);
			button.Size = new Size(200, 30);
			button.Click += openDocument;
			Controls.Add(button);
		}

		public void openDocument(object sender, EventArgs e) {
			Document doc = new Document();
			myDocuments.Add(doc);
			// ShowDialog blocks until the dialog closes, and a closed modal form is hidden rather
			// than disposed, so the explicit disposal afterwards is required.
			doc.ShowDialog(this);
			closeDocument(doc);
		}

		public void closeDocument(Document document) {
			document.Dispose();
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		private static void Main() {
			Application.Run(new MainForm());
		}
	}
}
