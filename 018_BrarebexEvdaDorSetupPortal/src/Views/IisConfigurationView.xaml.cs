/*
 * Code-behind for the IIS configuration page: both constructors load the XAML, and the view-model
 * constructor also passes the model to BundleView.
 */
using Brarebex.EvdaDor.Setup.Portal.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>
	/// Interaction logic for IisConfigurationView.xaml
	/// </summary>
	public partial class IisConfigurationView : BundleView<IisConfigurationViewModel>
	{
		/// <inheritdoc />
		public IisConfigurationView()
		{
			InitializeComponent();
		}

		/// <inheritdoc />
		public IisConfigurationView(IisConfigurationViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();
		}
	}
}
