/*
 * Code-behind for the licence agreement page: both constructors load its XAML layout, and the
 * view-model constructor also passes the model to BundleView.
 */
using System.Windows;
using System.Windows.Controls;
using Brarebex.EvdaDor.Setup.Portal.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>
	/// Interaction logic for LicenceAgreementView.xaml
	/// </summary>
	public partial class LicenceAgreementView : BundleView<LicenceAgreementViewModel>
	{
		/// <inheritdoc />
		public LicenceAgreementView()
		{
			InitializeComponent();
		}

		/// <inheritdoc />
		public LicenceAgreementView(LicenceAgreementViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();
		}
	}
}
