using System;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.Net;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;

using Portal.Code;
using Portal.Models;

namespace Portal.Controllers
{
    /// <summary>
    /// Secure replies to protected mails (routes Mail/{*id} and MailReply/Create/{*id}) and new mails of external senders
    /// to local recipients (route Mail/new). Mails go out through the SMTP settings of the site (system.net/mailSettings).
    /// </summary>
    public class MailController : Controller
    {
        private static Trace _Trace;

        private readonly Lazy<ISecureDataService> _SecureDataService;
        private readonly Lazy<IReplyManagementService> _ReplyManagementService;
        private readonly Lazy<ILocalAddressService> _LocalAddressService;
        private readonly Lazy<IContentFilterService> _ContentFilterService;
        private readonly Lazy<IBasicWebPortalConfigurationService> _WebPortalConfigurationService;

        /// <summary>
        /// Sets the trace to use.
        /// </summary>
        public static void SetTrace(Trace trace)
        {
            _Trace = trace;
        }

        public MailController([NotNull] Lazy<ISecureDataService> secureDataService, [NotNull] Lazy<IReplyManagementService> replyManagementService,
            [NotNull] Lazy<ILocalAddressService> localAddressService, [NotNull] Lazy<IContentFilterService> contentFilterService,
            [NotNull] Lazy<IBasicWebPortalConfigurationService> webPortalConfigurationService)
        {
            _SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
            _ReplyManagementService = replyManagementService ?? throw new ArgumentNullException(nameof(replyManagementService));
            _LocalAddressService = localAddressService ?? throw new ArgumentNullException(nameof(localAddressService));
            _ContentFilterService = contentFilterService ?? throw new ArgumentNullException(nameof(contentFilterService));
            _WebPortalConfigurationService = webPortalConfigurationService ?? throw new ArgumentNullException(nameof(webPortalConfigurationService));
        }

        /// <summary>
        /// Shows the form for a new mail, if the portal allows mails without invitation.
        /// </summary>
        [HttpGet]
        public ActionResult New()
        {
            if (!AreMailsWithoutInvitationEnabled)
            {
                return HttpNotFound();
            }

            return View(new NewMailModel());
        }

        /// <summary>
        /// Checks the addresses of a new mail and sends the external sender on to the reply form of a public link token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> New(NewMailModel model)
        {
            if (!AreMailsWithoutInvitationEnabled)
            {
                return HttpNotFound();
            }

            if (!ModelState.IsValid)
            {
                return View(model);
            }

            EmailAddress sender = EmailAddress.Parse(model.Sender);
            EmailAddress recipient = EmailAddress.Parse(model.Recipient);

            // Only external senders may write to local recipients here.
            if (await _LocalAddressService.Value.IsLocalAddressAsync(sender))
            {
                ModelState.AddModelError(nameof(NewMailModel.Sender), Properties.Resources.MailController_New_SenderNotAllowed);
                return View(model);
            }

            if (!await _LocalAddressService.Value.IsLocalAddressAsync(recipient))
            {
                ModelState.AddModelError(nameof(NewMailModel.Recipient), Properties.Resources.MailController_New_UnknownRecipient);
                return View(model);
            }

            // The token is written as if the local recipient had sent a mail to the external sender, so the reply form
            // addresses the mail from the external sender to the local recipient.
            string token = SecureMailToken.Create(recipient, sender, string.Empty, null, 0, true, _SecureDataService.Value, _Trace);

            return RedirectToRoute("MailReply", new { id = token });
        }

        /// <summary>
        /// Shows the reply form of the token in the URL.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> Edit(string id)
        {
            var model = new EditMailModel(JoinToken(id));

            if (model.IsPublicLink && model.Subject.IsNullOrEmpty())
            {
                model.Subject = Properties.Resources.MailController_Edit_SubjectPrefix;
            }

            await FillLimitsAsync(model);

            return View(model);
        }

        /// <summary>
        /// Sends the reply, if the token has neither expired nor used up its replies, and counts it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Edit(EditMailModel model)
        {
            if (model.SecuredToken.IsNullOrEmpty())
            {
                return HttpNotFound();
            }

            await FillLimitsAsync(model);

            if (!ModelState.IsValid || IsExpired(model) || AreRepliesUsedUp(model))
            {
                ModelState.AddModelError(string.Empty, Properties.Resources.MailController_Edit_InvalidForm);
                return View(model);
            }

            using (_Trace.StartOperation("Sending reply from {0} to {1}", model.Sender, model.Recipient))
            {
                try
                {
                    using (var message = CreateMessage(model))
                    using (var client = new SmtpClient())
                    {
                        await client.SendMailAsync(message);
                    }
                }
                catch (Exception ex)
                {
                    _Trace.ExceptionAsWarning(4711, ex, "The reply from {0} to {1} could not be sent. Error: {2}", model.Sender, model.Recipient, ex.Message);
                    ModelState.AddModelError(string.Empty, Resources.Mail.Edit.Create_ErrorMailCouldNotBeSent);
                    return View(model);
                }

                if (model.ConversationId != null)
                {
                    await _ReplyManagementService.Value.RecordReplyAsync(model.ConversationId, model.Sender);
                    model.RepliesUsed++;
                }
            }

            ViewBag.IsSent = true;
            return View(model);
        }

        private bool AreMailsWithoutInvitationEnabled =>
            _WebPortalConfigurationService.Value is WebPortalConfigurationService configurationService && configurationService.AreMailsWithoutInvitationEnabled;

        /// <summary>
        /// Long tokens are split into segments by slashes (<see cref="SecureMailToken"/>), which the catch-all routes hand over as one id.
        /// </summary>
        private static string JoinToken(string id)
        {
            return id?.Replace("/", string.Empty);
        }

        private static bool IsExpired(EditMailModel model)
        {
            return model.ExpirationDate != null && model.ExpirationDate.Value < DateTime.Now;
        }

        private static bool AreRepliesUsedUp(EditMailModel model)
        {
            return model.MaxReplies > 0 && model.RepliesUsed >= model.MaxReplies;
        }

        private async Task FillLimitsAsync(EditMailModel model)
        {
            IContentFilterSet contentFilterSet = _ContentFilterService.Value.GetConfigurationFor(model.Sender, model.Recipient);
            model.MaximumMailSize = contentFilterSet?.MaxMailSize ?? UploadLimits.MaxContentLength;
            model.LargeFileThreshold = UploadLimits.MaxContentLength;

            model.RepliesUsed = model.ConversationId == null
                ? 0
                : await _ReplyManagementService.Value.GetRepliesUsedAsync(model.ConversationId, model.Sender);
        }

        /// <summary>
        /// The attachments are the download links of the uploaded files, one a line; they are listed below the text.
        /// </summary>
        private static MailMessage CreateMessage(EditMailModel model)
        {
            var body = new StringBuilder(model.Body);
            string[] links = (model.Attachments ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (links.Any())
            {
                body.AppendLine().AppendLine();
                foreach (string link in links)
                {
                    body.AppendLine(link.Trim());
                }
            }

            var message = new MailMessage(model.Sender.Address, model.Recipient.Address, model.Subject, body.ToString());
            if (model.BccSender)
            {
                message.Bcc.Add(model.Sender.Address);
            }

            return message;
        }
    }
}
