/*
 * Tests of the document demo: a new Document's first control is a text box of 25,600 numbered
 * lines, and opening one from MainForm shows it modally and leaves it disposed once its window is
 * closed.
 */
using System.Windows.Forms;
using Xunit;

namespace TordaZa.Tests {

	public class DocumentTest {

		[Fact]
		public void documentHoldsItsLines() {
			Document doc = new Document();
			string[] lines = ((TextBox) doc.Controls[0]).Lines;
			Assert.Equal(25600, lines.Length);
			for(int i = 0; i < lines.Length; i++) {
				// Each line holds its index, then zero to four repeats of bla-bla-bla.
				Assert.Matches("^Line " + i + ": (bla-bla-bla){0,4}$", lines[i]);
			}
		}

		[Fact]
		public void openingThenClosingDisposesTheDocument() {
			MainForm main = new MainForm();
			Assert.Equal("Application Window", main.Text);
			Assert.Equal("Open Document", main.Controls[0].Text);
			Document shown = null;
			Timer timer = new Timer();
			// ShowDialog blocks; the timer runs in its loop and closes the document window.
			timer.Tick += (sender, e) => {
				foreach(Form form in Application.OpenForms) {
					if(form is Document) {
						shown = (Document) form;
						form.Close();
						return;
					}
				}
			};
			timer.Start();
			main.openDocument(main.Controls[0], System.EventArgs.Empty);
			timer.Stop();
			Assert.Equal("Document Window", shown.Text);
			Assert.True(shown.IsDisposed);
		}
	}
}
