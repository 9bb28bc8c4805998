/*
 * Code-behind of the view of InstallationPathViewModel. Both constructors load the XAML content,
 * and the second also hands its view model to the BundleView base.
 */
using Brarebex.EvdaDor.Setup.Portal.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>
	/// Interaction logic for SelectInstallPathView.xaml
	/// </summary>
	public partial class SelectInstallPathView : BundleView<InstallationPathViewModel>
	{
		/// <inheritdoc />
		public SelectInstallPathView()
		{
			InitializeComponent();
		}

		/// <inheritdoc />
		public SelectInstallPathView(InstallationPathViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();
		}
	}
}
