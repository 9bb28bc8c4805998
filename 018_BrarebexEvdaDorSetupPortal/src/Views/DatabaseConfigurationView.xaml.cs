/*
 * Code-behind for the database configuration page: each constructor loads its XAML layout, and one
 * also passes a view model to BundleView.
 */
using Brarebex.EvdaDor.Setup.Portal.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>
	/// Interaction logic for DatabaseConfigurationView.xaml
	/// </summary>
	public partial class DatabaseConfigurationView : BundleView<DatabaseConfigurationViewModel>
	{
		/// <inheritdoc />
		public DatabaseConfigurationView()
		{
			InitializeComponent();
		}

		/// <inheritdoc />
		public DatabaseConfigurationView(DatabaseConfigurationViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();
		}
	}
}
