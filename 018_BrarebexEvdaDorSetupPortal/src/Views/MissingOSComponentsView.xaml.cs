/*
 * Code-behind of the view of MissingOSComponentsViewModel. Both constructors load the XAML
 * content, and the second also hands its view model to the BundleView base.
 */
using Brarebex.EvdaDor.Setup.Portal.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>
	/// Interaction logic for MissingOSComponentsView.xaml
	/// </summary>
	public partial class MissingOSComponentsView : BundleView<MissingOSComponentsViewModel>
	{
		/// <inheritdoc />
		public MissingOSComponentsView()
		{
			InitializeComponent();
		}

		/// <inheritdoc />
		public MissingOSComponentsView(MissingOSComponentsViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();
		}
	}
}
