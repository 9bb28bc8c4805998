/*
 * Each test builds an installation model in a new temporary folder, drives one setup page's view
 * model through load, edit and save, and checks the engine variables it writes, then deletes the
 * folder. The test bodies are passed to SetupEnvironment.Run rather than run directly.
 */
using System.IO;
using Brarebex.EvdaDor.Setup.Portal;
using Brarebex.EvdaDor.Setup.Portal.ViewModels;
using Xunit;

namespace Security.Tests.Setup
{
    /// <summary>
    /// The rules of the setup's pages that need no window. The licence agreement (J2), the progress (J7) and the
    /// name=value arguments of the Bootstrapper need the Bootstrapper itself, which Mono cannot load.
    /// </summary>
    [Collection(SqlServer.SqlServerCollection.Name)]
    public class ViewModelValidationTests
    {
        [Fact]
        public void InstallationPathIsLoadedSavedAndABlankOneIsRefused() => SetupEnvironment.Run(InstallationPath);

        private static void InstallationPath()
        {
            // The saved value is put in the engine first, so LoadFromModel has something to read
            // before Path is changed.
            var model = SetupEnvironment.CreateModel(out string folder);
            model.Engine.StringVariables["InstallationPath"] = "/opt/portal";
            var page = new InstallationPathViewModel(model);
            page.LoadFromModel();
            page.Path = "/srv/portal";
            bool closed = false;
            // The handler is attached before saving, so the close request raised by the successful
            // save is seen.
            page.CloseDialogRequested += (sender, e) => closed = true;

            page.SaveDataAndCloseDialog();
            page.Path = " ";

            Assert.True(closed);
            Assert.Equal("/srv/portal", model.Engine.StringVariables["InstallationPath"]);
            // A blank path shows the error window (WPF, which Mono cannot load) and is not saved.
            Assert.Contains("PresentationFramework", Record.Exception(() => page.SaveDataAndCloseDialog()).Message);
            // The refused save leaves the earlier value in place.
            Assert.Equal("/srv/portal", model.Engine.StringVariables["InstallationPath"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DatabaseConfigurationNeedsServerAndDatabaseAndSavesBothCredentials() => SetupEnvironment.Run(DatabaseConfiguration);

        private static void DatabaseConfiguration()
        {
            var model = SetupEnvironment.CreateModel(out string folder);
            var page = new DatabaseConfigurationViewModel(model, false);
            page.LoadFromModel();
            page.DatabaseServer = "127.0.0.1,14333";
            page.RuntimeAuthentication.UseWindowsAuthentication = false;
            page.RuntimeAuthentication.UserName = "portal";

            Assert.True(page.IsLocked);
            // Without a database name validation fails even with the server and runtime user set;
            // setting the name alone turns it true.
            Assert.False(page.ValidateAsync(false).Result);
            page.DatabaseName = "Portal";
            Assert.True(page.ValidateAsync(false).Result);
            page.SaveToModel();

            Assert.Equal("127.0.0.1,14333/Portal", model.Engine.StringVariables["DatabaseServer"] + "/" + model.Engine.StringVariables["DatabaseName"]);
            // The administrative side was not touched after loading, so it is saved with Windows
            // authentication (1) while the runtime side saves the SQL user name.
            Assert.Equal(1, model.Engine.NumericVariables["AdministrativeDatabaseWindowsAuthentication"]);
            Assert.Equal("portal", model.Engine.StringVariables["RuntimeDatabaseUserName"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void IisSiteChoiceIsSiteOneOrTheSavedSiteWithTheDefaultVirtualDirectory() => SetupEnvironment.Run(IisSiteChoice);

        private static void IisSiteChoice()
        {
            var model = SetupEnvironment.CreateModel(out string folder);
            // The available sites are set through reflection: site 1, "Default Web Site", and site
            // 2, "Intranet".
            typeof(InstallationModel).GetProperty("AvailableWebSites").SetValue(model, new[] { new WebSite("Default Web Site", 1, true), new WebSite("Intranet", 2, false) });
            var page = new IisConfigurationViewModel(model);

            page.LoadFromModel();
            // With no saved site name the page picks site 1 and the default virtual directory.
            Assert.Equal("Default Web Site/enQsig", page.SelectedIisWebSite.Name + "/" + page.VirtualDirectory);

            // The saved name is lower-case, yet the page loads Intranet and then saves its id 2
            // and its own spelling, so the match by name ignores case.
            model.Engine.StringVariables["IisWebSiteName"] = "intranet";
            page.LoadFromModel();
            page.SaveToModel();
            Assert.Equal(2, model.Engine.NumericVariables["IisWebSiteId"]);
            Assert.Equal("Intranet", model.Engine.StringVariables["IisWebSiteName"]);
            Directory.Delete(folder, true);
        }
    }
}
