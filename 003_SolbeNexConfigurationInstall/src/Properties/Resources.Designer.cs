namespace SolbeNex.Configuration.Install.Properties {
	using global::System;


	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("SafeDevelop.RGreatEx.Resources.ResxGenerator", "1.0.3.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public  sealed class Resources {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		private Resources() {
		}

		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SolbeNex.Configuration.Install.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The required parameter '{0}' was not specified..
		/// </summary>
		public static string RequiredParameterMissingException_DefaultText {
			get {
				return ResourceManager.GetString("RequiredParameterMissingException_DefaultText", resourceCulture);
			}
		}

		/// <summary>
		/// Looks up a localized string similar to The required parameter '{0}' was not specified..
		/// </summary>
		public static string RequiredParameterMissingException_DefaultTextFormat(object arg0) {
			return string.Format(resourceCulture, ResourceManager.GetString("RequiredParameterMissingException_DefaultText", resourceCulture), arg0);
		}
	}
}
