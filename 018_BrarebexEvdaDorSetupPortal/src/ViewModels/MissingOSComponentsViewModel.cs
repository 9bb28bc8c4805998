/*
 * Works out which required IIS and .NET Windows features are not yet installed and exposes them as
 * a list, a short summary text and an all-present flag. The required names are a common set plus a
 * set chosen by operating system version. SaveToModel writes the names of the missing features to
 * the "WindowsFeaturesToInstall" string variable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using InfiniTec.Collection.Generic;
using InfiniTec.Native;
using Microsoft.Win32;
using Brarebex.EvdaDor.Setup.Portal.Views;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
	public class MissingOSComponentsViewModel : BundleViewModel
	{
		#region Fields

		private static readonly string[] CommonFeatures = new[] { "Web-Common-Http", "Web-Static-Content",
			"Web-Http-Errors", "Web-ISAPI-Ext", "Web-ISAPI-Filter", "Web-Security", "Web-Filtering", "Web-Stat-Compression",
			"Web-Dyn-Compression", "Web-Mgmt-Tools"};

		private static readonly string[] WindowsServer2008Features = new[] { "Web-Asp-Net", "Web-Net-Ext" };
		private static readonly string[] WindowsServer2012Features = new[] { "Web-Asp-Net45", "Web-Net-Ext45", "NET-Framework-45-ASPNET", "NET-Framework-45-Core"};

		private string _MissingFeaturesDescription;
		private IEnumerable<WindowsFeature> _WindowsFeatures;
		private bool _AllFeaturesArePresent;

		#endregion

		#region Constructor
		public MissingOSComponentsViewModel(InstallationModel model)
			: base(model)
		{
		}
		#endregion

		public override void LoadFromModel()
		{
			base.LoadFromModel();

			// Version 6.2 or later selects the 2012 set, anything earlier the 2008 set. Each
			// required name is paired with the model's feature of that name; pairs without a model
			// feature are dropped by NotNull, so a required name the model does not know is never
			// reported as missing.
			var missingFeatures = CommonFeatures.Concat(Environment.OSVersion.Version >= new Version(6, 2) ? WindowsServer2012Features : WindowsServer2008Features)
				.LeftOuterJoin(Model.WindowsFeatures, s => s, w => w.Name)
				.Execute()
				.Select(s => s.Item2)
				.NotNull()
				.Where(s => !s.IsInstalled)
				.Execute();

			// Only the first three display names are listed; five missing features give "A, B, C
			// (5 total)", while exactly three give just "A, B, C".
			string description = missingFeatures
				.Take(3)
				.Select(s => s.DisplayName)
				.Join(", ");

			if (missingFeatures.Count > 3)
			{
				description +=
					string.Format(CultureInfo.CurrentCulture, " ({0} total)", missingFeatures.Count);
			}

			MissingFeaturesDescription = description;
			WindowsFeatures = missingFeatures;
			// An empty result gives an empty description and sets the flag to true.
			AllFeaturesArePresent = !missingFeatures.Any();
		}

		public IEnumerable<WindowsFeature> WindowsFeatures
		{
			get => _WindowsFeatures;
			set => SetPropertyValue(() => WindowsFeatures, value, ref _WindowsFeatures);
		}

		public bool AllFeaturesArePresent
		{
			get => _AllFeaturesArePresent;
			set => SetPropertyValue(() => AllFeaturesArePresent, value, ref _AllFeaturesArePresent);
		}

		public string MissingFeaturesDescription
		{
			get => _MissingFeaturesDescription;
			set => SetPropertyValue(() => MissingFeaturesDescription, value, ref _MissingFeaturesDescription);
		}

		protected override void Modify()
		{
			// Unlike the licence view, editing works on a fresh view model built from the same
			// model.
			this.Modify(() => new MissingOSComponentsViewModel(Model), v => new MissingOSComponentsView(v));
		}

		public override void SaveToModel()
		{
			// Names are joined with commas and no spaces, so no missing features gives an empty
			// string.
			SetStringValue("WindowsFeaturesToInstall", WindowsFeatures.Select(f => f.Name).Join(","));
		}

		protected override bool Validate()
		{
			return true;
		}

	}
}
