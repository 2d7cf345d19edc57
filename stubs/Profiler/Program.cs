// Stand-in for the profiler UI, which this machine lacks: the program that the add-in's Profile
// command launches, and the add-in's peer for probe and navigate. It speaks the add-in's own wire
// format (Packet.cs and Protocol.cs are compiled in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Microsoft.Win32;
using RenvaLin;

namespace Profiler
{
    public static class Program
    {
        private const string CLSID = @"CLSID\{CD3CF3D1-B356-46B1-AD9E-827C0000B47C}";
        private const string MARKER_PREFIX = ".ynp_ide";

        public static int Main(string[] args)
        {
            try
            {
                switch (args.Length == 0 ? "" : args[0])
                {
                    case "-register":
                        register();
                        return 0;
                    case "-reuse":
                        return probe();
                    case "-navigate":
                        if (args.Length > 1)
                        {
                            return navigate(args);
                        }
                        break;
                }
                Console.Error.WriteLine("usage: profiler.exe -register | -reuse | -navigate <class> [-field <name> | -method <name> [<parameter type>...]]");
                return 2;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Records this program where the add-in looks for it: the CLSID's InprocServer32 names a
        /// file one folder below this program's folder.
        /// </summary>
        private static void register()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string server = Path.Combine(folder, "bin", "profiler.dll");
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(CLSID))
            {
                key.SetValue(null, "TordaZa Profiler");
                using (RegistryKey inproc = key.CreateSubKey("InprocServer32"))
                {
                    inproc.SetValue(null, server);
                }
            }
            Console.WriteLine("registered " + server);
        }

        /// <summary>
        /// The ports of the running add-ins, from their marker files in the settings folder.
        /// </summary>
        private static IEnumerable<int> ports()
        {
            if (!Directory.Exists(Constants.APP_SETTINGS_DIR))
            {
                return new int[0];
            }
            return Directory.GetFiles(Constants.APP_SETTINGS_DIR, MARKER_PREFIX + "*")
                .Select(f => Int32.Parse(Path.GetFileName(f).Substring(MARKER_PREFIX.Length)));
        }

        /// <summary>
        /// Runs one exchange with the first running add-in that takes the connection.
        /// </summary>
        private static int exchange(Func<NetworkStream, int, int> request)
        {
            foreach (int port in ports())
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    using (NetworkStream stream = client.GetStream())
                    {
                        return request(stream, port);
                    }
                }
                catch (SocketException e)
                {
                    Console.WriteLine("no answer on port " + port + ": " + e.Message);
                }
            }
            Console.WriteLine("no IDE plugin answered");
            return 1;
        }

        private static void expect(Stream stream, int packetType)
        {
            Packet.flush(stream);
            int type = Packet.readHeader(stream);
            if (type != packetType)
            {
                throw new Exception(Protocol.INCORRECT_DATA_MESSAGE + "\nWrong packet type: " + type);
            }
        }

        private static int probe()
        {
            return exchange((stream, port) =>
            {
                Packet.writeHeader(stream, Protocol.PACKET_IDE_PROBE_REQ);
                expect(stream, Protocol.PACKET_IDE_PROBE_RESP);
                Console.WriteLine("probe answered on port " + port);
                return 0;
            });
        }

        private static int navigate(string[] args)
        {
            string field = args.Length > 3 && args[2] == "-field" ? args[3] : null;
            string method = args.Length > 3 && args[2] == "-method" ? args[3] : null;
            string[] parameterTypes = method == null ? new string[0] : args.Skip(4).ToArray();
            return exchange((stream, port) =>
            {
                Packet.writeHeader(stream, Protocol.PACKET_IDE_NAVIGATE_EXT_REQ);
                Packet.writeString(stream, args[1]);
                Packet.writeString(stream, field);
                Packet.writeString(stream, method);
                Packet.writeString(stream, null);
                Packet.writeInt(stream, 0);
                Packet.writeInt(stream, parameterTypes.Length);
                foreach (string type in parameterTypes)
                {
                    Packet.writeString(stream, type);
                }
                expect(stream, Protocol.PACKET_IDE_NAVIGATE_RESP);
                int shown = Packet.readInt(stream);
                Console.WriteLine(shown);
                return shown == 1 ? 0 : 1;
            });
        }
    }
}
