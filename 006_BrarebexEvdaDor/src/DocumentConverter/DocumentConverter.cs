using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Brarebex.IO;
using Brarebex.EvdaDor.DocumentConversion;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.IO.Pipes;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.DocumentConverter
{
	/// <summary>
	/// Base for converters that hand a document to a separate converter process over a named pipe;
	/// subclasses only pick the source type passed on the command line.
	/// </summary>
	public abstract class DocumentConverter
	{
		static DocumentConverter()
		{
			// Runs once per type before first use, so Anchor is set up before its assembly path is
			// read below.
			Anchor.Initialize();
		}

		protected abstract string SourceType { get; }

		public async Task<DocumentConverterResult> ConvertAsync(Stream input, Stream output, CancellationToken cancellationToken)
		{
			if (input == null)
				throw new ArgumentNullException(nameof(input));

			if (output == null)
				throw new ArgumentNullException(nameof(output));

			// If there is nothing to convert we are done.
			if (input.Length == 0)
				return DocumentConverterResult.NotDisarmed;

			// The converter executable is the assembly that contains Anchor, so both must ship in
			// the same directory.
			string executablePath = new Uri(typeof (Anchor).Assembly.CodeBase).LocalPath;
			if (!File.Exists(executablePath))
				throw new FileNotFoundException("The document converter executable was not found in the program directory.", executablePath);

			cancellationToken.ThrowIfCancellationRequested();

			// A fresh GUID per call keeps concurrent conversions from connecting to each other's
			// pipe.
			string inputPipeName = $"EvdaDor_DocumentConverter_{Guid.NewGuid()}";

			string arguments = $"{SourceType} EVOPDF_LICENSE_KEY \"{SecureBlackBox.LicenceKeys.First()}\" {inputPipeName}";

			// Standard error is redirected but never read here; the error text comes back through
			// the pipe instead.
			Process process = Process.Start(new ProcessStartInfo(executablePath, arguments)
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				RedirectStandardError = true
			});

			string errorMessage = string.Empty;

			// Cancelling kills the process, which makes any pending pipe read or write fail
			// instead of hanging.
			using (cancellationToken.Register(() => TryKillProcess(process)))
			{
				// Checked again after registering, so a cancel that came between starting the
				// process and registering still stops here.
				cancellationToken.ThrowIfCancellationRequested();

				try
				{
					using (NamedPipeClient client = new NamedPipeClient(inputPipeName))
					{
						await client.WriteBinaryDataAsync(input, input.Length, cancellationToken);

						// The reply is buffered first because its first byte is a status that
						// decides whether anything may reach the caller's output.
						using (ClonableHybridMemoryStream tempOutput = new ClonableHybridMemoryStream())
						{
							// We need to use a temporary buffer as we do not know if disarming was successful at this point.

							await client.ReadBinaryDataAsync(tempOutput, cancellationToken);
							tempOutput.Seek(0, SeekOrigin.Begin);

							// First byte is the status: 0 means converted, 2 means nothing done, 3
							// means a UTF-8 error text follows. ReadByte gives -1 on an empty
							// reply, which lands in the default branch.
							int status = tempOutput.ReadByte();

							switch (status)
							{
								case 0:
									// Disarming was successful.
									await tempOutput.CopyToExAsync(output, cancellationToken);
									return DocumentConverterResult.Disarmed;
								case 2:
									// No error but also no disarming was done. Disarming did not succeed.
									return DocumentConverterResult.NotDisarmed;
								case 3:
									// An error occured, get the error message.
									byte[] buffer = new byte[tempOutput.Length - 1];
									tempOutput.Read(buffer, 0, buffer.Length);
									errorMessage = Encoding.UTF8.GetString(buffer);
									break;
								default:
									// Unknown status code
									throw new ContentDisarmException($"Received unknown status code '{status}' from document converter.");
							}
						}
					}
				}
					// Pass up all cancellations.
				catch (OperationCanceledException)
				{
					throw;
				}
					// If we have a timeout during a blocking operation we get different exceptions.
					// As this is currently the only possible cause we convert every exception to an OperationCanceledException if the token was canceled.
				catch (Exception ex) when (cancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException("Document conversion did not finish in time and was canceled.", ex);
				}
					// On any other error continue below; the converter process is killed in the finally block.
				catch
				{
					// Continues below outside of the catch.
				}
				finally
				{
					// Runs on every path, including successful returns, so no converter process
					// outlives the call.
					TryKillProcess(process);
				}

				// We get here if an error occured and we can handle it.

				if (errorMessage.Length > 0)
					throw new ContentDisarmException(errorMessage);

				// Something failed but we have no additional information
				process.WaitForExit(1000);

				// A non-zero exit code means the converter process failed.
				if (process.ExitCode != 0)
					throw new ContentDisarmException($"Process exited with return code '{process.ExitCode}' but without error message.");

				// As we couldn't copy the document content in any case we can just tell the caller that we couldn't disarm but without errors.
				return DocumentConverterResult.NotDisarmed;
			}
		}

		/// <summary>
		/// Kill can throw if the process exits between the check and the call; any such failure is
		/// ignored on purpose.
		/// </summary>
		private static void TryKillProcess(Process process)
		{
			try
			{
				if (!process.HasExited)
					process.Kill();
			}
			catch
			{
				// nop
			}
		}
	}
}
