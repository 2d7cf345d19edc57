/*
 * Part of VSPlugin that registers the add-in's Profile command with the IDE and puts its button
 * first on the main menu bar. It uses the application object and add-in instance held by the
 * class, so those must already be set when AddTemporaryUI runs.
 */
namespace RenvaLin
{
	using System;

	using EnvDTE;
	using EnvDTE80;
	using Microsoft.VisualStudio.CommandBars;

	public partial class VSPlugin
	{
		/// <summary>
		/// Adds the Profile command (RenvaLin.VSPlugin.Profile) and its button on the top menu bar;
		/// OnDisconnection deletes both.
		/// </summary>
		private void AddTemporaryUI()
		{
			try {
				object[] _contextGuids = new object[] { };
				Commands2 _commands = (Commands2) myApplicationObject.Commands;
				myCommand = _commands.AddNamedCommand2(myAddInInstance, "Profile", "Profile", "Launches the profiler UI", true, 0, ref _contextGuids,
					(int) vsCommandStatus.vsCommandStatusSupported + (int) vsCommandStatus.vsCommandStatusEnabled,
					(int) vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
				CommandBar _menuBar = ((CommandBars) myApplicationObject.CommandBars)["MenuBar"];
				myStandardCommandBarButton = (CommandBarButton) myCommand.AddControl(_menuBar, 1);
				if (myPicture != null) {
					myStandardCommandBarButton.Picture = myPicture;
				}
			} catch (Exception e) {
				// Any failure is only logged, so the add-in keeps loading without the command or
				// its button.
				Logger.log(e);
			}
		}
	}
}
