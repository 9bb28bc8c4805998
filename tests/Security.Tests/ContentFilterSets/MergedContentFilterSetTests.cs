/*
 * Writes a temporary configuration file holding two content filter sets and four SMTP actions,
 * loads it through the configuration system into a ContentFilterConfiguration subclass, and merges
 * the named sets into one IContentFilterSet. Merge fills two placeholders in the section text, so
 * each test can set the nested-archive threshold and the action Programs takes on untrusted mail.
 * The tests then ask the merged set for SMTP and Web Portal actions, both for plain attachments
 * and for GZIP streams.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Brarebex.Configuration;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.ServiceConfiguration;
using Moq;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.ContentFilterSets
{
    /// <summary>
    /// Content filter sets read from a configuration file in the shape the portal's upgrades write, merged for a
    /// sender's and a recipient's set as the portal's content filter service does.
    /// </summary>
    public class MergedContentFilterSetTests
    {
        /// <summary>
        /// Composite format text for string.Format: {0} becomes the Partners set's
        /// rejectNestedArchiveThreshold and {1} becomes the action name Programs uses for untrusted
        /// mail, which must match one of the smtpAction names below. Any other brace added here
        /// would need doubling.
        /// </summary>
        private const string Section =
            "<contentFilters>" +
            "<set name=\"Partners\" maxMailSize=\"20000\" autoUploadToWebPortalThreshold=\"5000\" autoUploadToWebPortalStrategy=\"UploadIfFiltered\" rejectNestedArchiveThreshold=\"{0}\"><filterEntries>" +
            "<filter index=\"0\" name=\"Programs\" actionNameForTrustedMails=\"Allow attachment\" actionNameForUntrustedMails=\"{1}\" actionOnWebPortalMailsFallback=\"DecideByActionForUntrustedMails\">" +
            "<conditions><condition index=\"0\" fileName=\"*.exe\"><contentTypes /></condition></conditions></filter>" +
            "</filterEntries></set>" +
            "<set name=\"Staff\" maxMailSize=\"10000\"><filterEntries>" +
            "<filter index=\"0\" name=\"Small PDF\" actionNameForTrustedMails=\"Hold attachment\" actionNameForUntrustedMails=\"Hold attachment\" actionOnWebPortalMailsFallback=\"Block\">" +
            "<conditions><condition index=\"0\" maximumSize=\"1000\"><contentTypes><contentType value=\"application/pdf\" /></contentTypes></condition></conditions></filter>" +
            "</filterEntries></set>" +
            "</contentFilters>" +
            "<actions><smtpContentFilterActions>" +
            "<smtpAction name=\"Allow attachment\" actionType=\"Allow\" />" +
            "<smtpAction name=\"Remove attachment\" actionType=\"Remove\" />" +
            "<smtpAction name=\"Reject entire mail\" actionType=\"Reject\" />" +
            "<smtpAction name=\"Hold attachment\" actionType=\"Remove\" requireAdministrativeApproval=\"true\" autoApprovalThreshold=\"01:00:00\" removeActiveContentFromPdf=\"true\" />" +
            "</smtpContentFilterActions></actions>";

        // The configuration as the portal's content filter service holds it.
        private sealed class PortalContentFilterConfiguration : ContentFilterConfiguration
        {
            public PortalContentFilterConfiguration(IConfigurationManager manager, IReplicationService replicationService) : base(manager, replicationService) { }

            /// <summary>
            /// Looks up each name with Single, so an unknown name, or two sets sharing one name,
            /// throws InvalidOperationException. The sets reach MergedContentFilterSet in the order
            /// given, which is the order ContentFilterSetNames reports.
            /// </summary>
            public IContentFilterSet GetConfigurationFor(params string[] setNames) =>
                new MergedContentFilterSet(setNames.Select(n => this.Single(s => s.Name == n)), Configuration.Actions, new Trace("Tests.ContentFilterSets"));

            /// <summary>
            /// Left empty, so loading the configuration here runs no follow-up step.
            /// </summary>
            protected override void PostConfigurationUpdate() { }
        }

        // Nothing is replicated here: a replication service that takes the subscriptions.
        private static readonly IReplicationService Replication = new Mock<IReplicationService> { DefaultValue = DefaultValue.Mock }.Object;

        /// <summary>
        /// Builds the merged set from a fresh file on every call, so tests never share
        /// configuration state.
        /// </summary>
        private static IContentFilterSet Merge(int rejectNestedArchiveThreshold, string actionOnUntrustedPrograms, params string[] setNames)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            // The configSections entry maps the section name to ContentFilterConfigurationSection
            // in the Brarebex.EvdaDor assembly; without it the configuration system cannot read
            // the section body.
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
                $"    <section name=\"{ContentFilterConfigurationSection.ConfigurationSectionName}\" type=\"{typeof(ContentFilterConfigurationSection).FullName}, Brarebex.EvdaDor\" />\n" +
                $"  </configSections>\n  <{ContentFilterConfigurationSection.ConfigurationSectionName}>{string.Format(Section, rejectNestedArchiveThreshold, actionOnUntrustedPrograms)}</{ContentFilterConfigurationSection.ConfigurationSectionName}>\n</configuration>\n");
            try
            {
                var manager = new MappedConfigurationManager
                {
                    Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None)
                };
                // The return value is computed before the finally block runs, so the file is
                // deleted only after the merged set exists.
                return new PortalContentFilterConfiguration(manager, Replication).GetConfigurationFor(setNames);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// leaveOpen is true, so disposing the GZipStream writes the final compressed block but
        /// leaves the MemoryStream readable for ToArray.
        /// </summary>
        private static byte[] Gzip(byte[] content)
        {
            var result = new MemoryStream();
            using (var gzip = new GZipStream(result, CompressionMode.Compress, true))
                gzip.Write(content, 0, content.Length);
            return result.ToArray();
        }

        [Fact]
        public void SendersAndRecipientsSetsMergeToTheStricterLimitsAndTheMoreSevereAction()
        {
            // Uses threshold 3 and Reject entire mail for untrusted programs; Partners is the
            // first set and Staff the second.
            IContentFilterSet set = Merge(3, "Reject entire mail", "Partners", "Staff");

            Assert.Equal(new[] { "Partners", "Staff" }, set.ContentFilterSetNames);
            // Partners allows 20000 and Staff 10000; the merge keeps the smaller.
            Assert.Equal(10000, set.MaxMailSize);
            // Only Partners sets an upload threshold and strategy, so the merged set takes both
            // from it.
            Assert.Equal(5000, set.AutoUploadToWebPortalThreshold);
            Assert.Equal(WebPortalUploadStrategy.UploadIfFiltered, set.AutoUploadToWebPortalStrategy);

            // Content type tests handed to the filter: isProgram accepts only
            // application/x-msdownload, and isPdf accepts only application/pdf.
            Func<string, bool> isProgram = s => s == "application/x-msdownload";
            Func<string, bool> isPdf = s => s == "application/pdf";
            // The name decides for programs; trust picks the entry's action.
            Assert.Equal(SmtpContentFilterActionType.Reject, set.GetSmtpContentFilterAction("setup.EXE", isProgram, false, false, 100).ActionType);
            // The line above names setup.EXE, so *.exe matches regardless of case; here the third
            // argument marks the mail trusted and the entry's Allow attachment wins.
            Assert.Equal(SmtpContentFilterActionType.Allow, set.GetSmtpContentFilterAction("setup.exe", isProgram, true, false, 100).ActionType);
            // A small PDF is held for approval only when it goes to a local recipient; a larger one meets no condition.
            SmtpContentFilterAction toLocal = set.GetSmtpContentFilterAction("offer.pdf", isPdf, true, true, 1000);
            // Size 1000 equals the Staff condition's maximumSize, so the condition holds; Hold
            // attachment is configured as Remove with approval.
            Assert.Equal(SmtpContentFilterActionType.Remove, toLocal.ActionType);
            Assert.True(toLocal.RequireAdministrativeApproval);
            // The action's 01:00:00 becomes a one-hour auto-approval threshold, and
            // removeActiveContentFromPdf carries over.
            Assert.Equal(TimeSpan.FromHours(1), toLocal.AutoApproveThreshold);
            Assert.True(toLocal.RemoveActiveContentFromPdf);
            // The same PDF with the fourth argument false, meaning a recipient that is not local,
            // requires no approval.
            Assert.False(set.GetSmtpContentFilterAction("offer.pdf", isPdf, true, false, 1000).RequireAdministrativeApproval);
            // At one byte over maximumSize 1000 no filter matches, so the action type is None.
            Assert.Equal(SmtpContentFilterActionType.None, set.GetSmtpContentFilterAction("offer.pdf", isPdf, true, true, 1001).ActionType);

            // Uploads: without a Web Portal action the untrusted action decides, or the entry is passed over.
            Assert.Equal(WebPortalContentFilterActionType.Reject, set.GetWebPortalContentFilterAction("setup.exe", isProgram, 100).ActionType);
            // Programs falls back to DecideByActionForUntrustedMails, which gives Reject above;
            // Small PDF's fallback is Block, and with it the upload gets NoChange.
            Assert.Equal(WebPortalContentFilterActionType.NoChange, set.GetWebPortalContentFilterAction("offer.pdf", isPdf, 100).ActionType);
        }

        [Fact]
        public void FilesInsideArchivesAreJudgedAndTooDeeplyNestedArchivesRejected()
        {
            // A GZIP file is judged by its content under its own name without ".gz"; a GZIP file inside is one level deeper.
            byte[] program = Gzip(Encoding.ASCII.GetBytes("MZ not really a program"));
            // nested is a GZIP file whose content is the GZIP file program, one archive level
            // deeper.
            byte[] nested = Gzip(program);
            // tool.exe.gz is judged as tool.exe, matches *.exe and, because the mail is untrusted,
            // takes Remove attachment.
            Assert.Equal(SmtpContentFilterActionType.Remove,
                         Merge(3, "Remove attachment", "Partners").GetSmtpContentFilterAction("tool.exe.gz", program.Length, new GZipStream(new MemoryStream(program), CompressionMode.Decompress), false, false).ActionType);
            // Two levels stay within threshold 3, so the inner program decides again and the
            // result is Remove.
            Assert.Equal(SmtpContentFilterActionType.Remove,
                         Merge(3, "Remove attachment", "Partners").GetSmtpContentFilterAction("tool.exe.gz.gz", nested.Length, new GZipStream(new MemoryStream(nested), CompressionMode.Decompress), false, false).ActionType);
            // With threshold 0 the same doubly compressed file is rejected outright instead of
            // reaching the Programs filter's Remove.
            Assert.Equal(SmtpContentFilterActionType.Reject,
                         Merge(0, "Remove attachment", "Partners").GetSmtpContentFilterAction("tool.exe.gz.gz", nested.Length, new GZipStream(new MemoryStream(nested), CompressionMode.Decompress), false, false).ActionType);
        }

    }
}
