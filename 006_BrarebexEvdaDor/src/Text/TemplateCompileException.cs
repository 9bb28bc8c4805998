using System;
using System.CodeDom.Compiler;
using System.Linq;

namespace Brarebex.EvdaDor.Text
{
	/// <summary>
	/// A Razor template could not be compiled. The message lists the compiler errors with their lines.
	/// </summary>
	[Serializable]
	public class TemplateCompileException : Exception
	{
		public TemplateCompileException(CompilerErrorCollection errors, string generatedSource, string templatePath)
			: base($"The template '{templatePath}' could not be compiled:{Environment.NewLine}" +
			       string.Join(Environment.NewLine, errors.Cast<CompilerError>().Select(error => $"({error.Line},{error.Column}) {error.ErrorNumber}: {error.ErrorText}")))
		{
			Errors = errors;
			GeneratedSource = generatedSource;
			TemplatePath = templatePath;
		}

		public CompilerErrorCollection Errors { get; }

		/// <summary>
		/// Gets the C# source Razor generated from the template.
		/// </summary>
		public string GeneratedSource { get; }

		public string TemplatePath { get; }
	}
}
