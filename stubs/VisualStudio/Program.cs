// Stand-in for Visual Studio, which this machine lacks: it opens the assemblies named on its command
// line as the solution's projects, loads the add-in RenvaLin.VSPlugin, then runs what is typed as
// Visual Studio's Command Window does: a command's full name runs it; "exit" or the end of input
// shuts the IDE down.
using System;
using System.Linq;
using System.Reflection;

namespace VisualStudio
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Ide ide = new Ide(args.Select(Assembly.LoadFrom), Console.Out);
            ide.connect(new RenvaLin.VSPlugin());
            Console.WriteLine("RenvaLin.VSPlugin loaded; type a command's full name, or exit.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
            {
                if (line.Trim().Length > 0)
                {
                    ide.execute(line.Trim());
                }
            }
            ide.shutdown();
        }
    }
}
