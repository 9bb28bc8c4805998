/*
 * Drives the portal's MailController through two flows. In the first, the portal's configuration
 * service is built over a replication server that has no database, and the New form must appear
 * only once a replicated portal configuration allows it. In the second, a portal database is
 * installed and the controller's services are wired in a Unity container. That flow runs from the
 * new-mail form through the sender and recipient checks and a redirect to the reply form. It then
 * checks that a token allowing one reply is refused once that reply has been recorded.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.Net;
using Portal.Code;
using Portal.Controllers;
using Portal.Models;
using Security.Tests.Diagnostics;
using Security.Tests.Replication;
using Security.Tests.SqlServer;
using Unity;
using Unity.Lifetime;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.Portal
{
    /// <summary>
    /// New mails and secure replies through the MailController, with the portal database on the SQL Server stand-in.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class MailControllerTests
    {
        private readonly SqlServerFixture _Fixture;

        public MailControllerTests(SqlServerFixture server)
        {
            _Fixture = server;
            SqlServerFixture.ClearAmbientTransactions();
        }

        /// <summary>
        /// Turns on mails without invitation in its constructor, so the New action is open from the
        /// start without any replication.
        /// </summary>
        private sealed class PortalConfiguration : WebPortalConfigurationService
        {
            public PortalConfiguration(IConfigurationManager configurationManager)
                : base(configurationManager, null)
            {
                Configuration.Features.AreMailsWithoutInvitationEnabled = true;
            }
        }

        /// <summary>
        /// Returns no filter set and an empty prefix for every direction, so content filtering
        /// takes no part in sending.
        /// </summary>
        private sealed class NoContentFilter : IContentFilterService
        {
            public Task<IContentFilterSet> GetConfigurationForAsync(EmailAddress sender, EmailAddress recipient = null, CancellationToken cancellationToken = default(CancellationToken)) => Task.FromResult<IContentFilterSet>(null);
            public IContentFilterSet GetConfigurationFor(EmailAddress sender, EmailAddress recipient = null) => null;
            public string GetPrefixFor(MailDirection mailDirection) => string.Empty;
        }

        [Fact]
        public void NewMailFormOpensOnceAnotherRoleReplicatesAPortalConfigurationThatAllowsIt()
        {
            var environment = new DiagnosticsTestEnvironment(string.Empty);
            var server = ReplicationTests.CreateServer();
            // The configuration type is not public, so it is created by reflection; GetType with
            // true throws at once if the type name no longer resolves.
            var configuration = (IBasicWebPortalConfigurationService)Activator.CreateInstance(typeof(MailController).Assembly.GetType("Portal.Code.WebPortalWebPortalConfigurationService", true),
                                                                                              server, environment.ConfigurationManager, null);
            // Only the configuration is needed by New(); the other Lazy services would yield null
            // if ever resolved.
            var controller = new MailController(new Lazy<ISecureDataService>(() => null), new Lazy<IReplyManagementService>(() => null), new Lazy<ILocalAddressService>(() => null),
                                                new Lazy<IContentFilterService>(() => null), new Lazy<IBasicWebPortalConfigurationService>(() => configuration));
            // Before anything is replicated, the configuration does not allow new mails, so New
            // answers with a 404 result.
            Assert.IsType<HttpNotFoundResult>(controller.New());

            // The portal configuration as a partner role sends it; among its values is the shared
            // secret checked at the end.
            var artefact = new PortalConfigurationUpdateReplicationArtifact(new Uri("https://portal.example/"), new Uri("https://portal.example/"), true, true, false, true, TimeSpan.FromDays(14),
                                                                            "add-in secret", false, PdfMailPasswordStrength.Medium, false, true, WebPortalUploadUrl.External);
            // Sent through the WCF host of ReplicationTests.WithController, so the artefact passes
            // serialization and the server's dispatch to its subscribers before the configuration
            // can change.
            ReplicationTests.WithController(server, client => client.ReplicateArtefactsToServer(new List<TransportableArtefact> { ReplicationTests.Transportable(artefact) }));

            // The same controller instance now shows the form, so the configuration service it
            // already holds takes up the replicated values.
            Assert.IsType<ViewResult>(controller.New());
            Assert.Equal("add-in secret", configuration.SharedSecret);
        }

        [Fact]
        public async Task NewMailLeadsToTheReplyFormWhoseRepliesAreLimited()
        {
            IConfigurationManager portal = _Fixture.InstallPortalDatabase("PortalMail");
            var environment = new DiagnosticsTestEnvironment(string.Empty);
            var database = new DatabaseService(portal, new DiagnosticsService(environment.ConfigurationManager));
            using (SqlConnection connection = database.CreateConnection())
            using (var command = new SqlCommand("INSERT INTO [Partner].[LocalAddress] ([MailAddress]) VALUES (@address)", connection))
            {
                command.Parameters.AddWithValue("@address", "user@local.example");
                command.ExecuteNonQuery();
            }

            var container = new UnityContainer();
            var portalAssembly = typeof(MailController).Assembly;
            container.RegisterInstance<IConfigurationManager>(environment.ConfigurationManager);
            container.RegisterInstance<IIssueService>(new IssueService(environment.ConfigurationManager));
            // ContainerControlledLifetimeManager keeps one instance per container, so the
            // SecureDataService given its password below is the one the controller and the token
            // code resolve later.
            container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISecureDataService, SecureDataService>(new ContainerControlledLifetimeManager());
            container.RegisterInstance<IDatabaseService>(database);
            container.RegisterInstance<IContentFilterService>(new NoContentFilter());
            container.RegisterInstance<IBasicWebPortalConfigurationService>(new PortalConfiguration(environment.ConfigurationManager));
            container.RegisterType(typeof(IReplyManagementService), portalAssembly.GetType("Portal.Code.ReplyManagementService"), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(ILocalAddressService), portalAssembly.GetType("Portal.Code.LocalAddressService"), new ContainerControlledLifetimeManager());
            ((SecureDataService)container.Resolve<ISecureDataService>()).ChangeEncryptionPassword("master secret");
            // MVC's resolver answers registered types from the container and null for the rest,
            // and returns no instances for service lists.
            DependencyResolver.SetResolver(t => container.IsRegistered(t) ? container.Resolve(t) : null, t => new object[0]);
            var trace = new Trace("Tests.Mail");
            MailController.SetTrace(trace);
            EditMailModel.SetTrace(trace);
            // Built by the container, so the controller receives the registered services through
            // its constructor.
            var controller = container.Resolve<MailController>();

            // Only an external sender may write, and only to a local address.
            Assert.IsType<ViewResult>(await controller.New(new NewMailModel { Sender = "user@local.example", Recipient = "user@local.example" }));
            // The sender is itself a local address, so the form comes back with an error on
            // Sender.
            Assert.Equal(global::Portal.Properties.Resources.MailController_New_SenderNotAllowed, controller.ModelState["Sender"].Errors[0].ErrorMessage);
            // The controller is reused, so its model state is cleared; otherwise Errors[0] would
            // still hold the previous message.
            controller.ModelState.Clear();
            await controller.New(new NewMailModel { Sender = "partner@example.org", Recipient = "nobody@local.example" });
            Assert.Equal(global::Portal.Properties.Resources.MailController_New_UnknownRecipient, controller.ModelState["Recipient"].Errors[0].ErrorMessage);
            controller.ModelState.Clear();

            // A known recipient and an external sender pass, and the redirect carries the id of
            // the new conversation that Edit opens.
            var redirect = Assert.IsType<RedirectToRouteResult>(await controller.New(new NewMailModel { Sender = "partner@example.org", Recipient = "user@local.example" }));
            var form = (EditMailModel)Assert.IsType<ViewResult>(await controller.Edit((string)redirect.RouteValues["id"])).Model;
            // Five values are compared as two arrays, so one failure shows all of them side by
            // side.
            Assert.Equal(new object[] { "MailReply", true, "partner@example.org", "user@local.example", global::Portal.Properties.Resources.MailController_Edit_SubjectPrefix },
                         new object[] { redirect.RouteName, form.IsPublicLink, form.Sender.Address, form.Recipient.Address, form.Subject });

            // A reply token of one reply: once it is counted, the form is refused; before, a send failure (no SMTP host set) counts nothing.
            string token = SecureMailToken.Create(EmailAddress.Parse("user@local.example"), EmailAddress.Parse("partner@example.org"), "Offer", null, 1, false, container.Resolve<ISecureDataService>(), trace);
            var reply = new EditMailModel(token) { Body = "Thanks" };
            // The public-link flag, the token's last byte, is signed with the rest.
            byte[] changed = HttpServerUtility.UrlTokenDecode(token);
            // Flipping one bit of the last byte must break the signature, so the model constructor
            // refuses the changed token.
            changed[changed.Length - 1] ^= 1;
            Assert.Throws<InvalidOperationException>(() => new EditMailModel(HttpServerUtility.UrlTokenEncode(changed)));
            await controller.Edit(reply);
            // The send fails, and the error is reported under the empty key for the whole form.
            Assert.Equal(Resources.Mail.Edit.Create_ErrorMailCouldNotBeSent, controller.ModelState[string.Empty].Errors[0].ErrorMessage);
            // A failed send is not counted, so the token still has its one reply.
            Assert.Equal(0, reply.RepliesUsed);
            controller.ModelState.Clear();

            // Records the one allowed reply directly through the service, without a send.
            await container.Resolve<IReplyManagementService>().RecordReplyAsync(reply.ConversationId, reply.Sender);
            await controller.Edit(reply);
            Assert.Equal(1, reply.RepliesUsed);
            // With no reply left, the same form is now refused as invalid.
            Assert.Equal(global::Portal.Properties.Resources.MailController_Edit_InvalidForm, controller.ModelState[string.Empty].Errors[0].ErrorMessage);
            // The refused form names the contact the reply goes to and shows no replies left.
            string page = PortalPagesTests.Render("Mail/Edit.cshtml", reply);
            Assert.Contains("to your contact person at user@local.example.", page);
            Assert.DoesNotContain("can be replied to", page);
        }
    }
}
