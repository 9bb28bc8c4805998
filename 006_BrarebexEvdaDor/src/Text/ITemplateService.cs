using Brarebex.Text;

namespace Brarebex.EvdaDor.Text
{
	/// <summary>
	/// Provides the mail templates of the server.
	/// </summary>
	public interface ITemplateService
	{
		/// <summary>
		/// Gets the folder the templates and the files they reference (images) are in.
		/// </summary>
		string TemplatePath { get; }

		/// <summary>
		/// Gets the Razor template of the given name (relative to <see cref="TemplatePath"/>, ".cshtml" may be left out) for the given model.
		/// </summary>
		ITemplate GetRazorTemplate<T>(string templatePath, T model) where T : class;

		/// <summary>
		/// Opens the template file of the given name (".template" may be left out).
		/// </summary>
		T GetTemplate<T>(string name) where T : new();
	}
}
