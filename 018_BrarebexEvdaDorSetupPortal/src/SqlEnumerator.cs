/*
 * Lists SQL Server instances. Local instances are read from the 64-bit registry view first. Names
 * found by ODBC browsing through odbc32.dll are then added when not already present, and the
 * combined list is sorted. Each ODBC handle lives in a SafeHandle subclass whose HandleType tells
 * ReleaseHandle which type to pass to SQLFreeHandle. If any ODBC setup step fails, only the
 * registry entries are returned.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Brarebex.EvdaDor.Setup.Portal
{
	internal static class SqlEnumerator
	{
		private enum OdbcHandleType : short
		{
			None = 0,
			Environment = 1,
			Connection = 2,
		}

		/// <summary>
		/// NeedData is the only SQLBrowseConnect result on which the output string is parsed.
		/// </summary>
		private enum OdbcResult : short
		{
			Success = 0,
			SuccessWithInfo = 1,
			NeedData = 99,
		}

		[UsedImplicitly]
		private class ConnectionOdbcSafeHandle : GenericOdbcSafeHandle
		{
			/// <inheritdoc />
			protected override OdbcHandleType HandleType => OdbcHandleType.Connection;
		}

		private class EnvironmentOdbcSafeHandle : GenericOdbcSafeHandle
		{
			/// <summary>
			/// An empty input handle, used only when allocating the environment handle, which has
			/// no parent handle.
			/// </summary>
			public static readonly EnvironmentOdbcSafeHandle Zero = new EnvironmentOdbcSafeHandle();

			/// <inheritdoc />
			protected override OdbcHandleType HandleType => OdbcHandleType.Environment;
		}

		private class GenericOdbcSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
		{
			/// <inheritdoc />
			protected GenericOdbcSafeHandle() : base(true)
			{
			}

			/// <summary>The handle type.</summary>
			protected virtual OdbcHandleType HandleType => OdbcHandleType.None;

			/// <inheritdoc />
			protected override bool ReleaseHandle()
			{
				// Handles of type None are released without a native call; for other types,
				// release counts as successful only when SQLFreeHandle returns Success.
				return HandleType == OdbcHandleType.None || SafeNativeMethods.SqlFreeHandle(HandleType, handle) == OdbcResult.Success;
			}
		}

		private static class SafeNativeMethods
		{
			/// <summary>
			/// Both overloads bind the same SQLAllocHandle entry point. The out parameter's type
			/// decides which SafeHandle subclass receives the new handle, and so which handle type
			/// it later frees.
			/// </summary>
			[DllImport("odbc32.dll", EntryPoint = "SQLAllocHandle")]
			public static extern OdbcResult SqlAllocHandle(OdbcHandleType type, GenericOdbcSafeHandle inputHandle, out ConnectionOdbcSafeHandle outputHandlePtr);

			[DllImport("odbc32.dll", EntryPoint = "SQLAllocHandle")]
			public static extern OdbcResult SqlAllocHandle(OdbcHandleType type, GenericOdbcSafeHandle inputHandle, out EnvironmentOdbcSafeHandle outputHandlePtr);

			[DllImport("odbc32.dll", EntryPoint = "SQLSetEnvAttr")]
			public static extern OdbcResult SqlSetEnvAttr(EnvironmentOdbcSafeHandle environmentHandle, int attribute, IntPtr value, int stringLength);

			[DllImport("odbc32.dll", EntryPoint = "SQLBrowseConnect")]
			public static extern OdbcResult SqlBrowseConnect(ConnectionOdbcSafeHandle hdbc, StringBuilder szConnStrIn, short cbConnStrIn, StringBuilder szConnStrOut, short cbConnStrOutMax, ref short pcbConnStrOut);

			[DllImport("odbc32.dll", EntryPoint = "SQLDisconnect")]
			public static extern OdbcResult SqlDisconnect(ConnectionOdbcSafeHandle connectionHandle);

			[DllImport("odbc32.dll", EntryPoint = "SQLFreeHandle")]
			public static extern OdbcResult SqlFreeHandle(OdbcHandleType handleType, IntPtr handle);
		}

		public static IEnumerable<string> EnumerateSqlServers()
		{
			short outConnectionStringLength = 0;
			var servers = new List<string>();

			// Adding local SQL Server installations to the first search result entries
			using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var instanceKey = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
			{
				if (instanceKey != null)
				{
					// If the value is missing or is not a string array, no local entries are
					// added.
					if (instanceKey.GetValue("InstalledInstances") is string[] installedInstances)
					{
						foreach (string installedInstance in installedInstances)
						{
							// The default instance becomes "(local)"; a named instance such as
							// SQLEXPRESS becomes "(local)\SQLEXPRESS".
							if (installedInstance == @"MSSQLSERVER")
							{
								servers.Add("(local)");
							}
							else
							{
								servers.Add($@"(local)\{installedInstance}");
							}
						}
					}
				}

			}

			// If allocation fails, the method returns only the registry entries, unsorted.
			var returnValue = SafeNativeMethods.SqlAllocHandle(OdbcHandleType.Environment, EnvironmentOdbcSafeHandle.Zero, out EnvironmentOdbcSafeHandle environmentHandle);
			if (returnValue != OdbcResult.Success && returnValue != OdbcResult.SuccessWithInfo)
			{
				return servers;
			}

			using (environmentHandle)
			{
				// This call must succeed before a connection handle is allocated; if it fails, the
				// registry entries are returned.
				returnValue = SafeNativeMethods.SqlSetEnvAttr(environmentHandle, 200, new IntPtr(3), 0);
				if (returnValue != OdbcResult.Success && returnValue != OdbcResult.SuccessWithInfo)
				{
					Trace.WriteLine($"Could not get environment handle. Error: {returnValue}");
					return servers;
				}

				Trace.WriteLine("Got environment handle.");

				returnValue = SafeNativeMethods.SqlAllocHandle(OdbcHandleType.Connection, environmentHandle, out ConnectionOdbcSafeHandle connectionHandle);
				if (returnValue != OdbcResult.Success && returnValue != OdbcResult.SuccessWithInfo)
				{
					Trace.WriteLine($"Could not get connection handle. Error: {returnValue}");
					return servers;
				}

				Trace.WriteLine("Got connection handle.");

				using (connectionHandle)
				{
					var outConnectionString = new StringBuilder(8192);

					returnValue = SafeNativeMethods.SqlBrowseConnect(connectionHandle, new StringBuilder("Driver={SQL Server}"), -3, outConnectionString, 8192, ref outConnectionStringLength);
					// The connection is disconnected right after browsing, whatever the result,
					// since only the output string is used.
					SafeNativeMethods.SqlDisconnect(connectionHandle);

					Trace.WriteLine($"SqlBrowseConnect() return code: {returnValue}");
					if (returnValue == OdbcResult.NeedData)
					{
						string results = outConnectionString.ToString();
						Trace.WriteLine($"SqlBrowseConnect() return string: {results}");

						// For an output of "X={A,B}", startIndex is 3 and endIndex is 6, so
						// Substring(3, 3) gives "A,B", which splits into two names.
						int startIndex = results.IndexOf("{", StringComparison.Ordinal) + 1;
						int endIndex = results.IndexOf("}", StringComparison.Ordinal);

						string[] browsedServers = results.Substring(startIndex, endIndex - startIndex).Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
						foreach (string name in browsedServers)
						{
							// Skips names already in the list; List.Contains compares strings
							// exactly, so case matters.
							if (!servers.Contains(name))
							{
								servers.Add(name);
							}
						}
					}
					else
					{
						Trace.WriteLine($"SqlBrowseConnect() failed. Error: {returnValue}");
					}

					// Both the browsed and the failed-browse paths sort the list, which mixes
					// registry names in with browsed names.
					servers.Sort();
					return servers;
				}
			}
		}


	}
}
