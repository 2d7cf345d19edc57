namespace RenvaLin
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Resources;
	using System.Reflection;

	using Extensibility;
	using EnvDTE;
	using EnvDTE80;

	/// <summary> The object for implementing an Add-in. </summary>
	public partial class VSPlugin: IDTExtensibility2, IDTCommandTarget
	{
		
		/// <summary>
		/// Implements the constructor for the Add-in object.
		/// </summary>
		public VSPlugin()
		{
		}

		/// <summary>
		/// Stores the DTE2 instance for access later.
		/// </summary>
		private EnvDTE80.DTE2 myApplicationObject;

		/// <summary>
		/// Stores the instance of this AddIn.
		/// </summary>
		private EnvDTE.AddIn myAddInInstance;

		/// <summary> A 'standard' button to be displayed in menu. </summary>
		private Microsoft.VisualStudio.CommandBars.CommandBarButton myStandardCommandBarButton;

		/// <summary> Our command instance. </summary>
		private EnvDTE.Command myCommand;
		
		/// <summary> Our command button picture instance. </summary>
		private stdole.StdPicture myPicture;

		/// <summary>
		/// Looks up the command bound to a command bar control through its GUID and ID.
		/// </summary>
		private string getCommandName(Microsoft.VisualStudio.CommandBars.CommandBarControl control) {
			int _commandID;
			string _guid;
			myApplicationObject.Commands.CommandInfo(control, out _guid, out _commandID);
			EnvDTE.Command _command = this.myApplicationObject.Commands.Item(_guid, _commandID);
			return _command.Name;
		}
		
		/// <summary>
		/// Implements the OnConnection method of the IDTExtensibility2 interface.
		/// Receives notification that the Add-in is being loaded.
		/// </summary>
		/// <param term='application'>
		/// Root object of the host application.
		/// </param>
		/// <param term='connectMode'>
		/// Describes how the Add-in is being loaded.
		/// </param>
		/// <param term='addInInst'>
		/// Object representing this Add-in.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			try {
				{ /* Logo button image */
					// An icon failure, including a missing "small" resource, is only logged.
					// myPicture stays null and connection continues.
					try {
						ResourceManager _resources = new ResourceManager("Resources", GetType().Assembly);
						Icon _icon = _resources.GetObject("small") as Icon;
						Bitmap _bitmap = _icon.ToBitmap();
						myPicture = (stdole.StdPicture) ImageConverter.GetIPictureDispFromImage(_bitmap);
					} catch (Exception e) {
						Logger.log(e);
						// Swallow
					}
				}

				// Assigned before the mode switch so getApplicationObject has a value when
				// IdeAgentImpl.init receives this instance.
				myApplicationObject = (DTE2) application;
				myAddInInstance = (AddIn) addInInst;
				switch(connectMode)	{
					case ext_ConnectMode.ext_cm_UISetup:
						// Tools and Add-ins menu setup
						Logger.log("ext_cm_UISetup");
						// Returns early, so IdeAgentImpl.init does not run and "connected" is not
						// logged in this mode.
						return;
					case ext_ConnectMode.ext_cm_AfterStartup:
						// Button in top menu bar
						Logger.log("connectMode: ext_cm_AfterStartup");
						// OnStartupComplete also calls AddTemporaryUI. This branch covers loading
						// after the IDE has already started.
						AddTemporaryUI();
						break;
					case ext_ConnectMode.ext_cm_CommandLine:
						Logger.log("connectMode: ext_cm_CommandLine");
						break;
					case ext_ConnectMode.ext_cm_External:
						Logger.log("connectMode: ext_cm_External");
						break;
					case ext_ConnectMode.ext_cm_Solution:
						Logger.log("connectMode: ext_cm_Solution");
						break;
					case ext_ConnectMode.ext_cm_Startup:
						Logger.log("connectMode: ext_cm_Startup");
						break;
					default:
						Logger.log("connectMode: UNKNOWN");
						break;
				}

				IdeAgentImpl.init(this);
			} catch(Exception e) {
				Logger.log(e);
				return;
			}
			Logger.log("VS Plugin connected");
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface.</summary>
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			Logger.log("OnDisconnection");
			try {
				switch(disconnectMode) {
					// Cleanup runs only on host shutdown or user unload. The fields are nulled so
					// a repeated call does nothing.
					case ext_DisconnectMode.ext_dm_HostShutdown:
					case ext_DisconnectMode.ext_dm_UserClosed:
						if (myStandardCommandBarButton != null) {
							myStandardCommandBarButton.Delete(true);
							myStandardCommandBarButton = null;
						}
						if (myCommand != null) {
							myCommand.Delete();
							myCommand = null;
						}
						break;
				}
			} catch(Exception e) {
				Logger.log(e);
			}
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		public void OnStartupComplete(ref System.Array custom)
		{
			AddTemporaryUI();
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		public void OnBeginShutdown(ref System.Array custom)
		{
		}

		/// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			if(commandName == "RenvaLin.VSPlugin.Profile")
			{
				// Supported plus Enabled, so this command always reports as available.
				status = vsCommandStatus.vsCommandStatusSupported + (int) vsCommandStatus.vsCommandStatusEnabled;
			}
		}

		/// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			handled = false;
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				// The profiler UI is launched only when the dialog returns Yes.
				if(commandName == "RenvaLin.VSPlugin.Profile")
				{
					handled = true;
					if(new MyMessageBox().ShowDialog() == DialogResult.Yes)
					{
						IdeAgentImpl.launchProfilerUI();
					}
				}
			}
		}

		public DTE getApplicationObject() {
			// The host object is stored as DTE2 and returned as DTE, the type NavigationHelper
			// takes.
			return (DTE) myApplicationObject;
		}
	}
}
