using Brarebex.EvdaDor.Setup.Portal.Views;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
	/// <summary>
	/// The credentials used with the database for one use (administration during setup, or the portal at run time):
	/// Windows authentication, or a SQL Server login.
	/// </summary>
	public sealed class DatabaseAuthenticationViewModel : BundleViewModel
	{
		private readonly DatabaseAuthenticationUsage _Usage;
		private bool _UseWindowsAuthentication;
		private string _UserName;
		private string _Password;

		public DatabaseAuthenticationViewModel(InstallationModel model, DatabaseAuthenticationUsage usage)
			: base(model)
		{
			_Usage = usage;
		}

		public bool UseWindowsAuthentication
		{
			get => _UseWindowsAuthentication;
			set => SetPropertyValue(() => UseWindowsAuthentication, value, ref _UseWindowsAuthentication);
		}

		public string UserName
		{
			get => _UserName;
			set => SetPropertyValue(() => UserName, value, ref _UserName);
		}

		public string Password
		{
			get => _Password;
			set => SetPropertyValue(() => Password, value, ref _Password);
		}

		public override void LoadFromModel()
		{
			base.LoadFromModel();

			// Windows authentication unless a login was saved.
			UseWindowsAuthentication = GetNumericValue(_Usage + "DatabaseWindowsAuthentication").GetValueOrDefault(1) != 0;
			UserName = GetStringValue(_Usage + "DatabaseUserName");
			Password = GetStringValue(_Usage + "DatabasePassword");
		}

		public override void SaveToModel()
		{
			SetNumericValue(_Usage + "DatabaseWindowsAuthentication", UseWindowsAuthentication ? 1 : 0);
			SetStringValue(_Usage + "DatabaseUserName", UseWindowsAuthentication ? string.Empty : UserName);
			SetStringValue(_Usage + "DatabasePassword", UseWindowsAuthentication ? string.Empty : Password);
		}

		protected override void Modify()
		{
			Modify(() => new DatabaseAuthenticationViewModel(Model, _Usage), v => new DatabaseAuthenticationView(v));
		}

		/// <summary>A SQL Server login needs a user name.</summary>
		protected override bool Validate()
		{
			if (!UseWindowsAuthentication && string.IsNullOrWhiteSpace(UserName))
			{
				ShowErrorWindow("Database authentication", "Please specify the user name of the SQL Server login.", true);
				return false;
			}

			return true;
		}
	}
}
