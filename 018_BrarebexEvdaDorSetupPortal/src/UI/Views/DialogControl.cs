using System.Windows.Controls;
using Brarebex.EvdaDor.UI.Controls;
using Brarebex.EvdaDor.UI.ViewModels;

namespace Brarebex.EvdaDor.UI.Views
{
	/// <summary>A view of a view model, shown in a dialog window.</summary>
	/// <typeparam name="T">The view model of this view.</typeparam>
	public abstract class DialogControl<T> : UserControl, IDialogControl where T : MailGatewayViewModelBase
	{
		protected DialogControl()
		{
		}

		protected DialogControl(T viewModel)
		{
			ViewModel = viewModel;
			DataContext = viewModel;
		}

		public T ViewModel { get; }

		MailGatewayViewModelBase IDialogControl.ViewModel => ViewModel;

		void IDialogControl.SaveData() => SaveData();

		/// <summary>Saves the data when the dialog is confirmed.</summary>
		protected abstract void SaveData();
	}
}
