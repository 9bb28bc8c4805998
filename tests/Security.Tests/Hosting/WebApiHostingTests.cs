/*
 * Runs an in-process Web API pipeline that mirrors the portal's setup: Unity resolves the
 * controller and the claims authentication handler, and a filter turns off caching. A request
 * carrying the bearer token "granted" gets the claim that GreetingController requires. The test
 * checks that this caller gets a gzip-compressed, uncached JSON answer from the greeting
 * registered in Unity. Any other token must get 401 Unauthorized.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using Brarebex.EvdaDor.WebServices;
using Brarebex.ServiceModel.Server;
using Unity;
using Xunit;

namespace Security.Tests.Hosting
{
    /// <summary>The greeting the controller gets from Unity.</summary>
    public sealed class Greeting
    {
        /// <summary>
        /// Settable so the test can register one instance whose text the controller returns.
        /// </summary>
        public string Text { get; set; }
    }

    [GzipCompressed]
    [ClaimsAuthorize(WellKnownIdentityClaimTypes.Read, WellKnownIdentityResources.Configuration)]
    public class GreetingController : ApiController
    {
        private readonly Greeting _Greeting;

        /// <summary>
        /// Receives the greeting that Unity registered, which shows the controller was built by the
        /// container.
        /// </summary>
        public GreetingController(Greeting greeting)
        {
            _Greeting = greeting;
        }

        /// <summary>
        /// Web API serializes the string as JSON, so the body is the text in quotes.
        /// </summary>
        public string Get() => _Greeting.Text;
    }

    public class WebApiHostingTests
    {
        /// <summary>Accepts the bearer token "granted" as a caller holding the read claim on the configuration.</summary>
        private sealed class TokenAuthenticationService : IAuthenticationService
        {
            /// <summary>
            /// The scheme is ignored; only the exact value "granted" yields a principal, and
            /// anything else leaves principal null and returns false.
            /// </summary>
            public bool TryAuthenticate(string scheme, string value, out ClaimsPrincipal principal)
            {
                principal = value == "granted"
                                ? new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(WellKnownIdentityClaimTypes.Read, WellKnownIdentityResources.Configuration) }, "Bearer"))
                                : null;
                return principal != null;
            }

            public void ConfigureAuthorizationFor(ClaimsPrincipal principal)
            {
            }
        }

        /// <summary>
        /// The host in the URL is never contacted, because the HttpClient hands the request
        /// straight to the HttpServer.
        /// </summary>
        private static async Task<HttpResponseMessage> GetAsync(HttpClient client, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/greeting");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Without this Accept-Encoding header the response would not be gzip-compressed, and
            // the ContentEncoding check would fail.
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            return await client.SendAsync(request);
        }

        [Fact]
        public async Task ControllerFromUnityAnswersAnAuthorizedCallerCompressedAndUncachedAndRefusesOthers()
        {
            // Joined as the portal joins them (MvcApplication): Unity resolves the controllers and the authentication filter.
            var container = new UnityContainer();
            container.RegisterInstance(new Greeting { Text = "Hello from Unity" });
            container.RegisterType<IAuthenticationService, TokenAuthenticationService>();

            var configuration = new HttpConfiguration();
            // Maps /api/greeting to GreetingController, and the GET verb selects its Get method.
            configuration.Routes.MapHttpRoute("DefaultApi", "api/{controller}");
            configuration.DependencyResolver = new UnityDependencyResolver(container, true);
            // The handler is resolved from the container, so its dependencies come from the
            // registrations above.
            configuration.MessageHandlers.Add(container.Resolve<ClaimsAuthenticationFilter>());
            configuration.Filters.Add(new NoCachingForWebApiAttribute());
            // Only this test's controller: under Mono the setup's (018) WPF types, loaded in the test run, fail type checks.
            configuration.Services.Replace(typeof(System.Web.Http.Dispatcher.IHttpControllerTypeResolver), new System.Web.Http.Dispatcher.DefaultHttpControllerTypeResolver(t => t == typeof(GreetingController)));

            using (var server = new HttpServer(configuration))
            using (var client = new HttpClient(server))
            {
                HttpResponseMessage response = await GetAsync(client, "granted");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("gzip", response.Content.Headers.ContentEncoding);
                // The caching filter must send no-cache with a max-age of zero.
                Assert.True(response.Headers.CacheControl.NoCache);
                Assert.Equal(TimeSpan.Zero, response.Headers.CacheControl.MaxAge);
                // The body is decompressed by hand, because HttpClient over HttpServer does not
                // undo the gzip encoding here.
                using (var reader = new StreamReader(new GZipStream(await response.Content.ReadAsStreamAsync(), CompressionMode.Decompress)))
                {
                    Assert.Equal("\"Hello from Unity\"", reader.ReadToEnd());
                }

                // A token the service rejects leaves the request without a principal, and the
                // claims check answers 401.
                Assert.Equal(HttpStatusCode.Unauthorized, (await GetAsync(client, "unknown")).StatusCode);
            }
        }
    }
}
