/*
 * Starts the test Ide over this test assembly, connects a new VSPlugin and learns the add-in's TCP
 * port from the one marker file that connect adds. Tests then speak the add-in's Packet format to
 * that port through exchange and navigate, and read its log. Every Host shares one temporary home
 * for the run, which is why the assembly turns off parallel tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using VisualStudio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvaLin.Tests
{
    /// <summary>
    /// The stand-in IDE with the add-in loaded, over this assembly's code, in a settings folder and
    /// registry of the tests' own.
    /// </summary>
    public class Host : IDisposable
    {
        /// <summary>
        /// One random folder per test run, so files left by other runs are not seen.
        /// </summary>
        public static readonly string ourHome = Path.Combine(Path.GetTempPath(), "renvalin-tests-" + Guid.NewGuid());

        /// <summary>
        /// Set before any Host exists, so the add-in reads its home, and Mono its registry, from
        /// the test folder.
        /// </summary>
        static Host()
        {
            Environment.SetEnvironmentVariable("TORDAZA_HOME", ourHome);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(ourHome, "registry"));
        }

        public readonly StringWriter myOutput = new StringWriter();
        public readonly Ide myIde;
        public readonly string myMarker;
        public readonly int myPort;

        public Host()
        {
            myIde = new Ide(new[] { typeof(Host).Assembly }, myOutput);
            string[] before = markers();
            myIde.connect(new VSPlugin());
            // Exactly one new marker must appear; Single throws if connect wrote none or several.
            myMarker = markers().Except(before).Single();
            // The port is the marker's file-name suffix: a marker named .ynp_ide52000 gives 52000.
            myPort = Int32.Parse(Path.GetFileName(myMarker).Substring(".ynp_ide".Length));
        }

        public static string[] markers()
        {
            string settings = Path.Combine(ourHome, ".ynp");
            // With no settings folder yet, no add-in has written a marker, so an empty list is
            // returned rather than letting GetFiles throw.
            return Directory.Exists(settings) ? Directory.GetFiles(settings, ".ynp_ide*") : new string[0];
        }

        public static string log()
        {
            return File.ReadAllText(Path.Combine(ourHome, ".ynp", "log", "vs-plugin.log"));
        }

        public T exchange<T>(Action<Stream> request, Func<Stream, T> response)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", myPort))
            using (NetworkStream stream = client.GetStream())
            {
                request(stream);
                stream.Flush();
                return response(stream);
            }
        }

        public static void writeNavigate(Stream stream, string className, string fieldName, string methodName, int parameterCount, string[] parameterTypes)
        {
            Packet.writeHeader(stream, Protocol.PACKET_IDE_NAVIGATE_EXT_REQ);
            Packet.writeString(stream, className);
            Packet.writeString(stream, fieldName);
            Packet.writeString(stream, methodName);
            // The fourth string and the int after it are always sent as null and 0. The count is a
            // separate argument so that a test can send one that disagrees with the types written.
            Packet.writeString(stream, null);
            Packet.writeInt(stream, 0);
            Packet.writeInt(stream, parameterCount);
            foreach (string type in parameterTypes)
            {
                Packet.writeString(stream, type);
            }
        }

        /// <summary>
        /// Sends a navigate request; returns the reply and the line the IDE printed for it.
        /// </summary>
        public int navigate(string className, string fieldName, string methodName, string[] parameterTypes, out string shown)
        {
            // The IDE's output writer is shared by the whole host, so only text written after this
            // point belongs to this request.
            int start = myOutput.ToString().Length;
            int reply = exchange(s => writeNavigate(s, className, fieldName, methodName, parameterTypes.Length, parameterTypes), s =>
            {
                Assert.Equal(Protocol.PACKET_IDE_NAVIGATE_RESP, Packet.readHeader(s));
                return Packet.readInt(s);
            });
            shown = myOutput.ToString().Substring(start).Trim();
            return reply;
        }

        public void Dispose()
        {
            myIde.shutdown();
        }
    }
}
