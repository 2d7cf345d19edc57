/*
 * xUnit tests that load the add-in into the test Ide through Host and check what it does there.
 * Connecting adds the Profile command and its menu-bar button and writes a marker file naming the
 * add-in. Running the command with no profiler installed shows the launch prompt, then an error
 * dialog, and logs why. Disposing the host removes the command and its button again.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Extensibility;
using VisualStudio;
using Xunit;

namespace RenvaLin.Tests
{
    public class AddInTest
    {
        [Fact]
        public void connectAddsTheCommandAndItsButtonAndWritesTheMarker()
        {
            using (Host host = new Host())
            {
                using (FileStream stream = new FileStream(host.myMarker, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    Assert.Equal("TordaZa.VSPlugin.2016.2.45.0", new StreamReader(stream).ReadToEnd());
                }
                CommandStandIn command = host.myIde.Commands.find("RenvaLin.VSPlugin.Profile");
                Assert.Same(command, host.myIde.CommandBars["MenuBar"].myControls.Single().Command);

                // Loaded for the Tools menu's set-up only, the add-in starts no server.
                string[] markers = Host.markers();
                VSPlugin plugin = new VSPlugin();
                Array custom = new object[0];
                plugin.OnConnection(host.myIde.Com, ext_ConnectMode.ext_cm_UISetup, new AddInStandIn(plugin).Com, ref custom);
                // No new marker file means the UI-setup load published no new port.
                Assert.Equal(markers, Host.markers());
            }
        }

        [Fact]
        public void profileWithoutAProfilerLogsWhyAndShowsTheError()
        {
            using (Host host = new Host())
            {
                List<string> shown = new List<string>();
                Timer timer = new Timer();
                // The dialogs are modal: the timer runs in their loop, answers Yes, then OK.
                timer.Tick += (sender, e) => {
                    foreach (Form form in Application.OpenForms)
                    {
                        shown.Add(form.Text);
                        // Each tick answers the first open form: the launch prompt with Yes, so
                        // the launch goes ahead, and any other dialog, such as the error box, with
                        // OK.
                        form.DialogResult = form is MyMessageBox ? DialogResult.Yes : DialogResult.OK;
                        return;
                    }
                };
                timer.Start();
                host.myIde.execute("RenvaLin.VSPlugin.Profile");
                // The asserts below rely on execute returning only after both dialogs have closed.
                timer.Stop();
                Assert.Contains("TordaZa Profiler", shown);
                Assert.Contains("Error - TordaZa Profiler 2016.02-b45 for .NET", shown);
                Assert.Contains("IdeAgentImpl: Profiler not found", Host.log());
            }
        }

        [Fact]
        public void disconnectDeletesTheButtonAndTheCommand()
        {
            // Dispose is called directly rather than through using, so the host can still be
            // inspected after shutdown.
            Host host = new Host();
            host.Dispose();
            Assert.Null(host.myIde.Commands.find("RenvaLin.VSPlugin.Profile"));
            Assert.Empty(host.myIde.CommandBars["MenuBar"].myControls);
        }
    }
}
