/*
 * Each test fills a RestListener with canned JSON replies keyed by "METHOD path", drives one
 * operation group of the client against it, and then compares the listener's log of requests, in
 * order, with the expected method, escaped path and compact JSON body. A request with no canned
 * reply gets an empty answer with status 200, which the client's getters turn into null, so the
 * Assert.Null checks only prove that the right path was called. The last two tests go through
 * EvdaDorService.Query instead, which hands a client to a callback that points it at the listener,
 * and turns error statuses into exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Brarebex.EvdaDor.EvdaDorServiceClient;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;
using Microsoft.Rest;
using Xunit;

namespace Security.Tests.ServiceClient
{
    /// <summary>
    /// Each operation group of the management web API's client: the requests its methods send (method, path, body)
    /// and the models they read from the replies.
    /// </summary>
    public class EvdaDorClientTests
    {
        /// <summary>
        /// Every test gets a fresh client on the listener's loopback port with its own
        /// HttpClientHandler; the caller's using disposes the client.
        /// </summary>
        private static Brarebex.EvdaDor.EvdaDorServiceClient.Client.EvdaDorClient Connect(RestListener service) => new Brarebex.EvdaDor.EvdaDorServiceClient.Client.EvdaDorClient(service.BaseUri, new HttpClientHandler());

        [Fact]
        public void DisclaimerImages()
        {
            using (var service = new RestListener { ["GET /api/disclaimerImages"] = "[{\"id\":3,\"format\":\"png\"}]", ["PUT /api/disclaimerImages/3"] = "{\"id\":3,\"name\":\"logo\"}", ["POST /api/disclaimerImages"] = "{\"id\":4}" })
            using (var client = Connect(service))
            {
                // The lower-case reply value "png" must be read into DisclaimerImageFormat.Png, so
                // enum values are matched from their camel-case JSON form.
                Assert.Equal(DisclaimerImageFormat.Png, client.DisclaimerImages.Get().Single().Format);
                // No reply is set for this path, so the result is null, but the GET must still be
                // logged.
                Assert.Null(client.DisclaimerImages.GetById(3));
                Assert.Equal("logo", client.DisclaimerImages.Update(3, new DisclaimerImageName("logo")).Name);
                client.DisclaimerImages.Delete(3);
                // Add uploads the stream as it is: its content type is not JSON, so the listener
                // logs the raw text "GIF89a" as the body.
                Assert.Equal(4, client.DisclaimerImages.Add(new MemoryStream(Encoding.ASCII.GetBytes("GIF89a"))).Id);
                // Requests are compared in call order; a changed verb, path or property name in
                // any body fails here.
                Assert.Equal(new[] { "GET /api/disclaimerImages", "GET /api/disclaimerImages/3", "PUT /api/disclaimerImages/3 {\"name\":\"logo\"}", "DELETE /api/disclaimerImages/3", "POST /api/disclaimerImages GIF89a" }, service.Requests);
            }
        }

        [Fact]
        public void DisclaimerRules()
        {
            // The rule reply carries a condition with a "type" field, which the client uses to
            // pick the derived condition class.
            using (var service = new RestListener { ["GET /api/disclaimerRules/2"] = "{\"id\":2,\"conditions\":[{\"type\":\"ContainsCondition\",\"target\":\"subject\",\"matches\":[\"offer\"]}]}", ["POST /api/disclaimerRules"] = "{\"id\":5}" })
            using (var client = Connect(service))
            {
                var condition = Assert.IsType<ContainsCondition>(client.DisclaimerRules.GetById(2).Conditions.Single());
                Assert.Equal(MatchTarget.Subject, condition.Target);
                // The condition read above is sent back unchanged, and the logged body shows it
                // written with "type" first and the same target and matches.
                Assert.Equal(5, client.DisclaimerRules.Add(new DisclaimerRule("Offers", conditions: new[] { condition })).Id);
                // Properties left unset are not written: this PUT body holds only the name.
                client.DisclaimerRules.Update(5, new DisclaimerRule("Offers"));
                client.DisclaimerRules.Delete(5);
                // CreateDefaultRules posts to its own action path with no body, so only "POST
                // path" is logged.
                client.DisclaimerRules.CreateDefaultRules();
                // Get has no canned reply and so returns null; it is logged last because it is
                // called last.
                Assert.Null(client.DisclaimerRules.Get());
                Assert.Equal(new[] { "GET /api/disclaimerRules/2", "POST /api/disclaimerRules {\"name\":\"Offers\",\"conditions\":[{\"type\":\"ContainsCondition\",\"target\":\"subject\",\"matches\":[\"offer\"]}]}", "PUT /api/disclaimerRules/5 {\"name\":\"Offers\"}", "DELETE /api/disclaimerRules/5", "POST /api/disclaimerRules/createDefaultRules", "GET /api/disclaimerRules" }, service.Requests);
            }
        }

        [Fact]
        public void DisclaimerTemplates()
        {
            using (var service = new RestListener { ["GET /api/disclaimerTemplates"] = "[{\"id\":1,\"isDraft\":true}]", ["POST /api/disclaimerTemplates"] = "{\"id\":2}" })
            using (var client = Connect(service))
            {
                Assert.True(client.DisclaimerTemplates.Get().Single().IsDraft);
                Assert.Equal(2, client.DisclaimerTemplates.Add(new DisclaimerTemplate("Footer", "<p>x</p>")).Id);
                // No reply is set for it; only the logged GET is checked.
                client.DisclaimerTemplates.GetById(2);
                // An update with only plainTextContent shows that the unset name and HTML content
                // are left out of the body.
                client.DisclaimerTemplates.Update(2, new DisclaimerTemplate(plainTextContent: "x"));
                // CommitDraft and DiscardDraft are bodiless POSTs to sub-paths of the template id.
                client.DisclaimerTemplates.CommitDraft(2);
                client.DisclaimerTemplates.DiscardDraft(2);
                client.DisclaimerTemplates.Delete(2);
                client.DisclaimerTemplates.CreateDefaultTemplates();
                Assert.Equal(new[] { "GET /api/disclaimerTemplates", "POST /api/disclaimerTemplates {\"name\":\"Footer\",\"htmlContent\":\"<p>x</p>\"}", "GET /api/disclaimerTemplates/2", "PUT /api/disclaimerTemplates/2 {\"plainTextContent\":\"x\"}", "POST /api/disclaimerTemplates/2/commitDraft", "POST /api/disclaimerTemplates/2/discardDraft", "DELETE /api/disclaimerTemplates/2", "POST /api/disclaimerTemplates/createDefaultTemplates" }, service.Requests);
            }
        }

        [Fact]
        public void DkimKeysConfiguration()
        {
            // The second reply's key holds the escaped path, since the listener builds its keys
            // from the request's PathAndQuery.
            using (var service = new RestListener { ["GET /api/dkimKeysConfiguration"] = "[{\"domain\":\"example.com\",\"rsaPrivateKey\":\"AQID\"}]", ["GET /api/dkimKeysConfiguration/example.com/a%20b"] = "{\"rsaSelector\":\"s1\"}" })
            using (var client = Connect(service))
            {
                // Byte arrays travel as Base64 strings: the reply's "rsaPrivateKey" must come back
                // as bytes 1, 2, 3, and the one byte sent in Add is logged as "AQ==" below.
                Assert.Equal(new byte[] { 1, 2, 3 }, client.DkimKeysConfiguration.Get().Single().RsaPrivateKey);
                // Domain and name are both path segments; the space in "a b" is sent as %20.
                Assert.Equal("s1", client.DkimKeysConfiguration.Get1("example.com", "a b").RsaSelector);
                client.DkimKeysConfiguration.Add(new DkimKeyConfiguration("example.com", "a b", rsaPrivateKey: new byte[] { 1 }));
                client.DkimKeysConfiguration.Update("example.com", "a b", new DkimKeyCoreConfiguration("s2"));
                client.DkimKeysConfiguration.Delete("example.com", "a b");
                Assert.Equal(new[] { "GET /api/dkimKeysConfiguration", "GET /api/dkimKeysConfiguration/example.com/a%20b", "POST /api/dkimKeysConfiguration {\"domain\":\"example.com\",\"name\":\"a b\",\"rsaPrivateKey\":\"AQ==\"}", "PUT /api/dkimKeysConfiguration/example.com/a%20b {\"rsaSelector\":\"s2\"}", "DELETE /api/dkimKeysConfiguration/example.com/a%20b" }, service.Requests);
            }
        }

        [Fact]
        public void DnsConfigurationAndMonitoring()
        {
            // The DNS reply carries a "type" discriminator for its server object, and the
            // monitoring reply carries camel-case enum strings.
            using (var service = new RestListener { ["GET /api/dnsConfiguration"] = "{\"server\":{\"type\":\"WindowsDnsServerConfiguration\"}}", ["GET /api/dnsMonitoringApi"] = "[{\"status\":\"noSuchRecord\",\"type\":\"text\"}]" })
            using (var client = Connect(service))
            {
                Assert.IsType<WindowsDnsServerConfiguration>(client.DnsConfiguration.Get().Server);
                // Writing a CustomDnsServerConfiguration adds its "type" discriminator ahead of
                // primaryServer, as the logged PUT shows.
                client.DnsConfiguration.Update(new DnsConfiguration(new CustomDnsServerConfiguration("10.0.0.1")));
                var entry = client.DnsMonitoringApi.Get().Single();
                // Both enums are compared at once as a tuple: "noSuchRecord" must map to
                // NoSuchRecord and "text" to Text.
                Assert.Equal((DnsStatusCode.NoSuchRecord, DnsEntryType.Text), (entry.Status, entry.Type));
                Assert.Equal(new[] { "GET /api/dnsConfiguration", "PUT /api/dnsConfiguration {\"server\":{\"type\":\"CustomDnsServerConfiguration\",\"primaryServer\":\"10.0.0.1\"}}", "GET /api/dnsMonitoringApi" }, service.Requests);
            }
        }

        [Fact]
        public void People()
        {
            using (var service = new RestListener { ["GET /api/people/groups"] = "[{\"groupId\":\"g1\"}]", ["GET /api/people/ownedDomains"] = "[{\"domain\":\"example.com\",\"dkim\":{\"name\":\"main\"}}]" })
            using (var client = Connect(service))
            {
                Assert.Equal("g1", client.People.GetGroups().Single().GroupId);
                // GetGroup has no reply, so it yields null but must still hit the group's own
                // path.
                Assert.Null(client.People.GetGroup("g1"));
                Assert.Equal("main", client.People.GetOwnedDomains().Single().Dkim.Name);
                // The create model's first argument is written as "name" and the second as
                // "tenantId".
                client.People.AddOwnedDomains(new OwnedDomainCreateModel("example.com", "t1"));
                // The domain travels in the path of PUT and DELETE, so the update body holds only
                // the tenant.
                client.People.SetOwnedDomain("example.com", new OwnedDomainUpdateModel("t2"));
                client.People.DeleteOwnedDomain("example.com");
                Assert.Equal(new[] { "GET /api/people/groups", "GET /api/people/groups/g1", "GET /api/people/ownedDomains", "POST /api/people/ownedDomains {\"name\":\"example.com\",\"tenantId\":\"t1\"}", "PUT /api/people/ownedDomains/example.com {\"tenantId\":\"t2\"}", "DELETE /api/people/ownedDomains/example.com" }, service.Requests);
            }
        }

        [Fact]
        public void RedisAndTroubleshooting()
        {
            using (var service = new RestListener { ["GET /api/redis"] = "{\"status\":\"enabled\"}", ["GET /api/troubleshooting/smtpLoggingConfiguration"] = "{\"domainPatterns\":[\"*.example\"]}" })
            using (var client = Connect(service))
            {
                // The reply status "enabled" must read as RedisServiceStatus.Enabled.
                Assert.Equal(RedisServiceStatus.Enabled, client.Redis.Get().Status);
                client.Redis.Update(new RedisUpdateConfiguration("localhost:6379"));
                Assert.Equal("*.example", client.Troubleshooting.GetSmtpLoggingConfiguration().DomainPatterns.Single());
                // Only the one flag passed to the constructor appears in the logged body; the
                // domain patterns are left out.
                client.Troubleshooting.SetSmtpLoggingConfiguration(new SmtpLoggingConfiguration(true));
                Assert.Equal(new[] { "GET /api/redis", "PUT /api/redis {\"connectionString\":\"localhost:6379\"}", "GET /api/troubleshooting/smtpLoggingConfiguration", "PUT /api/troubleshooting/smtpLoggingConfiguration {\"isEnabledForInboundMails\":true}" }, service.Requests);
            }
        }

        [Fact]
        public void UserCustomFields()
        {
            using (var service = new RestListener { ["GET /api/userCustomFields/7"] = "{\"id\":7,\"name\":\"Room\"}", ["POST /api/userCustomFields"] = "{\"id\":8}", ["POST /api/userCustomFields/createDefaultFields"] = "[{\"id\":1}]" })
            using (var client = Connect(service))
            {
                Assert.Equal("Room", client.UserCustomFields.GetById(7).Name);
                Assert.Equal(8, client.UserCustomFields.Add(new CustomUserField("Floor", "1")).Id);
                client.UserCustomFields.Update(8, new CustomUserField("Floor"));
                client.UserCustomFields.Delete(8);
                // CreateDefaultFields posts a body and reads an array back, unlike the bodiless
                // default actions of the other groups.
                Assert.Equal(1, client.UserCustomFields.CreateDefaultFields(new DefaultFieldsRequest(true)).Single().Id);
                // Get, with no reply set, returns null.
                Assert.Null(client.UserCustomFields.Get());
                Assert.Equal(new[] { "GET /api/userCustomFields/7", "POST /api/userCustomFields {\"name\":\"Floor\",\"defaultValue\":\"1\"}", "PUT /api/userCustomFields/8 {\"name\":\"Floor\"}", "DELETE /api/userCustomFields/8", "POST /api/userCustomFields/createDefaultFields {\"updateADImports\":true}", "GET /api/userCustomFields" }, service.Requests);
            }
        }

        [Fact]
        public void UrlSafeguardThroughEvdaDorService()
        {
            // The only reply key includes the query string, since the listener keys on
            // PathAndQuery; the "1.0" passed below is sent as api-version.
            using (var service = new RestListener { ["POST /api/urlSafeguard/reclassify?api-version=1.0"] = "true" })
            {
                var model = new UrlSafeguardReclassificationModel("http://a.example/", UrlSafeguardCategory.Spam);
                // The callback points the client it is given at the listener and starts the call;
                // the parsed "true" reply is what Query returns.
                Assert.Equal(true, new EvdaDorService().Query(c => { c.BaseUri = service.BaseUri; return c.UrlSafeguard.ReclassifyWithHttpMessagesAsync(model, "1.0"); }, null));
                // The category enum is written by member name, "Spam", unlike the camel-case enum
                // values read in the tests above.
                Assert.Equal(new[] { "POST /api/urlSafeguard/reclassify?api-version=1.0 {\"url\":\"http://a.example/\",\"category\":\"Spam\"}" }, service.Requests);
            }
        }

        // 500 is left out: the client runtime retries it for about 20 s before the status comes back.
        [Theory]
        [InlineData(400, typeof(ArgumentException))]
        [InlineData(401, typeof(UnauthorizedAccessException))]
        [InlineData(404, typeof(InvalidOperationException))]
        [InlineData(409, typeof(InvalidOperationException))]
        [InlineData(403, typeof(HttpOperationException))]
        public void EvdaDorServiceMapsErrorStatuses(int status, Type exception)
        {
            // Status applies to every request and no reply is set, so the reclassify call gets an
            // empty answer with the given status.
            using (var service = new RestListener { Status = status })
            {
                var model = new UrlSafeguardReclassificationModel("http://a.example/", UrlSafeguardCategory.None);
                // Record.Exception returns null when nothing is thrown, which fails IsType; 403
                // has no mapping in this set and reaches the test as the client runtime's
                // HttpOperationException.
                Assert.IsType(exception, Record.Exception(() => new EvdaDorService().Query(c => { c.BaseUri = service.BaseUri; return c.UrlSafeguard.ReclassifyWithHttpMessagesAsync(model, "1.0"); }, null)));
            }
        }
    }
}
