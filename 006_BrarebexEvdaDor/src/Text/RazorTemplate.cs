/*
 * Renders a model through a compiled Razor template and, when that template names a layout,
 * renders the layout with the first pass's output as its body. Execute starts with a fresh view
 * bag and new mail properties. ExecuteInternal writes the template into a buffer, then either
 * copies the buffer to the output or hands it to the layout returned by the layout provider, which
 * repeats the same steps. The view bag, mail properties and escape flag are shared along the whole
 * chain of template and layouts.
 */
using System;
using System.Dynamic;
using JetBrains.Annotations;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Text
{
	public class RazorTemplate<T> : ITemplate where T : class
	{
		private readonly RazorTemplateGenerator _Generator;
		private readonly T _Model;
		private readonly Func<string, RazorTemplate<object>> _LayoutProvider;
		private readonly IThemeConfiguration _Theme;
		private readonly string _TemplatePath;

		public RazorTemplate([NotNull] RazorTemplateGenerator generator, [NotNull] T model, Func<string, RazorTemplate<object>> layoutProvider, [NotNull] IThemeConfiguration theme, string templatePath)
		{
			_Generator = generator ?? throw new ArgumentNullException(nameof(generator));
			_Model = model ?? throw new ArgumentNullException(nameof(model));
			_LayoutProvider = layoutProvider;
			_Theme = theme ?? throw new ArgumentNullException(nameof(theme));
			_TemplatePath = templatePath;
		}

		public object Model => _Model;

		public MailProperties MailProperties { get; private set; }
		public TemplateContentType ContentType { get; set; }

		public void Execute(System.IO.TextWriter output, bool escapeHtml = true)
		{
			ExecuteInternal(output, () => string.Empty, new ExpandoObject(), new MailProperties(), escapeHtml);
		}

		private void ExecuteInternal(System.IO.TextWriter output, Func<string> bodyProvider, ExpandoObject view, MailProperties mailProperties, bool escapeHtml)
		{
			var bodyWriter = new System.IO.StringWriter();
			var generatedTemplate = _Generator.CreateTemplate<T>();

			MailProperties = mailProperties;

			generatedTemplate.Initialize(_Model, bodyWriter, bodyProvider, view, mailProperties, ContentType, _Theme, escapeHtml, _TemplatePath);
			generatedTemplate.Execute();
			// The content type is read back from the template after it runs; a layout's content
			// type replaces it only when the layout's is not Unknown.
			ContentType = generatedTemplate.ContentType;

			if (generatedTemplate.Layout != null)
			{
				var layoutTemplate = _LayoutProvider(generatedTemplate.Layout);
				// The buffer's ToString is passed as a delegate, so the layout pulls the rendered
				// body only when it asks for it; a layout that names its own layout repeats this
				// step.
				layoutTemplate.ExecuteInternal(output, bodyWriter.ToString, view, mailProperties, escapeHtml);
				if (layoutTemplate.ContentType != TemplateContentType.Unknown)
				{
					ContentType = layoutTemplate.ContentType;
				}
			}
			else
			{
				output.Write(bodyWriter.ToString());
			}
		}
	}
}
