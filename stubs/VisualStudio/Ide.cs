// Stand-in for Visual Studio, which this machine lacks: the automation object (DTE) with only the
// members the add-in calls, and the host's part of loading an add-in, running its commands and
// unloading it. What the add-in asks it to show is printed as one line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudio
{
    public class Ide : Automation
    {
        private readonly TextWriter myOut;
        private IDTExtensibility2 myAddIn;

        public Ide(IEnumerable<Assembly> projects, TextWriter output)
            : base(typeof(DTE2), typeof(DTE), typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider))
        {
            myOut = TextWriter.Synchronized(output);
            Items solutionProjects = new Items(typeof(Projects));
            foreach (Assembly assembly in projects)
            {
                solutionProjects.Add(new ProjectStandIn(this, assembly, solutionProjects));
            }
            Solution = new SolutionStandIn(solutionProjects);
            Commands = new CommandsStandIn();
            CommandBars = new CommandBarsStandIn();
            MainWindow = new WindowStandIn(this, null);
        }

        public SolutionStandIn Solution { get; private set; }
        public CommandsStandIn Commands { get; private set; }
        public CommandBarsStandIn CommandBars { get; private set; }
        public WindowStandIn MainWindow { get; private set; }
        public DocumentStandIn ActiveDocument { get; set; }

        /// <summary>
        /// This stub ignores both arguments and does nothing, whereas Visual Studio's
        /// DTE.ExecuteCommand runs the named command with the given arguments.
        /// </summary>
        public void ExecuteCommand(string commandName, string commandArgs)
        {
        }

        /// <summary>
        /// Loads the add-in as Visual Studio does when it is loaded after start-up.
        /// </summary>
        public void connect(IDTExtensibility2 addIn)
        {
            myAddIn = addIn;
            Array custom = new object[0];
            addIn.OnConnection(Com, ext_ConnectMode.ext_cm_AfterStartup, new AddInStandIn(addIn).Com, ref custom);
        }

        /// <summary>
        /// Runs a command by its full name, as the Command Window does.
        /// </summary>
        public void execute(string commandName)
        {
            CommandStandIn command = Commands.find(commandName);
            if (command == null)
            {
                myOut.WriteLine("Command \"" + commandName + "\" is not valid.");
                return;
            }
            IDTCommandTarget target = (IDTCommandTarget) command.AddIn.Object;
            vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null;
            target.QueryStatus(commandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
            {
                myOut.WriteLine("Command \"" + commandName + "\" is not available.");
                return;
            }
            object varIn = null, varOut = null;
            bool handled = false;
            target.Exec(commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        }

        public void shutdown()
        {
            Array custom = new object[0];
            myAddIn.OnBeginShutdown(ref custom);
            myAddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        public void show(CodeItem element)
        {
            myOut.WriteLine("shown: " + element.ProjectItem.Name + " " + element.FullName + element.signature());
        }
    }

    public class AddInStandIn : Automation
    {
        public AddInStandIn(object addIn) : base(typeof(AddIn))
        {
            Object = addIn;
            ProgID = addIn.GetType().FullName;
        }

        public object Object { get; private set; }
        public string ProgID { get; private set; }
    }

    public class CommandsStandIn : Automation
    {
        public readonly List<CommandStandIn> myCommands = new List<CommandStandIn>();

        public CommandsStandIn() : base(typeof(Commands2), typeof(Commands))
        {
        }

        /// <summary>
        /// Only the add-in and name are used here: button text, tooltip, bitmap, status and style
        /// are ignored. A name that is already registered is added again in this stub, unlike
        /// Visual Studio, which throws.
        /// </summary>
        public CommandStandIn AddNamedCommand2(AddInStandIn addIn, string name, string buttonText, string tooltip, bool msoButton,
            object bitmap, ref object[] contextUIGuids, int status, int style, vsCommandControlType controlType)
        {
            CommandStandIn command = new CommandStandIn(this, addIn, addIn.ProgID + "." + name);
            lock (myCommands)
            {
                myCommands.Add(command);
            }
            return command;
        }

        public CommandStandIn find(string name)
        {
            lock (myCommands)
            {
                return myCommands.FirstOrDefault(c => c.Name == name);
            }
        }
    }

    public class CommandStandIn : Automation
    {
        private readonly CommandsStandIn myCommands;

        public CommandStandIn(CommandsStandIn commands, AddInStandIn addIn, string name) : base(typeof(Command))
        {
            myCommands = commands;
            AddIn = addIn;
            Name = name;
        }

        public AddInStandIn AddIn { get; private set; }
        public string Name { get; private set; }

        public CommandBarButtonStandIn AddControl(CommandBarStandIn owner, int position)
        {
            CommandBarButtonStandIn button = new CommandBarButtonStandIn(owner, this);
            owner.myControls.Insert(Math.Min(position - 1, owner.myControls.Count), button);
            return button;
        }

        public void Delete()
        {
            lock (myCommands.myCommands)
            {
                myCommands.myCommands.Remove(this);
            }
        }
    }

    public class CommandBarsStandIn : Automation
    {
        private readonly List<CommandBarStandIn> myBars = new List<CommandBarStandIn> { new CommandBarStandIn("MenuBar") };

        public CommandBarsStandIn() : base(typeof(CommandBars))
        {
        }

        public CommandBarStandIn this[object name]
        {
            // This stub's bar collection holds only "MenuBar", so any other name fails in First.
            get { return myBars.First(b => b.Name.Equals(name)); }
        }
    }

    public class CommandBarStandIn : Automation
    {
        public readonly List<CommandBarButtonStandIn> myControls = new List<CommandBarButtonStandIn>();

        public CommandBarStandIn(string name) : base(typeof(CommandBar))
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class CommandBarButtonStandIn : Automation
    {
        private readonly CommandBarStandIn myBar;

        public CommandBarButtonStandIn(CommandBarStandIn bar, CommandStandIn command) : base(typeof(CommandBarButton), typeof(CommandBarControl))
        {
            myBar = bar;
            Command = command;
        }

        public CommandStandIn Command { get; private set; }
        public object Picture { get; set; }

        /// <summary>
        /// The temporary flag is ignored here, and the button is simply removed from its bar's
        /// list.
        /// </summary>
        public void Delete(object temporary)
        {
            myBar.myControls.Remove(this);
        }
    }

    public class SolutionStandIn : Automation
    {
        public SolutionStandIn(Items projects) : base(typeof(Solution))
        {
            Projects = projects;
        }

        public Items Projects { get; private set; }
    }

    /// <summary>
    /// A collection: Projects, ProjectItems or CodeElements. Item takes a 1-based index.
    /// </summary>
    public class Items : Automation, IEnumerable
    {
        private readonly List<object> myItems = new List<object>();

        public Items(Type collection) : base(collection)
        {
        }

        public void Add(object item)
        {
            myItems.Add(item);
        }

        public int Count
        {
            get { return myItems.Count; }
        }

        /// <summary>
        /// This stub takes only a numeric index, whereas Visual Studio's collections also accept an
        /// item's name. A name string would fail in Convert.ToInt32 here.
        /// </summary>
        public object Item(object index)
        {
            return myItems[Convert.ToInt32(index) - 1];
        }

        public IEnumerator GetEnumerator()
        {
            return myItems.Select(wrap).GetEnumerator();
        }
    }

    public class ProjectStandIn : Automation
    {
        public ProjectStandIn(Ide ide, Assembly assembly, Items solutionProjects) : base(typeof(Project))
        {
            Collection = solutionProjects;
            ProjectItems = new Items(typeof(ProjectItems));
            CodeModel = new CodeModelStandIn(ide, assembly, ProjectItems);
        }

        public Items Collection { get; private set; }
        public Items ProjectItems { get; private set; }
        public CodeModelStandIn CodeModel { get; private set; }
    }

    public class ProjectItemStandIn : Automation
    {
        private readonly Ide myIde;
        private readonly DocumentStandIn myDocument;

        public ProjectItemStandIn(Ide ide, string name) : base(typeof(ProjectItem))
        {
            myIde = ide;
            Name = name;
            myDocument = new DocumentStandIn(ide);
        }

        public string Name { get; private set; }

        public object SubProject
        {
            get { return null; }
        }

        public WindowStandIn Open(string viewKind)
        {
            return new WindowStandIn(myIde, myDocument);
        }
    }

    public class WindowStandIn : Automation
    {
        private readonly Ide myIde;
        private readonly DocumentStandIn myDocument;

        public WindowStandIn(Ide ide, DocumentStandIn document) : base(typeof(Window))
        {
            myIde = ide;
            myDocument = document;
        }

        /// <summary>
        /// A document window, once activated, is the IDE's active document.
        /// </summary>
        public void Activate()
        {
            if (myDocument != null)
            {
                myIde.ActiveDocument = myDocument;
            }
        }

        /// <summary>
        /// This stub's body is empty, whereas Visual Studio's Window.SetFocus moves keyboard focus
        /// to the window.
        /// </summary>
        public void SetFocus()
        {
        }
    }

    public class DocumentStandIn : Automation
    {
        public DocumentStandIn(Ide ide) : base(typeof(Document))
        {
            Selection = new TextSelectionStandIn(ide);
        }

        public TextSelectionStandIn Selection { get; private set; }
    }

    public class TextSelectionStandIn : Automation
    {
        private readonly Ide myIde;

        public TextSelectionStandIn(Ide ide) : base(typeof(TextSelection))
        {
            myIde = ide;
        }

        /// <summary>
        /// This stub does not move a caret or use extend; it prints the point's element through
        /// Ide.show, where Visual Studio would move the selection.
        /// </summary>
        public void MoveToPoint(TextPointStandIn point, bool extend)
        {
            myIde.show(point.Element);
        }
    }

    public class TextPointStandIn : Automation
    {
        public TextPointStandIn(CodeItem element) : base(typeof(TextPoint))
        {
            Element = element;
        }

        public CodeItem Element { get; private set; }

        /// <summary>
        /// This stub always returns true without scrolling anything, and it ignores both arguments.
        /// </summary>
        public bool TryToShow(vsPaneShowHow how, object paneToShow)
        {
            return true;
        }
    }
}
