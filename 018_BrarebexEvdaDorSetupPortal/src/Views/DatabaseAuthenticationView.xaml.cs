/*
 * Code-behind for the database authentication page: both constructors load the XAML layout, and
 * the view-model constructor also hands the model to BundleView.
 */
using Brarebex.EvdaDor.Setup.Portal.ViewModels;
using System.Windows;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>
	/// Interaction logic for DatabaseAuthenticationView.xaml
	/// </summary>
	public partial class DatabaseAuthenticationView : BundleView<DatabaseAuthenticationViewModel>
	{
		/// <inheritdoc />
		public DatabaseAuthenticationView()
		{
			InitializeComponent();
		}

		/// <inheritdoc />
		public DatabaseAuthenticationView(DatabaseAuthenticationViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();
		}
	}
}
