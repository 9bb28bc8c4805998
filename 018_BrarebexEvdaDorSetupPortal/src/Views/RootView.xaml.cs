using System;
using System.Windows;
using Brarebex.EvdaDor.Setup.Portal.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>
	/// The wizard window: the state, the pages to change, the progress, and install or uninstall.
	/// </summary>
	public partial class RootView : Window
	{
		private readonly RootViewModel _ViewModel;

		public RootView(RootViewModel viewModel)
		{
			_ViewModel = viewModel;
			DataContext = viewModel;
			InitializeComponent();
		}

		/// <summary>Plans the action of the detected state once the pages are valid.</summary>
		private async void OnPlan(object sender, RoutedEventArgs e)
		{
			if (await _ViewModel.ValidateAsync())
			{
				_ViewModel.Plan();
			}
		}

		private void OnCancel(object sender, RoutedEventArgs e) => _ViewModel.Cancel();

		/// <summary>The setup ends with its window.</summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			_ViewModel.Model.InvokeShutdown();
		}
	}
}
