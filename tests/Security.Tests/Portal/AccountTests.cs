using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Brarebex.Configuration;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.Net;
using InfiniTec.Diagnostics;
using Portal.Code;
using Portal.Controllers;
using Portal.Models;
using Security.Tests.Diagnostics;
using Security.Tests.FileSynchronization;
using Security.Tests.Replication;
using Security.Tests.SqlServer;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// Log on, invitation links, the password change and the password reset request of the portal's AccountController.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class AccountTests
    {
        private readonly SqlServerFixture _Fixture;

        /// <summary>
        /// The collection shares one SqlServerFixture between these tests and the other database
        /// tests.
        /// </summary>
        public AccountTests(SqlServerFixture server) => _Fixture = server;

        /// <summary>
        /// Holds one user's password, as the membership tables would.
        /// </summary>
        private sealed class OneUserPasswords : IPasswordRequestService
        {
            /// <summary>
            /// The password the store starts with; the password change test uses it as the current
            /// password.
            /// </summary>
            public string Password = "Sommer-Regen42";

            /// <summary>
            /// The change succeeds only when the given old password equals the stored one; the
            /// address is ignored.
            /// </summary>
            public bool TryChangePassword(EmailAddress address, string oldPassword, string newPassword)
            {
                if (oldPassword != Password) return false;
                Password = newPassword;
                return true;
            }

            /// <summary>
            /// Members the tests do not reach throw, so an unexpected call shows up as a failure.
            /// </summary>
            public bool TryExtractRegistrationInfo(string value, out RegistrationInfo registrationInfo) => throw new NotSupportedException();
            public bool TryRegisterUser(EmailAddress address, string password) => throw new NotSupportedException();
            public void Initialize(Trace trace) { }
            public bool TryResetPassword(EmailAddress address, string newPassword) => throw new NotSupportedException();
            /// <summary>
            /// Always reports the reset request as started.
            /// </summary>
            public bool TryInitiatePasswordReset(EmailAddress address) => true;
            public bool IsPasswordResetPending(EmailAddress address) => throw new NotSupportedException();
        }

        /// <summary>
        /// Portal settings with every feature off, no URLs, no shared secret and
        /// PdfMailPasswordStrength.Low.
        /// </summary>
        private sealed class LowStrength : IBasicWebPortalConfigurationService
        {
            public Uri ExternalServerUrl => null;
            public Uri InternalServerUrl => null;
            public TimeSpan DefaultFileLifeTime => TimeSpan.Zero;
            public bool UseCyrenAntivirus => false;
            public PdfMailPasswordStrength PasswordStrength => PdfMailPasswordStrength.Low;
            public bool IsLargeFileTransferEnabled => false;
            public bool AvoidAttachmentsInPdfMail => false;
            public bool StoreEncryptionKeysForQuarantinedFiles => false;
            public string SharedSecret => null;
        }

        private sealed class Context : HttpContextBase
        {
            /// <summary>
            /// The signed-in user the controller sees, holding the User role.
            /// </summary>
            public override IPrincipal User { get; set; } = new GenericPrincipal(new GenericIdentity("anna@example.org"), new[] { "User" });
        }

        private static AccountController Controller(IPasswordRequestService passwords)
        {
            // The third and fourth arguments are null; only the reset test passes a replication
            // service as the third.
            var controller = new AccountController(passwords, new Lazy<IBasicWebPortalConfigurationService>(() => new LowStrength()), null, null);
            controller.ControllerContext = new ControllerContext(new Context(), new RouteData(), controller);
            return controller;
        }

        [Fact]
        public void LogOnWithAnEmptyPasswordIsRefusedWithTheModelsMessage()
        {
            var model = new LogOnModel { MailAddress = "anna@example.org", Password = "" };
            var errors = new List<ValidationResult>();
            // The controller does not validate its model in a unit test, so the test runs the data
            // annotations itself and copies the single error into ModelState.
            Assert.False(Validator.TryValidateObject(model, new ValidationContext(model), errors, true));

            var controller = Controller(new OneUserPasswords());
            controller.ModelState.AddModelError(nameof(LogOnModel.Password), errors.Single().ErrorMessage);
            var view = Assert.IsType<ViewResult>(controller.LogOn(model));

            // A refused log-on shows the same model again, together with the model's own message.
            Assert.Same(model, view.Model);
            Assert.Equal("Please enter your password.", view.ViewData.ModelState[nameof(LogOnModel.Password)].Errors.Single().ErrorMessage);
        }

        [Fact]
        public void ChangePasswordNeedsTheCurrentPasswordThenShowsTheSuccessPage()
        {
            var passwords = new OneUserPasswords();
            var controller = Controller(passwords);

            var refused = Assert.IsType<ViewResult>(controller.ChangePassword(new ChangePasswordModel { OldPassword = "falsch123", NewPassword = "Winter-Schnee77", ConfirmPassword = "Winter-Schnee77" }));
            // The refusal is a model-level error, stored under the empty key, carrying the
            // portal's resource text.
            Assert.Equal(global::Portal.Properties.Resources.AccountController_ChangePassword_CurrentPasswordInvalid, refused.ViewData.ModelState[""].Errors.Single().ErrorMessage);

            // A fresh controller is needed because the first one's ModelState still holds the
            // refusal; with the right old password it redirects to the success action and stores
            // the new password.
            var done = Assert.IsType<RedirectToRouteResult>(Controller(passwords).ChangePassword(new ChangePasswordModel { OldPassword = "Sommer-Regen42", NewPassword = "Winter-Schnee77", ConfirmPassword = "Winter-Schnee77" }));
            Assert.Equal("ChangePasswordSuccess", done.RouteValues["action"]);
            Assert.Equal("Winter-Schnee77", passwords.Password);
        }

        [Fact]
        public void APasswordResetRequestIsAmongTheArtefactsTheOtherRolesPullFromThePortal()
        {
            // CurrentRole is process-wide, so it is saved here and restored in finally.
            EvdaDorRoles role = ServiceManagement.CurrentRole;
            // The role MvcApplication runs the portal in.
            ServiceManagement.CurrentRole = EvdaDorRoles.ManagementService;
            try
            {
                // Ambient transactions left over from earlier tests are cleared before the
                // database is used.
                SqlServerFixture.ClearAmbientTransactions();
                // The database services of the file synchronization tests, set up under the name
                // PortalReset.
                var services = new FileSynchronizationTests.Services(_Fixture, "PortalReset");
                var replication = new WebPortalReplicationService(new Lazy<IDatabaseService>(() => services.Database), new UncheckedDatabaseMonitor(), services.Diagnostics, new IssueService(services.Configuration));
                var controller = new AccountController(new OneUserPasswords(), new Lazy<IBasicWebPortalConfigurationService>(() => new LowStrength()), new Lazy<IReplicationService>(() => replication), null);
                controller.ControllerContext = new ControllerContext(new Context(), new RouteData(), controller);

                // The reset view gets its model back, marked as processed.
                var view = Assert.IsType<ViewResult>(controller.ResetPassword(new ResetPasswordModel { MailAddress = "anna@example.org" }));
                Assert.True(Assert.IsType<ResetPasswordModel>(view.Model).HasRequestBeenProcessed);

                // The test polls until the request shows up among the pending artefacts, since it
                // may not be there right away.
                Assert.True(SynchronizationServiceTests.WaitFor(() => replication.GetPendingArtifacts(10).Any()));

                IList<TransportableArtefact> pulled = null;
                // Pulls up to 10 artefacts through the replication controller, as another role
                // would.
                ReplicationTests.WithController(replication, client => pulled = client.ReplicateArtefactsToClient(10));
                // The pulled data names the artefact type and the address the reset was requested
                // for.
                Assert.Contains(pulled, artefact => artefact.Data.Contains(nameof(RequestPasswordResetArtifact)) && artefact.Data.Contains("anna@example.org"));
            }
            finally
            {
                ServiceManagement.CurrentRole = role;
            }
        }

        /// <summary>
        /// The secure data service joined as the portal does (MvcApplication), with its encryption password.
        /// </summary>
        private static ISecureDataService SecureData(IConfigurationManager configurationManager, string password)
        {
            // Registers the services as the portal does, with diagnostics and secure data as
            // container-held singletons, so the resolved SecureDataService gets its dependencies
            // from the container.
            var container = new UnityContainer();
            container.RegisterInstance(configurationManager);
            container.RegisterInstance<IIssueService>(new IssueService(configurationManager));
            container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISecureDataService, SecureDataService>(new ContainerControlledLifetimeManager());
            var service = (SecureDataService)container.Resolve<ISecureDataService>();
            // The password is set after resolving, and exported links are protected with it.
            service.ChangeEncryptionPassword(password);
            return service;
        }

        [Fact]
        public void InvitationLinkOfThePortalsSecretParsesAndOneOfAnotherSecretIsRefused()
        {
            // Two environments, each with its own configuration, stand for two installations with
            // different secrets.
            using (var portal = new DiagnosticsTestEnvironment(string.Empty))
            using (var other = new DiagnosticsTestEnvironment(string.Empty))
            {
                ISecureDataService portalData = SecureData(portal.ConfigurationManager, "portal secret");
                // A fixed expiry that is compared again after the round trip.
                var expires = new DateTime(2030, 1, 2, 3, 4, 5);
                string link = new RegistrationInfo(EmailAddress.Parse("anna@example.org"), InvitationType.AdministratorGeneratedPasswordReset, expires).Export(portalData);

                // A link exported with the portal's service parses with that service and keeps its
                // address, invitation type and expiry.
                Assert.True(RegistrationInfo.TryParse(link, portalData, out var info));
                Assert.Equal("anna@example.org", info.MailAddress.Address);
                Assert.Equal(InvitationType.AdministratorGeneratedPasswordReset, info.InvitationType);
                Assert.Equal(expires, info.Expires);

                // A link protected with another secret is refused, and info is set to null.
                string foreign = new RegistrationInfo(EmailAddress.Parse("anna@example.org"), InvitationType.UserRegistered, null).Export(SecureData(other.ConfigurationManager, "other secret"));
                Assert.False(RegistrationInfo.TryParse(foreign, portalData, out info));
                Assert.Null(info);
            }
        }
    }
}
