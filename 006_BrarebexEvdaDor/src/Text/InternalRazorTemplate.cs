using System;
using System.Dynamic;
using System.IO;
using System.Web;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Text
{
	/// <summary>
	/// The base class of the classes Razor generates from the templates: a template names it
	/// with <c>@inherits Brarebex.EvdaDor.Text.InternalRazorTemplate&lt;TheModel&gt;</c>, a layout with
	/// <c>InternalRazorTemplate&lt;object&gt;</c>. A template may set <see cref="Layout"/>,
	/// <see cref="ContentType"/> and the <see cref="MailProperties"/>; a layout writes the body with
	/// <c>@RenderBody()</c>.
	/// </summary>
	public abstract class InternalRazorTemplate<TModel>
	{
		private TextWriter _Writer;
		private Func<string> _BodyProvider;
		private bool _EscapeHtml;

		public TModel Model { get; private set; }

		/// <summary>
		/// Gets the values the template and its layouts share.
		/// </summary>
		public dynamic ViewBag { get; private set; }

		public MailProperties MailProperties { get; private set; }

		public TemplateContentType ContentType { get; set; }

		public IThemeConfiguration Theme { get; private set; }

		/// <summary>
		/// Gets the folder of the templates.
		/// </summary>
		public string TemplatePath { get; private set; }

		/// <summary>
		/// Gets or sets the name of the layout the output of this template is put into, or null for none.
		/// </summary>
		public string Layout { get; set; }

		public void Initialize(TModel model, TextWriter writer, Func<string> bodyProvider, ExpandoObject view, MailProperties mailProperties, TemplateContentType contentType, IThemeConfiguration theme, bool escapeHtml, string templatePath)
		{
			Model = model;
			_Writer = writer;
			_BodyProvider = bodyProvider;
			ViewBag = view;
			MailProperties = mailProperties;
			ContentType = contentType;
			Theme = theme;
			_EscapeHtml = escapeHtml;
			TemplatePath = templatePath;
		}

		/// <summary>
		/// Writes the template's output; Razor generates it from the template.
		/// </summary>
		public abstract void Execute();

		/// <summary>
		/// Writes a value of the template. In an HTML template it is HTML encoded, unless escaping is
		/// turned off or the value is an <see cref="IHtmlString"/> (see <see cref="Raw"/>).
		/// </summary>
		public void Write(object value)
		{
			if (value == null)
			{
				return;
			}

			if (value is IHtmlString html)
			{
				_Writer.Write(html.ToHtmlString());
			}
			else if (_EscapeHtml && ContentType == TemplateContentType.HTML)
			{
				_Writer.Write(HttpUtility.HtmlEncode(value.ToString()));
			}
			else
			{
				_Writer.Write(value.ToString());
			}
		}

		/// <summary>
		/// Writes the markup of the template as it is.
		/// </summary>
		public void WriteLiteral(string value)
		{
			_Writer.Write(value);
		}

		/// <summary>
		/// Writes an attribute with values of the template, e.g. <c>style="color:@Theme.TextColor"</c>.
		/// Each value is a tuple Razor generates: the text before it, the value with its position,
		/// and whether it is markup (written as it is) rather than code (written by <see cref="Write"/>).
		/// </summary>
		public void WriteAttribute(string name, Tuple<string, int> prefix, Tuple<string, int> suffix, params object[] values)
		{
			_Writer.Write(prefix.Item1);
			foreach (dynamic value in values)
			{
				_Writer.Write(value.Item1.Item1);
				if (value.Item3)
				{
					WriteLiteral((string)value.Item2.Item1);
				}
				else
				{
					Write((object)value.Item2.Item1);
				}
			}

			_Writer.Write(suffix.Item1);
		}

		/// <summary>
		/// Returns the text for <see cref="Write"/> to write unencoded.
		/// </summary>
		public IHtmlString Raw(string value)
		{
			return new HtmlString(value);
		}

		/// <summary>
		/// Returns the output of the template this layout wraps.
		/// </summary>
		public IHtmlString RenderBody()
		{
			return new HtmlString(_BodyProvider());
		}
	}
}
