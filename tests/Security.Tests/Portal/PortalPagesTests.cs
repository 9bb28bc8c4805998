/*
 * Exercises the portal's controllers and views without a web server. Controllers get a minimal
 * HttpContextBase or a real HttpContext over a simple worker request. Views are compiled from the
 * site's Razor sources at test time and rendered to a string by Render, which MailControllerTests
 * also calls. The tests cover the home redirect, the generic error message, the logging error
 * attribute, the encoding of apostrophes and quotes in account pages, and link validation. The
 * last test runs against an allow list filled by processing a replicated artefact through the
 * shared services set.
 */
using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Mvc.Razor;
using System.Web.Razor;
using System.Web.Routing;
using System.Web.WebPages.Razor.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.UrlSafeguard;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.Net;
using Microsoft.CSharp;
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
    /// intranet role replicates), the error handling and the texts of the account pages, through the controllers the portal
    /// routes to and the views they return.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class PortalPagesTests
    {
        private readonly SqlServerFixture _Fixture;

        /// <summary>
        /// The constructor clears no ambient transactions; the one test that uses the database
        /// clears them itself.
        /// </summary>
        public PortalPagesTests(SqlServerFixture server) => _Fixture = server;

        /// <summary>
        /// A minimal HTTP context: an anonymous principal with an empty name and no roles, a switch
        /// for custom errors, and a response writing to TextWriter.Null, so status codes can be set
        /// and read without output.
        /// </summary>
        private sealed class Context : HttpContextBase
        {
            public override IPrincipal User { get; set; } = new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);

            /// <summary>
            /// A public field, so a test can turn custom errors off in an object initializer.
            /// </summary>
            public bool CustomErrors = true;

            public override bool IsCustomErrorEnabled => CustomErrors;

            public override HttpResponseBase Response { get; } = new HttpResponseWrapper(new HttpResponse(TextWriter.Null));
        }

        /// <summary>
        /// Renders a view of the site with its model as the view engine does, without layout, compiled with the namespaces of
        /// Views/Web.config. Mono's runtime finds the site's configuration (the machine key that protects the anti-forgery field)
        /// through the domain data a hosted site has, so these are set for the request and removed again.
        /// </summary>
        internal static string Render(string view, object model)
        {
            // The site folder 017_Portal is found five levels up from the test binaries; it must
            // hold the Views folder and the bin folder used below.
            string site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "017_Portal"));
            // Opens Views/Web.config as a mapped configuration file to read the Razor page
            // namespaces the site's views are compiled with.
            var razor = (RazorWebSectionGroup)System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(site, "Views", "Web.config") }, ConfigurationUserLevel.None).GetSectionGroup(RazorWebSectionGroup.GroupName);
            var host = new MvcWebPageRazorHost("~/Views/" + view, Path.Combine(site, "Views", view));
            foreach (NamespaceInfo name in razor.Pages.Namespaces) host.NamespaceImports.Add(name.Namespace);
            GeneratorResults code;
            // Razor turns the .cshtml source into a CodeDOM unit for the host's virtual path.
            using (var reader = new StreamReader(host.PhysicalPath)) code = new RazorTemplateEngine(host).GenerateCode(reader);
            // Every loaded assembly with a file on disk is referenced, since dynamic or in-memory
            // ones have no path to pass, plus Microsoft.CSharp and the site's
            // System.Web.Optimization.
            var references = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.Location != string.Empty).Select(a => a.Location).Concat(new[] { "Microsoft.CSharp.dll", Path.Combine(site, "bin", "System.Web.Optimization.dll") });
            var compiled = new CSharpCodeProvider().CompileAssemblyFromDom(new CompilerParameters(references.ToArray()), code.GeneratedCode);
            // The compiler errors become the failure message, so a view that does not compile
            // shows why.
            Assert.False(compiled.Errors.HasErrors, string.Join("\n", compiled.Errors.Cast<CompilerError>()));

            var writer = new StringWriter();
            AppDomain.CurrentDomain.SetData(".appPath", site);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // A real HttpContext over a SimpleWorkerRequest writing into the same writer, for code
            // in the view that reads HttpContext.Current.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest(view, string.Empty, writer));
            try
            {
                var controller = new HomeController();
                controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new RouteData(), controller);
                var razorView = new RenderedView(controller.ControllerContext, host.VirtualPath);
                // The page instance is made from the first exported type of the compiled assembly,
                // the generated view class, and rendered with the model in its view data.
                razorView.Render(new ViewContext(controller.ControllerContext, razorView, new ViewDataDictionary(model), new TempDataDictionary(), writer), writer, Activator.CreateInstance(compiled.CompiledAssembly.GetExportedTypes()[0]));
                return writer.ToString();
            }
            finally
            {
                // Static state is reset so later tests see no current context and no site paths.
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appPath", null);
                AppDomain.CurrentDomain.SetData(".appVPath", null);
            }
        }

        /// <summary>
        /// Exposes RazorView's protected RenderView, so a page compiled here can be rendered
        /// without the view engine looking it up; there is no layout and the false argument skips
        /// view start pages.
        /// </summary>
        private sealed class RenderedView : RazorView
        {
            public RenderedView(ControllerContext context, string path) : base(context, path, null, false, null) { }

            public void Render(ViewContext context, TextWriter writer, object page) => RenderView(context, writer, page);
        }

        [Fact]
        public void HomePageSendsAnAnonymousVisitorToTheLogOn()
        {
            var controller = new HomeController();
            controller.ControllerContext = new ControllerContext(new Context(), new RouteData(), controller);

            // An anonymous visitor is redirected to Account/LogOn rather than shown a view.
            var result = Assert.IsType<RedirectToRouteResult>(controller.Index());

            Assert.Equal("Account", result.RouteValues["controller"]);
            Assert.Equal("LogOn", result.RouteValues["action"]);
        }

        [Fact]
        public void GenericErrorShowsTheMessageItsLinkCarries()
        {
            // FileController needs a configuration manager, and an empty configuration file gives
            // one with no settings.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration />");
            try
            {
                var manager = new MappedConfigurationManager { Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None) };
                var controller = new FileController(manager, new Lazy<ISecureDataService>(() => null), new Lazy<Brarebex.EvdaDor.Portal.Storage.IStorageService>(() => null));

                // The message is UTF-8 bytes URL-token encoded, as an error link carries it, and
                // GenericError decodes it back unchanged.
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
            // A trace that logs every level into the log writer, so the error line can be searched
            // for.
            var trace = new InfiniTec.Diagnostics.Trace("Portal") { Source = { Switch = { Level = SourceLevels.All }, Listeners = { new TextWriterTraceListener(log) } } };
            // Sets the static MvcApplication.Trace by reflection; this replaces the application's
            // trace for the rest of the process.
            typeof(MvcApplication).GetProperty(nameof(MvcApplication.Trace)).SetValue(null, trace);
            var controller = new HomeController();
            // The route values name the controller and action that the attribute writes into the
            // log line.
            var context = new ExceptionContext(new ControllerContext(new Context(), new RouteData { Values = { ["controller"] = "Home", ["action"] = "Index" } }, controller),
                new InvalidOperationException("The database is gone."));

            new HandleAndLogErrorAttribute { View = "Error" }.OnException(context);

            Assert.Equal("Error", Assert.IsType<ViewResult>(context.Result).ViewName);
            // The status code is read from the Context's response, which the attribute set to 500.
            Assert.Equal(500, context.HttpContext.Response.StatusCode);
            Assert.Contains("An unexpected error occured in the controller Home, action Index: The database is gone.", log.ToString());

            // With custom errors off no view is set, so the error is left to the server to answer.
            context = new ExceptionContext(new ControllerContext(new Context { CustomErrors = false }, context.RouteData, controller), context.Exception);
            new HandleAndLogErrorAttribute { View = "Error" }.OnException(context);
            // The exception is left unhandled, so it propagates to the server's own error
            // handling.
            Assert.False(context.ExceptionHandled);
        }

        [Fact]
        public void RegistrationAndPasswordResetPagesShowPlainApostrophesAndQuotes()
        {
            // &#39; and &quot; are Razor's HTML encoding of a plain apostrophe and quote; text
            // already encoded in the resources would appear encoded twice, as &amp;#39;.
            Assert.Contains("If you don&#39;t remember your password anymore", Render("Account/RegistrationCompleted.cshtml", null));
            Assert.Contains("under the &quot;Change Password&quot; option", Render("Account/ResetPassword.cshtml", new ResetPasswordModel { HasRequestBeenProcessed = true }));
        }

        /// <summary>
        /// An empty id gives NoLinkId, and a string that is not a valid URL token gives
        /// InvalidLinkId.
        /// </summary>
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
            // Clears ambient transactions left by earlier tests before the shared services set
            // opens its database.
            SqlServerFixture.ClearAmbientTransactions();
            var services = new FileSynchronizationTests.Services(_Fixture, "PortalLink");
            var whitelist = new UrlSafeguardWhitelistService(services.Diagnostics, services.Replication, new Lazy<IDatabaseService>(() => services.Database));
            // An allow-list entry that adds example.org, serialized for the intranet role.
            var entry = new SerializedArtefact(new UrlSafeguardWhitelistEntityReplicationArtifact(0, "example.org", UrlSafeguardWhitelistEntityReplicationArtifactOperation.Add), new[] { "intranet" }, ReplicationService.CreateSerializer());
            // The artefact is processed as if it had arrived through replication, which fills the
            // allow list the whitelist service reads.
            services.Replication.ProcessArtifacts(new[] { new TransportableArtefact { Id = Guid.NewGuid(), Data = Encoding.UTF8.GetString(entry.Artefact) } });
            var controller = new LinkController(new Lazy<ISecureDataService>(() => services.SecureData), null, null, new Lazy<IUrlSafeguardWhitelistService>(() => whitelist), null);
            // Builds a safeguarded link as a mail would carry it: the target and sender encrypted
            // with a secure data session, then URL-token encoded.
            Func<string, string> link = target => HttpServerUtility.UrlTokenEncode(new SafeguardUrl(EmailAddress.Parse("alice@example.org"), new Uri(target), false, false, false, false)
                .Encrypt(SafeguardUrl.CreateSecureDataSession(services.SecureData)));

            Assert.Equal("https://www.example.org/page?a=1", Assert.IsType<RedirectResult>(await controller.ValidateLink(link("https://www.example.org/page?a=1"), CancellationToken.None)).Url);
            // example.net has no allow-list entry, so the link is reported as deactivated instead
            // of redirected.
            var view = Assert.IsType<ViewResult>(await controller.ValidateLink(link("https://www.example.net/page"), CancellationToken.None));
            Assert.Equal("UrlSafeguardValidationResult", view.ViewName);
            Assert.Equal(UrlSafeguardValidationResultType.LinkDeactivated, Assert.IsType<UrlSafeguardValidationModel>(view.Model).Result);
        }
    }
}
