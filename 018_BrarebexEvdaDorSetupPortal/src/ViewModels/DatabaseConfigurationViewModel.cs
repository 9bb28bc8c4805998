using System.Collections.Generic;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Setup.Portal.Views;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
	/// <summary>
	/// The database of the portal: the SQL Server instance, chosen from the ones the model enumerates, the database
	/// name and the credentials for setup (administrative) and for the portal (runtime).
	/// </summary>
	public sealed class DatabaseConfigurationViewModel : BundleViewModel
	{
		private readonly bool _IsGatewayProduct;
		private IEnumerable<string> _AvailableDatabaseInstances;
		private string _DatabaseServer;
		private string _DatabaseName;
		private bool _SqlExpressIsInstalled;
		private bool _IsLocked;

		/// <param name="model">The model.</param>
		/// <param name="isGatewayProduct">Whether a gateway product is set up, which needs no existing database, so
		/// the page is not locked until the database instances are enumerated.</param>
		public DatabaseConfigurationViewModel(InstallationModel model, bool isGatewayProduct)
			: base(model)
		{
			_IsGatewayProduct = isGatewayProduct;
			AdministrativeAuthentication = RegisterSubViewModel(new DatabaseAuthenticationViewModel(model, DatabaseAuthenticationUsage.Administrative));
			RuntimeAuthentication = RegisterSubViewModel(new DatabaseAuthenticationViewModel(model, DatabaseAuthenticationUsage.Runtime));
			model.SqlDatabaseEnumerationCompleted += (sender, e) => LoadAvailableDatabaseInstances();
			LoadAvailableDatabaseInstances();
		}

		public DatabaseAuthenticationViewModel AdministrativeAuthentication { get; }

		public DatabaseAuthenticationViewModel RuntimeAuthentication { get; }

		/// <summary>Locked until the database instances are enumerated, unless a gateway product is set up.</summary>
		public bool IsLocked
		{
			get => _IsLocked;
			private set => SetPropertyValue(() => IsLocked, value, ref _IsLocked);
		}

		public IEnumerable<string> AvailableDatabaseInstances
		{
			get => _AvailableDatabaseInstances;
			private set => SetPropertyValue(() => AvailableDatabaseInstances, value, ref _AvailableDatabaseInstances);
		}

		public string DatabaseServer
		{
			get => _DatabaseServer;
			set => SetPropertyValue(() => DatabaseServer, value, ref _DatabaseServer);
		}

		public string DatabaseName
		{
			get => _DatabaseName;
			set => SetPropertyValue(() => DatabaseName, value, ref _DatabaseName);
		}

		/// <summary>Set when detection found SQL Server Express installed by this bundle.</summary>
		public bool SqlExpressIsInstalled
		{
			get => _SqlExpressIsInstalled;
			set => SetPropertyValue(() => SqlExpressIsInstalled, value, ref _SqlExpressIsInstalled);
		}

		private void LoadAvailableDatabaseInstances()
		{
			AvailableDatabaseInstances = Model.AvailableDatabaseInstances;
			IsLocked = !_IsGatewayProduct && !Model.IsDatabaseEnumerationComplete;
		}

		public override void LoadFromModel()
		{
			base.LoadFromModel();

			DatabaseServer = GetStringValue("DatabaseServer");
			DatabaseName = GetStringValue("DatabaseName");
			AdministrativeAuthentication.LoadFromModel();
			RuntimeAuthentication.LoadFromModel();
		}

		public override void SaveToModel()
		{
			SetStringValue("DatabaseServer", DatabaseServer);
			SetStringValue("DatabaseName", DatabaseName);
			AdministrativeAuthentication.SaveToModel();
			RuntimeAuthentication.SaveToModel();
		}

		protected override void Modify()
		{
			Modify(() => new DatabaseConfigurationViewModel(Model, _IsGatewayProduct), v => new DatabaseConfigurationView(v));
		}

		protected override bool Validate() => ValidateAsync(true).Result;

		/// <summary>A database server and a database name are needed.</summary>
		/// <param name="showErrors">Whether a failed validation is shown to the user.</param>
		public Task<bool> ValidateAsync(bool showErrors)
		{
			string error = string.IsNullOrWhiteSpace(DatabaseServer) ? "Please choose the SQL Server instance."
				: string.IsNullOrWhiteSpace(DatabaseName) ? "Please specify the name of the database." : null;
			if (error != null && showErrors)
			{
				ShowErrorWindow("Database configuration", error, true);
			}

			return Task.FromResult(error == null);
		}
	}
}
