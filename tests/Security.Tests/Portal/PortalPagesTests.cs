using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.UrlSafeguard;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.Net;
using Portal;
using Portal.Attributes;
using Portal.Code;
using Portal.Controllers;
using Portal.Models;
using Security.Tests.FileSynchronization;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The home page, the download error pages, the URL safeguard (its refusals, and a safeguarded link against the allow list the
    /// intranet role replicates) and the error handling, through the controllers the portal routes to.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class PortalPagesTests
    {
        private readonly SqlServerFixture _Fixture;

        public PortalPagesTests(SqlServerFixture server) => _Fixture = server;

        private sealed class Context : HttpContextBase
        {
            public override IPrincipal User { get; set; } = new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);

            public override bool IsCustomErrorEnabled => true;

            public override HttpResponseBase Response { get; } = new HttpResponseWrapper(new HttpResponse(TextWriter.Null));
        }

        [Fact]
        public void HomePageSendsAnAnonymousVisitorToTheLogOn()
        {
            var controller = new HomeController();
            controller.ControllerContext = new ControllerContext(new Context(), new RouteData(), controller);

            var result = Assert.IsType<RedirectToRouteResult>(controller.Index());

            Assert.Equal("Account", result.RouteValues["controller"]);
            Assert.Equal("LogOn", result.RouteValues["action"]);
        }

        [Fact]
        public void GenericErrorShowsTheMessageItsLinkCarries()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration />");
            try
            {
                var manager = new MappedConfigurationManager { Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None) };
                var controller = new FileController(manager, new Lazy<ISecureDataService>(() => null), new Lazy<Brarebex.EvdaDor.Portal.Storage.IStorageService>(() => null));

                var view = Assert.IsType<ViewResult>(controller.GenericError(HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes("Die Datei ist abgelaufen."))));

                Assert.Equal("GenericError", view.ViewName);
                Assert.Equal("Die Datei ist abgelaufen.", Assert.IsType<GenericErrorModel>(view.Model).Error);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AnExceptionInAControllerIsLoggedAndShowsTheErrorView()
        {
            var log = new StringWriter();
            var trace = new InfiniTec.Diagnostics.Trace("Portal") { Source = { Switch = { Level = SourceLevels.All }, Listeners = { new TextWriterTraceListener(log) } } };
            typeof(MvcApplication).GetProperty(nameof(MvcApplication.Trace)).SetValue(null, trace);
            var controller = new HomeController();
            var context = new ExceptionContext(new ControllerContext(new Context(), new RouteData { Values = { ["controller"] = "Home", ["action"] = "Index" } }, controller),
                new InvalidOperationException("The database is gone."));

            new HandleAndLogErrorAttribute { View = "Error" }.OnException(context);

            Assert.Equal("Error", Assert.IsType<ViewResult>(context.Result).ViewName);
            Assert.Equal(500, context.HttpContext.Response.StatusCode);
            Assert.Contains("An unexpected error occured in the controller Home, action Index: The database is gone.", log.ToString());
        }

        [Theory]
        [InlineData("", UrlSafeguardValidationResultType.NoLinkId)]
        [InlineData("not a link token!", UrlSafeguardValidationResultType.InvalidLinkId)]
        public async Task LinkWithoutAValidIdShowsTheValidationResult(string id, UrlSafeguardValidationResultType expected)
        {
            var controller = new LinkController(new Lazy<ISecureDataService>(() => null), null, null, null, null);

            var view = Assert.IsType<ViewResult>(await controller.ValidateLink(id, CancellationToken.None));

            Assert.Equal("UrlSafeguardValidationResult", view.ViewName);
            Assert.Equal(expected, Assert.IsType<UrlSafeguardValidationModel>(view.Model).Result);
        }

        [Fact]
        public async Task AnAllowedLinkRedirectsAndADeactivatedOneShowsTheValidationResult()
        {
            SqlServerFixture.ClearAmbientTransactions();
            var services = new FileSynchronizationTests.Services(_Fixture, "PortalLink");
            var whitelist = new UrlSafeguardWhitelistService(services.Diagnostics, services.Replication, new Lazy<IDatabaseService>(() => services.Database));
            var entry = new SerializedArtefact(new UrlSafeguardWhitelistEntityReplicationArtifact(0, "example.org", UrlSafeguardWhitelistEntityReplicationArtifactOperation.Add), new[] { "intranet" }, ReplicationService.CreateSerializer());
            services.Replication.ProcessArtifacts(new[] { new TransportableArtefact { Id = Guid.NewGuid(), Data = Encoding.UTF8.GetString(entry.Artefact) } });
            var controller = new LinkController(new Lazy<ISecureDataService>(() => services.SecureData), null, null, new Lazy<IUrlSafeguardWhitelistService>(() => whitelist), null);
            Func<string, string> link = target => HttpServerUtility.UrlTokenEncode(new SafeguardUrl(EmailAddress.Parse("alice@example.org"), new Uri(target), false, false, false, false)
                .Encrypt(SafeguardUrl.CreateSecureDataSession(services.SecureData)));

            Assert.Equal("https://www.example.org/page?a=1", Assert.IsType<RedirectResult>(await controller.ValidateLink(link("https://www.example.org/page?a=1"), CancellationToken.None)).Url);
            var view = Assert.IsType<ViewResult>(await controller.ValidateLink(link("https://www.example.net/page"), CancellationToken.None));
            Assert.Equal("UrlSafeguardValidationResult", view.ViewName);
            Assert.Equal(UrlSafeguardValidationResultType.LinkDeactivated, Assert.IsType<UrlSafeguardValidationModel>(view.Model).Result);
        }
    }
}
