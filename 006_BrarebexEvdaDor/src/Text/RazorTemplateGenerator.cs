/*
 * Turns one .cshtml file into an in-memory compiled assembly, once per instance, and creates
 * template objects from that assembly. Razor parses the file into a code tree under a unique class
 * name, the CodeDOM provider renders the tree to C# source, and that source is compiled against
 * every loaded assembly that is not dynamic and not an in-memory module. CreateTemplate and
 * GetModelType both compile lazily on first use, and a double-checked lock lets concurrent callers
 * share a single compile.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Microsoft.CSharp;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Text
{
	public sealed class RazorTemplateGenerator
	{
		private readonly string _TemplatePath;
		private readonly Trace _Trace;
		private readonly object _CompileLock = new object();
		/// <summary>
		/// Static counter shared by all instances, so each generated class in the process gets a
		/// distinct name such as Template_1 or Template_2.
		/// </summary>
		private static int _Index;
		/// <summary>
		/// Set only after a successful compile; a non-null value is what the unlocked fast-path
		/// check reads.
		/// </summary>
		private System.Reflection.Assembly _CompiledTemplateAssembly;
		private string _ClassName;

		public RazorTemplateGenerator([NotNull] string templatePath, [NotNull] Trace trace)
		{
			if (templatePath.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(templatePath));
			}

			_TemplatePath = templatePath;
			_Trace = trace ?? throw new ArgumentNullException(nameof(trace));
		}

		public InternalRazorTemplate<TModel> CreateTemplate<TModel>()
		{
			EnsureTemplateIsCompiled();
			return (InternalRazorTemplate<TModel>)_CompiledTemplateAssembly.CreateInstance(_ClassName);
		}

		public Type GetModelType()
		{
			EnsureTemplateIsCompiled();
			// The model type is taken as the first generic argument of the generated class's base
			// type.
			return _CompiledTemplateAssembly.GetType(_ClassName).BaseType.GetGenericArguments().First();
		}

		private System.Web.Razor.GeneratorResults GenerateCode()
		{
			var host = new System.Web.Razor.RazorEngineHost(new System.Web.Razor.CSharpRazorCodeLanguage())
			{
				DefaultNamespace = "Templates",
				DefaultClassName = "Template_" + Interlocked.Increment(ref _Index),
			};

			host.NamespaceImports.Add("System");
			host.NamespaceImports.Add("System.Collections.Generic");

			// The class name is stored here, inside the compile lock and before the file is read;
			// CreateTemplate and GetModelType use it to find the generated type.
			_ClassName = host.DefaultNamespace + "." + host.DefaultClassName;

			using (TextReader sr = new StringReader(File.ReadAllText(_TemplatePath)))
			{
				var engine = new System.Web.Razor.RazorTemplateEngine(host);
				var code = engine.GenerateCode(sr);
				return code;
			}
		}

		private static CompilerParameters BuildCompilerParameters()
		{
			var compilerparams = new CompilerParameters();

			// Load all loaded assemblies
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.ManifestModule.Name != "<In Memory Module>" && !assembly.IsDynamic).Distinct(loadedAssembly => loadedAssembly.Location))
			{
				// Assemblies are reduced to distinct locations first, so the same file loaded
				// twice is referenced once.
				compilerparams.ReferencedAssemblies.Add(assembly.Location);
			}

			compilerparams.GenerateInMemory = true;
			compilerparams.GenerateExecutable = false;
			compilerparams.CompilerOptions = "/target:library /optimize";
			return compilerparams;
		}

		[MethodImpl(MethodImplOptions.NoOptimization)]
		private void EnsureTemplateIsCompiled()
		{
			if (_CompiledTemplateAssembly != null)
			{
				return;
			}

			try
			{
				lock (_CompileLock)
				{
					if (_CompiledTemplateAssembly != null)
					{
						return;
					}

					if (typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly == null)
					{
						throw new InvalidOperationException("Microsoft.CSharp assembly cannot be loaded.");
					}

					var builder = new StringBuilder();
					var provider = new CSharpCodeProvider();

					using (var writer = new StringWriter(builder))
					{
						var results = GenerateCode();
						provider.GenerateCodeFromCompileUnit(results.GeneratedCode, writer, new CodeGeneratorOptions());
					}

					var compilerResults = provider.CompileAssemblyFromSource(BuildCompilerParameters(), new[] { builder.ToString() });
					if (compilerResults.Errors != null && compilerResults.Errors.HasErrors)
					{
						// Only errors fail, warnings do not; the generated source is attached to
						// the exception.
						throw new TemplateCompileException(compilerResults.Errors, builder.ToString(), _TemplatePath);
					}

					var compiledAssembly = compilerResults.CompiledAssembly;

					// The barrier keeps the compiled assembly fully visible before the field is
					// published, because the first check reads the field without taking the lock.
					Thread.MemoryBarrier();
					_CompiledTemplateAssembly = compiledAssembly;
				}
			}
			catch (Exception exception)
			{
				// The failure is logged with the template path and rethrown unchanged; the field
				// stays null, so the next call tries to compile again.
				_Trace.ExceptionAsError(23146, exception, "Failed to compile the template '{0}'.", _TemplatePath);
				throw;
			}
		}
	}
}
