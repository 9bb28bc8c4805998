/*
 * Starts the web portal. On start it builds a Unity container of mostly single-instance services
 * and resolves many of them early so their constructors run. It then hands that container to MVC,
 * Web API and the service host factory, and registers filters, routes, bundles and Web API
 * services. The static container and the static Trace set during startup are shared by every later
 * request and by the nested exception logger. For each request, BeginRequest creates the
 * script-nonce list and redirects plain HTTP to HTTPS, and PreSendRequestHeaders turns that list
 * into the Content-Security-Policy header along with the other HTTPS-only headers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.ServiceModel.Activation;
using System.ServiceProcess;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.WebHost;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using Portal.Attributes;
using Portal.Code;
using Brarebex;
using Brarebex.Configuration;
using Brarebex.IO;
using Brarebex.Net;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Common;
using Brarebex.EvdaDor.Cyren;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.IO;
using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.Mime.Detection;
using Brarebex.EvdaDor.Net;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.ServiceConfiguration;
using Brarebex.EvdaDor.Serialization;
using Brarebex.EvdaDor.Text;
using Brarebex.EvdaDor.UrlSafeguard;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.EvdaDor.WebServices;
using Microsoft.Extensions.DependencyInjection;
using Brarebex.EvdaDor.UrlDetector;
using InfiniTec;
using InfiniTec.Diagnostics;
using Trace = InfiniTec.Diagnostics.Trace;
using Portal.Properties;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Portal
{
    public class MvcApplication : HttpApplication
    {
        /// <summary>
        /// Built once in RegisterDependencies and read afterwards by Application_Start and
        /// ReplicateMachineKeyInfo; it is null until RegisterDependencies runs, so nothing may
        /// resolve from it earlier.
        /// </summary>
        private static IUnityContainer _UnityContainer;

        /// <summary>
        /// Root trace for the portal, assigned partway through RegisterDependencies after the
        /// configuration-saved handler is subscribed, so code that can run before that reads it
        /// with a null check.
        /// </summary>
        public static Trace Trace
        {
            get; private set;
        }

        /// <summary>
        /// Filters added here apply to every MVC action; the error filter is configured with the
        /// Error view.
        /// </summary>
        private static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleAndLogErrorAttribute { View = @"Error" });
            filters.Add(new RestoreHttpContextAttribute());
        }

        /// <summary>
        /// Routes are matched in registration order, so specific patterns come first and the
        /// catch-all Default comes last; MapHttpRoute entries go to Web API controllers, MapRoute
        /// entries to MVC controllers.
        /// </summary>
        private static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapHttpRoute("DefaultApi",
                "api/{controller}/{action}/{id}",
                new { id = UrlParameter.Optional }
            );

            routes.MapHttpRoute("DefaultApi2",
                "api/{controller}/{id}",
                new { id = UrlParameter.Optional }
            );

            // Route constraints are regular expressions matched against the whole segment, so
            // folder needs at least 20 characters; File/abc skips this route and falls through to
            // Default, which reads it as controller File, action abc.
            routes.MapHttpRoute("FileDownload",
                "File/{folder}",
                new { controller = @"Download" },
                new { folder = @".{20,}" }
            );

            routes.MapRoute("URL Safeguard",
                "Link",
                new { controller = @"Link", action = @"ValidateLink" }
            );

            // Needs exactly four segments, so it cannot overlap the two-segment FileDownload
            // pattern above.
            routes.MapHttpRoute("LegacyFileDownload",
                "File/Get/{folder}/{fileName}",
                new { controller = @"Download" }
            );

            routes.MapRoute("FileDownloadLandingPage",
                "File/Landing/{folder}",
                new { controller = @"File", action = @"Landing" },
                new { folder = @".{20,}" }
            );

            // Registered before MailReply because Mail/{*id} would also match Mail/new and send it
            // to Edit with id new.
            routes.MapRoute(
                "NewMail",
                "Mail/new",
                new { controller = "Mail", action = "New" }
            );

            // The catch-all id takes the rest of the path, slashes included.
            routes.MapRoute(
                "MailReply",
                "Mail/{*id}",
                new { controller = "Mail", action = "Edit" }
            );

            routes.MapRoute(
                "Legacy MailReply",
                "MailReply/Create/{*id}",
                new { controller = "Mail", action = "Edit" }
            );

            routes.MapHttpRoute("StoredFiles",
                @"StoredFiles",
                new { controller = @"Upload", action = @"EnumerateFiles" }
                );

            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}/{folder}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional, folder = UrlParameter.Optional }
            );
        }

        // ReSharper disable once FunctionComplexityOverflow
        private static void RegisterDependencies()
        {
            // Order matters here: all registrations come before the block of early Resolve calls,
            // and the container is handed to MVC, Web API and the service host factory only near
            // the end, after those resolves have completed without throwing.
            Brarebex.Security.WindowsCng.EnableDefaultProviders();

            // Each license key is applied before any service is constructed.
            foreach (var keyInfo in SecureBlackBox.LicenceKeys)
            {
                SBUtils.__Global.SetLicenseKey(keyInfo);
            }

            // The same configuration instance is registered in the container and later passed to
            // the scanner service initialization and the save handler.
            ConfigurationManager configurationManager = new ConfigurationManager(
                    HostingEnvironment.MapPath(@"~/app_data/WebPortal.config"), false, true);

            // These classes are also used in the WebPortal. This changes the current role, so forms-based authentication finds AD users.
            Brarebex.EvdaDor.Security.ServiceManagement.CurrentRole =
                EvdaDorRoles.ManagementService;

            // Sets the protocols allowed for outgoing connections that use ServicePointManager in
            // this process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // to resolve HttpClientFactory for EvdaDor classes
            ServiceCollection services = new ServiceCollection();
            // The named client NoFollow does not follow redirects and decompresses gzip and
            // deflate responses; IHttpClientFactory requests to Unity are delegated to this
            // provider below.
            services.AddHttpClient("NoFollow")
                .ConfigurePrimaryHttpMessageHandler(() =>
                {
                    return new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                        AllowAutoRedirect = false,
                    };
                });
            var serviceProvider = services.BuildServiceProvider();

            _UnityContainer = new UnityContainer();
            _UnityContainer.RegisterInstance<IConfigurationManager>(configurationManager);
            // ContainerControlledLifetimeManager gives one instance per registration for the
            // container's lifetime; registrations without it, such as ICertificateManager, get a
            // new instance on each resolve.
            _UnityContainer.RegisterType<IChildProcessManager, ChildProcessManager>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<Code.IPasswordRequestService, Code.PasswordRequestService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IIssueService, IssueService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IDiagnosticsService, PortalDiagnosticsService>(new ContainerControlledLifetimeManager());

            // The resolved instance is discarded; the call only forces the type to be constructed
            // now, with the services registered above available to its constructor.
            _UnityContainer.Resolve<HttpServerCertificateValidation>();

            _UnityContainer.RegisterType<IDatabaseService, DatabaseService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IFileSystemService, FileSystemService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IReplicationController, ReplicationController>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<ICertificateManager, CertificateManager>();
            _UnityContainer.RegisterType<ISecureDataService, SecureDataService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<ILicenseService, WebPortalLicenseService>(new ContainerControlledLifetimeManager());
            // InjectionFactory runs the delegate on each resolve, returning the factory from the
            // Microsoft service provider built above.
            _UnityContainer.RegisterType<System.Net.Http.IHttpClientFactory>(new InjectionFactory((u) => serviceProvider.GetService<System.Net.Http.IHttpClientFactory>()));

            // Adapters for the MVC DependencyResolver: MVC treats a null result as not registered
            // and falls back to its own activation, so a failed resolution becomes null here and
            // an empty list in GetServicesMethod instead of an exception.
            object GetServiceMethod(Type t)
            {
                try
                {
                    return _UnityContainer.Resolve(t);
                }
                catch (ResolutionFailedException)
                {
                    return null;
                }
            }

            IEnumerable<object> GetServicesMethod(Type t)
            {
                try
                {
                    return _UnityContainer.ResolveAll(t);
                }
                catch (ResolutionFailedException)
                {
                    return new List<object>();
                }
            }

            // The concrete type carries the single-instance registration; the two interface
            // registrations below map onto it.
            _UnityContainer.RegisterType<WebPortalReplicationService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IServerReplicationService, WebPortalReplicationService>();
            _UnityContainer.RegisterType<IReplicationService, WebPortalReplicationService>();

            _UnityContainer.RegisterType<IBasicWebPortalConfigurationService, WebPortalWebPortalConfigurationService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IDatabaseService, DatabaseService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IDatabaseConfiguration, DatabaseConfiguration>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IDatabaseMonitor, WebPortalDatabaseMonitor>(new ContainerControlledLifetimeManager());

            _UnityContainer.RegisterType<ICyrenService, CyrenService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IAntivirusScanner, CyrenScanner>(new ContainerControlledLifetimeManager());

            // Four interfaces below map onto this concrete single-instance registration.
            _UnityContainer.RegisterType<WebPortalContentFilterService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IContentFilterService, WebPortalContentFilterService>();
            _UnityContainer.RegisterType<IContentFilterConfigurationService, WebPortalContentFilterService>();

            _UnityContainer.RegisterType<IPartnerSettingsService, WebPortalContentFilterService>();
            _UnityContainer.RegisterType<IOwnedDomainsService, WebPortalContentFilterService>();

            _UnityContainer.RegisterType<IStorageService, WebPortalStorageService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IIntraWebRoleService, WebPortalIntraWebRoleService>(new ContainerControlledLifetimeManager());

            _UnityContainer.RegisterType<IReplyManagementService, ReplyManagementService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IThemeService, ThemeService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IAuthenticationService, WebPortalAuthenticationService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<ILargeFileScanningService, LargeFileScanningService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<ITemplateService, WebPortalTemplateService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<ILocalAddressService, LocalAddressService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IUrlScannerService, UrlScannerService>(new ContainerControlledLifetimeManager());
            UrlScannerService.RegisterDefaultScanners(_UnityContainer);

            _UnityContainer.RegisterType<IUrlSafeguardWhitelistService, UrlSafeguardWhitelistService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IPublicSuffixList, PublicSuffixListService>(new ContainerControlledLifetimeManager());

            // Subscribed before Trace is assigned, which is why the handler calls Trace with a
            // null-conditional operator.
            configurationManager.ConfigurationSaved += ConfigurationManagerOnConfigurationSaved;

            // Diagnostics are initialized before the early resolves below, and the portal trace is
            // registered as a category under them.
            IDiagnosticsService diagnosticsService = _UnityContainer.Resolve<IDiagnosticsService>();
            diagnosticsService.Initialize(new EventLog { Source = @"enQsig Web Portal" }, @"Net at Work Mail Gateway - WebPortal.svclog", null);

            // Global trace object used as a starting point for all trace subcategories:
            Trace = new Trace("Portal");

            diagnosticsService.RegisterTraceCategory(@"Web Portal", Trace);

            ClaimsAuthorizeAttribute.SetTracing(Trace);

            Portal.Models.EditMailModel.SetTrace(Trace);
            Portal.Controllers.MailController.SetTrace(Trace);

            // The license file is loaded before the other services are resolved; the owned-domains
            // instance is kept for the MIME detection setup at the end.
            _UnityContainer.Resolve<ILicenseService>().Initialize(HostingEnvironment.MapPath(@"~\App_Data\license.xml"));
            var ownedDomainsService = _UnityContainer.Resolve<IOwnedDomainsService>();
            ownedDomainsService.Initialize();
            _UnityContainer.Resolve<IContentFilterService>(); // "Resolving" initializes the content filter service
            _UnityContainer.Resolve<ISecureDataService>();
            _UnityContainer.Resolve<IStorageService>();
            var webPortalConfigurationService = _UnityContainer.Resolve<IBasicWebPortalConfigurationService>();
            _UnityContainer.Resolve<IIntraWebRoleService>(); // "Resolving" initializes the service.
            _UnityContainer.Resolve<IReplyManagementService>();
            _UnityContainer.Resolve<ILargeFileScanningService>();
            _UnityContainer.Resolve<ILocalAddressService>();
            _UnityContainer.Resolve<IContentFilterConfigurationService>();
            _UnityContainer.Resolve<IUrlSafeguardWhitelistService>();

            // Kept for SetupMimeDetection at the end of this method.
            IPublicSuffixList publicSuffixList = _UnityContainer.Resolve<IPublicSuffixList>();

            _UnityContainer.Resolve<Code.IPasswordRequestService>().Initialize(Trace);
            _UnityContainer.Resolve<IBasicWebPortalConfigurationService>();
            _UnityContainer.Resolve<IThemeService>();
            _UnityContainer.Resolve<ITemplateService>(); // Resolve calls the constructor. This way we assure, that the constructor is called early on every peer.

            _UnityContainer.Resolve<IDatabaseMonitor>().Initialize(@"DataReplication.Artefact");
            Portal.Controllers.DownloadController.Initialize(diagnosticsService);
            Portal.Controllers.LinkController.Initialize(diagnosticsService);
            CyrenService.Initialize(diagnosticsService, configurationManager);

            // Three resolvers share the one container: Web API through UnityDependencyResolver,
            // MVC through the two adapter functions, and service activation through
            // UnityServiceHostFactory.
            GlobalConfiguration.Configuration.DependencyResolver = new UnityDependencyResolver(_UnityContainer, true);
            DependencyResolver.SetResolver(GetServiceMethod, GetServicesMethod);
            UnityServiceHostFactory.SetResolver(_UnityContainer);

            // Runs last because it needs several of the services resolved above.
            SetupMimeDetection(publicSuffixList, ownedDomainsService, webPortalConfigurationService, _UnityContainer.Resolve<IChildProcessManager>());
        }

        /// <summary>
        /// Only failed saves are reported, as a warning carrying the exception message and its
        /// formatted details; successful saves are ignored.
        /// </summary>
        private static void ConfigurationManagerOnConfigurationSaved(object sender,
            ConfigurationSavedEventArgs args)
        {
            if (!args.WasSavingSuccessful)
            {
                Trace?.ExceptionAsWarning(0, args.Exception, string.Format(CultureInfo.InvariantCulture, Properties.Resources.WebPortal_CannotSaveConfiguration,
                        args.Exception.Message, args.Exception.FormatException()));
            }
        }

        /// <summary>
        /// The container must exist first, since the message handler and the replication service
        /// below are resolved from it; areas, filters, routes and bundles follow.
        /// </summary>
        protected void Application_Start()
        {
            // Stops MVC from adding its version header to responses.
            MvcHandler.DisableMvcResponseHeader = true;

            RegisterDependencies();
            AreaRegistration.RegisterAllAreas();
            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);
            ConfigureBundles();

            // Every Web API request passes through this handler, which is resolved from the
            // container so its dependencies are injected.
            GlobalConfiguration.Configuration.MessageHandlers.Add(_UnityContainer.Resolve<ClaimsAuthenticationFilter>());

            // Do not cache incoming requests, so partially incoming data can be processed.
            GlobalConfiguration.Configuration.Services.Replace(typeof(System.Web.Http.Hosting.IHostBufferPolicySelector), new BufferlessHostBufferPolicySelector());

            // Added next to any existing exception loggers rather than replacing them.
            GlobalConfiguration.Configuration.Services.Add(typeof(IExceptionLogger), new TraceExceptionLogger());

            ConfigureJsonSerialization();

            // Each new replication partner triggers a fresh machine-key replication; the direct
            // call below sends the current state once at start.
            _UnityContainer.Resolve<IReplicationService>().ReplicationPartnerAdded +=
                    (s, e) => ReplicateMachineKeyInfo();

            ReplicateMachineKeyInfo();
        }

        private static void SetupMimeDetection(IPublicSuffixList publicSuffixList, IOwnedDomainsService ownedDomainsService, IBasicWebPortalConfigurationService webPortalConfigurationService, IChildProcessManager childProcessManager)
        {
            // The first predicate accepts a string that parses as an email address; the second is
            // true when IsInternalDomain is false for it; every process passed to the third is
            // registered with the child process manager by its id.
            MimeDetection.InitializeDetectors(s => EmailAddress.TryParse(s, out EmailAddress _, false), s => !s.IsInternalDomain(publicSuffixList, ownedDomainsService, webPortalConfigurationService, null), p => childProcessManager.AddProcess(p.Id), SecureBlackBox.LicenceKeys, null);
        }

        private static void ConfigureBundles()
        {
            // Compiles Site.less into the ~/Styles/Main bundle; EnableOptimizations forces
            // bundling and minification even when debug compilation is on.
            BundleTable.Bundles.Add(new LessBundle(@"~/Styles/Main")
                .Include(@"~/Content/Site.less")
            );

            BundleTable.EnableOptimizations = true;
        }

        /// <summary>
        /// Derives 32 bytes with Rfc2898DeriveBytes at 16384 iterations from the stored encryption
        /// password and the controller's salt, hex-encodes them (64 characters), and replicates
        /// only whether that string equals the machineKey decryptionKey in web.config, never the
        /// key itself.
        /// </summary>
        private static void ReplicateMachineKeyInfo()
        {
            ISecureDataService secureDataService = _UnityContainer.Resolve<ISecureDataService>();
            MachineKeySection machineKeySection =
                    (MachineKeySection)WebConfigurationManager.OpenWebConfiguration(@"~").GetSection(@"system.web/machineKey");

            string hash;
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(secureDataService.GetEncryptionPassword(),
                Portal.Controllers.ConfigureMachineKeyController.Salt, 16384))
            {
                hash = key.GetBytes(32).ToHexString();
            }

            // The == comparison is an exact, case-sensitive string match.
            _UnityContainer.Resolve<IReplicationService>()
                .Replicate(new MachineKeyUpdateReplicationArtefact(machineKeySection.DecryptionKey == hash));
        }

        private static void ConfigureJsonSerialization()
        {
            JsonSerialize.ConfigureSerialization(GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings, false, false);
        }

        /// <summary>
        /// Security headers are added only to HTTPS responses; plain HTTP requests are redirected
        /// in BeginRequest unless DisableSecureRedirection is set.
        /// </summary>
        protected void Application_PreSendRequestHeaders()
        {
            if (Request.Url.Scheme == "https")
            {
                Response.AddHeader("Strict-Transport-Security", "max-age=31536000");
                Response.AddHeader("Content-Security-Policy", GetCspValue());
                Response.AddHeader("X-XSS-Protection", "0");
                Response.AddHeader("X-Content-Type-Options", "nosniff");
            }
        }

        /// <summary>
        /// Builds the policy from fixed directives plus one nonce source per entry in the request's
        /// list; with nonces a1 and b2, script-src gets 'nonce-a1' 'nonce-b2' 'unsafe-inline'
        /// appended. Browsers that support nonces ignore 'unsafe-inline' once a nonce is present.
        /// </summary>
        private string GetCspValue()
        {
            StringBuilder sb = new StringBuilder();

            // Null when no list was stored for this request; the check then leaves script-src
            // without nonces or 'unsafe-inline'.
            List<string> nonces = (List<string>)Context.Items["NSPScriptNonces"];

            sb.Append("default-src 'none'; base-uri 'self'; frame-ancestors 'self'; script-src 'self' code.jquery.com www.google.com www.gstatic.com ");

            if (nonces != null && nonces.Any())
            {
                foreach (string nonce in nonces)
                {
                    sb.Append("'nonce-");
                    sb.Append(nonce);
                    sb.Append("' ");
                }
                sb.Append("'unsafe-inline'");
            }

            sb.Append("; connect-src 'self'; img-src 'self'; style-src 'self' 'unsafe-inline'; frame-src www.google.com;");

            return sb.ToString();
        }

        protected void Application_BeginRequest()
        {
            // A fresh list for each request, read back in GetCspValue when headers are sent.
            Context.Items["NSPScriptNonces"] = new List<string>();

            if (Request.Url.Scheme == "http")
            {
                // Do not redirect to https:// if service does not accept https:// connections. (Webservice communication)
                if ("true".Equals(WebConfigurationManager.AppSettings["DisableSecureRedirection"],
                        StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                string path = "https://" + Request.Url.Host + Request.Url.PathAndQuery;
                Response.RedirectPermanent(path, true);
            }
        }

        /// <summary>
        /// Web API exception logger that writes errors to the portal trace with controller and
        /// action names, skipping HttpResponseException and errors whose code matches the
        /// closed-connection constant.
        /// </summary>
        private class TraceExceptionLogger : ExceptionLogger
        {
            /// <summary>
            /// Declared as uint; at the comparison the unchecked cast turns it into the negative
            /// int that ErrorCode reports.
            /// </summary>
            private const uint RemoteHostClosedConnectionError = 0x80070016;

            // ReSharper disable once FunctionComplexityOverflow
            public override void Log(ExceptionLoggerContext context)
            {
                if (context.Exception is HttpResponseException)
                {
                    return;
                }

                // Either context or its descriptor may be null; each name then falls back to the
                // text (null).
                var controllerContext = context.ExceptionContext.ControllerContext;
                string controllerName = controllerContext?.ControllerDescriptor != null ? controllerContext.ControllerDescriptor.ControllerName : @"(null)";
                var actionContext = context.ExceptionContext.ActionContext;
                string actionName = actionContext?.ActionDescriptor != null ? actionContext.ActionDescriptor.ActionName : @"(null)";

                if (context.Exception is HttpException httpException)
                {
                    // Uses the error code of an inner COMException when there is one, otherwise
                    // the HttpException's own code.
                    if (((httpException.InnerException as System.Runtime.InteropServices.COMException)?.ErrorCode ?? httpException.ErrorCode) == unchecked((int)RemoteHostClosedConnectionError))
                    {
                        // This exception is non critical and caused by a canceled upload.
                        return;
                    }
                }

                // Trace here is the static MvcApplication.Trace assigned during startup.
                Trace.ExceptionAsError(2312, context.Exception,
                    "An unexpected error occured while handling a request on controller {0}, action {1}.\r\n\r\nError: {2}",
                    controllerName, actionName, context.Exception.Message);
            }
        }

        /// <summary>
        /// Replaces the default Web API buffer policy, changing input buffering for upload paths
        /// and output buffering for streamed content.
        /// </summary>
        private class BufferlessHostBufferPolicySelector : WebHostBufferPolicySelector
        {
            public override bool UseBufferedInputStream(object hostContext)
            {
                HttpContextBase context = hostContext as HttpContextBase;

                // The match is a substring test against the app-relative path, so any route
                // containing Upload/File in any letter case reads its body unbuffered and can
                // process partially received data.
                // Under Mono the request input stream already exists here, so the body can only be read buffered.
                if (context != null && Type.GetType("Mono.Runtime") == null && context.Request.AppRelativeCurrentExecutionFilePath.IndexOf(@"Upload/File", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return false;
                }

                return base.UseBufferedInputStream(hostContext);
            }

            /// <summary>
            /// Output is buffered unless the content is StreamContent or PushStreamContent or the
            /// request has a DisableOutputBuffering property; the key's presence alone turns
            /// buffering off, whatever its value.
            /// </summary>
            public override bool UseBufferedOutputStream(HttpResponseMessage response)
            {
                return !(response.Content is StreamContent) && !(response.Content is PushStreamContent) && !response.RequestMessage.Properties.ContainsKey("DisableOutputBuffering");
            }
        }
    }
}
