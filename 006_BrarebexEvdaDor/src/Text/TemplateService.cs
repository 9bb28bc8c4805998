/*
 * Hands out Razor templates and plain templates from a base directory that a derived class
 * supplies. Razor generators are cached under the template name combined with the file's UTC
 * modification time, so an edited file gets a new generator while an unchanged file reuses its
 * compiled one. Wrapping each entry in Lazy means an entry is compiled at most once, even if
 * GetOrAdd races. Layouts that a template requests are resolved through this same service, using
 * the page's model.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Text
{
	/// <summary>
	/// Provides text templates for use within EvdaDor.
	/// </summary>
	[UsedImplicitly]
	public abstract class TemplateService : ITemplateService
	{
		private readonly ConcurrentDictionary<string, Lazy<RazorTemplateGenerator>> _CachedRazorGenerators = new ConcurrentDictionary<string, Lazy<RazorTemplateGenerator>>();
		protected readonly InfiniTec.Diagnostics.Trace Trace = new InfiniTec.Diagnostics.Trace("Brarebex.EvdaDor.Text.TemplateService");

		/// <summary>
		/// Gets the base path of templates.
		/// </summary>
		/// <value>The template path.</value>
		public abstract string TemplatePath { get; }

		protected abstract IThemeConfiguration Theme { get; }

		protected TemplateService(IDiagnosticsService diagnosticsService)
		{
			diagnosticsService.RegisterTraceCategory("Template service", Trace);
		}

		protected virtual IEnumerable<string> EnumerateFiles()
		{
			return Directory.EnumerateFiles(TemplatePath);
		}

		public ITemplate GetRazorTemplate<T>(string templatePath, T model) where T : class
		{
			// The layout callback resolves a layout name through this same method with T as
			// object, passing the page's own model along.
			return new RazorTemplate<T>(GetTemplateGenerator(templatePath).Value, model, (string s) => (RazorTemplate<object>)GetRazorTemplate<object>(s, model), Theme, TemplatePath);
		}

		protected Lazy<RazorTemplateGenerator> GetTemplateGenerator(string templateName)
		{
			var fullPath = Path.IsPathRooted(templateName) ? templateName : Path.Combine(TemplatePath, templateName);

			if (!fullPath.EndsWith(".cshtml", StringComparison.OrdinalIgnoreCase))
			{
				fullPath += ".cshtml";
			}
			DateTime modificationTime = File.GetLastWriteTimeUtc(fullPath);

			// The key joins the name with the modification time, so saving the file changes the
			// key and creates a new entry; entries for older times are not removed.
			return _CachedRazorGenerators.GetOrAdd(templateName + modificationTime, path => new Lazy<RazorTemplateGenerator>(() => new RazorTemplateGenerator(fullPath, Trace)));
		}

		public T GetTemplate<T>(string name) where T : new()
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}

			// Normalize with .template ending
			if (!name.EndsWith("template", StringComparison.OrdinalIgnoreCase))
			{
				// A name already ending in "template" without a dot, for example "mailtemplate",
				// is left unchanged.
				name += ".template";
			}

			return TemplateManager.OpenTemplate<T>(Path.Combine(TemplatePath, name));
		}
	}
}
