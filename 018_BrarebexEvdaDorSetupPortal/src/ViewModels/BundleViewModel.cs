using System;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Brarebex.EvdaDor.UI.Commands;
using Brarebex.EvdaDor.UI.Controls;
using Brarebex.EvdaDor.UI.Dialogs;
using Brarebex.EvdaDor.UI.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
	/// <summary>
	/// A page of the setup: loads its values from the engine variables of the model, saves them back, and is changed
	/// in a dialog of its own.
	/// </summary>
	public abstract class BundleViewModel : MailGatewayViewModelBase
	{
		protected BundleViewModel(InstallationModel model)
		{
			Model = model;
			ModifyCommand = new DelegateCommand(Modify);
		}

		public InstallationModel Model { get; }

		/// <summary>Shows the page in a dialog.</summary>
		public ICommand ModifyCommand { get; }

		public virtual void LoadFromModel()
		{
		}

		public abstract void SaveToModel();

		protected abstract void Modify();

		protected override void SaveData() => SaveToModel();

		/// <summary>Shows a view of a new view model in a dialog; once saved, this one loads the saved values.</summary>
		protected void Modify<T>(Func<T> createViewModel, Func<T, IDialogControl> createView) where T : BundleViewModel
		{
			T viewModel = createViewModel();
			viewModel.LoadFromModel();
			if (new DialogWindow(createView(viewModel)) { Owner = Bootstrapper.View }.ShowDialog() == true)
			{
				LoadFromModel();
			}
		}

		/// <summary>The value of a string variable, or null when it is not set.</summary>
		protected string GetStringValue(string name) => Model.Engine.StringVariables.Contains(name) ? Model.Engine.StringVariables[name] : null;

		protected void SetStringValue(string name, string value) => Model.Engine.StringVariables[name] = value;

		/// <summary>The value of a numeric variable, or null when it is not set.</summary>
		protected long? GetNumericValue(string name) => Model.Engine.NumericVariables.Contains(name) ? Model.Engine.NumericVariables[name] : (long?)null;

		protected void SetNumericValue(string name, long value) => Model.Engine.NumericVariables[name] = value;

		protected void Log(string message, LogLevel level) => Model.Engine.Log(level, message);
	}
}
