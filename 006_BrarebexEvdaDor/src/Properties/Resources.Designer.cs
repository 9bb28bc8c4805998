namespace Brarebex.EvdaDor.Properties {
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
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brarebex.EvdaDor.Properties.Resources", typeof(Resources).Assembly);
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
		///   Looks up a localized string similar to The password of at least one certificate or private key is incorrect, so the key cannot be used. .
		/// </summary>
		public static string CertificatePasswordIncorrectIssue_New_Prefix {
			get {
				return ResourceManager.GetString("CertificatePasswordIncorrectIssue_New_Prefix", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Enter the correct password in the certificate management of the gateway..
		/// </summary>
		public static string CertificatePasswordIncorrectIssue_New_SuffixForGatewayRole {
			get {
				return ResourceManager.GetString("CertificatePasswordIncorrectIssue_New_SuffixForGatewayRole", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Enter the correct password in the certificate management of the intranet server..
		/// </summary>
		public static string CertificatePasswordIncorrectIssue_New_SuffixForIntranetRole {
			get {
				return ResourceManager.GetString("CertificatePasswordIncorrectIssue_New_SuffixForIntranetRole", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The passwords of all certificates and private keys are correct again..
		/// </summary>
		public static string CertificatePasswordIncorrectIssue_Resolved {
			get {
				return ResourceManager.GetString("CertificatePasswordIncorrectIssue_Resolved", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The CPU usage of the service has exceeded {0} percent..
		/// </summary>
		public static string CpuThresholdCrossedIssue_CriticalAndWarning {
			get {
				return ResourceManager.GetString("CpuThresholdCrossedIssue_CriticalAndWarning", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The CPU usage of the service is back to normal..
		/// </summary>
		public static string CpuThresholdCrossedIssue_Normal {
			get {
				return ResourceManager.GetString("CpuThresholdCrossedIssue_Normal", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The database '{0}' on the server '{1}' cannot be reached..
		/// </summary>
		public static string DatabaseConnectionIssue_Broken {
			get {
				return ResourceManager.GetString("DatabaseConnectionIssue_Broken", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The database '{0}' on the server '{1}' can be reached again..
		/// </summary>
		public static string DatabaseConnectionIssue_Restored {
			get {
				return ResourceManager.GetString("DatabaseConnectionIssue_Restored", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The database is {0:P0} full ({1} GB used). SQL Server Express limits a database to 10 GB..
		/// </summary>
		public static string DatabaseFillGradeIssue_Format {
			get {
				return ResourceManager.GetString("DatabaseFillGradeIssue_Format", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Check DNS record again.
		/// </summary>
		public static string DnsEntryMissingIssue_ActionName {
			get {
				return ResourceManager.GetString("DnsEntryMissingIssue_ActionName", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The DNS record '{0}' ({1}) is missing..
		/// </summary>
		public static string DnsEntryMissingIssue_Format_EntryMissing {
			get {
				return ResourceManager.GetString("DnsEntryMissingIssue_Format_EntryMissing", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The DNS record '{0}' ({1}) could not be checked..
		/// </summary>
		public static string DnsEntryMissingIssue_Format_GenericError {
			get {
				return ResourceManager.GetString("DnsEntryMissingIssue_Format_GenericError", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The free space on drive {0} is critically low: {1} MB left. Debug logs on this drive have been disabled..
		/// </summary>
		public static string HddThresholdCrossedIssue_Critical {
			get {
				return ResourceManager.GetString("HddThresholdCrossedIssue_Critical", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The free space on drive {0} is sufficient again..
		/// </summary>
		public static string HddThresholdCrossedIssue_Normal {
			get {
				return ResourceManager.GetString("HddThresholdCrossedIssue_Normal", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The free space on drive {0} is running low: {1} MB left..
		/// </summary>
		public static string HddThresholdCrossedIssue_Warning {
			get {
				return ResourceManager.GetString("HddThresholdCrossedIssue_Warning", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The password of the secure data store is missing or incorrect. Encrypted settings cannot be read until the password is entered..
		/// </summary>
		public static string SecureDataServicePasswordIssue_New {
			get {
				return ResourceManager.GetString("SecureDataServicePasswordIssue_New", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The password of the secure data store has been entered..
		/// </summary>
		public static string SecureDataServicePasswordIssue_Resolved {
			get {
				return ResourceManager.GetString("SecureDataServicePasswordIssue_Resolved", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The replication between the servers failed: {0}.
		/// </summary>
		public static string ServerReplicationIssue_Exception {
			get {
				return ResourceManager.GetString("ServerReplicationIssue_Exception", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The replication between the servers failed, because the database is not accessible..
		/// </summary>
		public static string ServerReplicationIssue_Format_DatabaseNotAccessible {
			get {
				return ResourceManager.GetString("ServerReplicationIssue_Format_DatabaseNotAccessible", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The replication between the servers works again..
		/// </summary>
		public static string ServerReplicationIssue_Solved {
			get {
				return ResourceManager.GetString("ServerReplicationIssue_Solved", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The replication between the servers is delayed; changes have not reached all servers yet..
		/// </summary>
		public static string ServerReplicationIssue_Warning {
			get {
				return ResourceManager.GetString("ServerReplicationIssue_Warning", resourceCulture);
			}
		}
	}
}
