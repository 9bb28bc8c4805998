/*
 * Stores replicated template files under the application's App_Data/Templates folder and serves
 * the theme from the injected theme service to the base template service. The constructor resolves
 * and creates the folder and then subscribes to template file artefacts. Each artefact writes or
 * deletes one file. Names that resolve outside the folder are skipped but still acknowledged.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;

using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Text;

using JetBrains.Annotations;

using Directory = System.IO.Directory;
using Path = System.IO.Path;

namespace Portal.Code
{
    public sealed class WebPortalTemplateService : TemplateService
    {
        public override string TemplatePath { get; }
        
        private readonly IThemeService _ThemeService;

        protected override Brarebex.Text.IThemeConfiguration Theme => _ThemeService.Theme;

        public WebPortalTemplateService([NotNull]IThemeService themeService, [NotNull]IReplicationService replicationService, IDiagnosticsService diagnosticsService)
            : base(diagnosticsService)
        {
            if (themeService == null)
                throw new System.ArgumentNullException(nameof(themeService));

            if (replicationService == null)
                throw new System.ArgumentNullException(nameof(replicationService));

            _ThemeService = themeService;

            // The folder is created up front so that later File.WriteAllBytes calls have a
            // directory to write into.
            TemplatePath = HostingEnvironment.MapPath(Path.Combine("~", "App_Data", "Templates"));
            if (TemplatePath != null)
            {
                Directory.CreateDirectory(TemplatePath);
            }

            replicationService.SubscribeTo<TemplateFileReplicationArtefact>(ProcessTemplateUpdate);
        }

        /// <summary>
        /// This is an iterator, so no file is touched until the caller enumerates the result. Each
        /// artefact is handled just before its id is yielded. Actions other than Remove and Write
        /// change nothing, yet their ids are still returned.
        /// </summary>
        private IEnumerable<System.Guid> ProcessTemplateUpdate(ReplicationData<TemplateFileReplicationArtefact> data)
        {
            foreach (var artefact in data.Artefacts)
            {
                var innerArtefact = artefact.Artifact;

                var fileName = Path.Combine(TemplatePath, innerArtefact.Name);

                // Blocks names such as "../Web.config", which resolve above the template folder.
                // It also blocks rooted names, which Path.Combine returns unchanged.
                if (!IsInsideTemplateFolder(fileName))
                {
                    yield return artefact.Id;
                    continue;
                }

                if (innerArtefact.Action == FileReplicationAction.Remove)
                {
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
                else if (innerArtefact.Action == FileReplicationAction.Write)
                {
                    File.WriteAllBytes(fileName, innerArtefact.Content);

                    if (innerArtefact.LastModifiedUtc.HasValue)
                    {
                        // Copies the sender's modification time onto the file instead of leaving
                        // the write time.
                        File.SetLastWriteTimeUtc(fileName, innerArtefact.LastModifiedUtc.Value);
                    }
                }
                yield return artefact.Id;
            }
        }

        /// <summary>
        /// The trailing separator stops a sibling folder from passing the prefix test. For example,
        /// "C:\App\Templates2\x" does not start with "C:\App\Templates\". The comparison ignores
        /// case.
        /// </summary>
        private bool IsInsideTemplateFolder(string fileName)
        {
            var basePath = Path.GetFullPath(TemplatePath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), System.StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(fileName).StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
