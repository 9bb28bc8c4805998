using Brarebex.EvdaDor.UI.Controls;
using Brarebex.EvdaDor.UI.Dialogs;
using Brarebex.EvdaDor.UI.ViewModels;
using Brarebex.EvdaDor.UI.Views;
using System.Windows;
using System.Windows.Controls;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>
	/// A dialog control to be used in the bundles.
	/// </summary>
	/// <typeparam name="T">The view model to this view.</typeparam>
	public class BundleView<T> : DialogControl<T> where T : MailGatewayViewModelBase
	{
		/// <inheritdoc />
		public BundleView()
		{
		}

		/// <inheritdoc />
		protected BundleView(T viewModel) : base(viewModel)
		{
		}

		/// <inheritdoc />
		protected sealed override void SaveData()
		{
			// The sealed override means every wizard page saves and closes through its view model.
			ViewModel.SaveDataAndCloseDialog();
		}
	}
}
