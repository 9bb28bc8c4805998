using Brarebex.EvdaDor.UI.ViewModels;

namespace Brarebex.EvdaDor.UI.Controls
{
	/// <summary>A control shown in a dialog window, which saves its data when the dialog is confirmed.</summary>
	public interface IDialogControl
	{
		MailGatewayViewModelBase ViewModel { get; }

		void SaveData();
	}
}
