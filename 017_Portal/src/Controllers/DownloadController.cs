/*
 * Serves file downloads over HTTP GET and HEAD. Get decodes the folder id and resolves it to a
 * content stream through one of several id formats. If the file is missing locally and remote
 * lookup is allowed, it asks other roles, then streams the content with optional single-range
 * support. Head resolves metadata the same way and answers with headers only. Failures become
 * redirects to user-facing pages, or plain status codes when the request disables remote lookup.
 * Some downloads are wrapped so the replication service is told once when reading begins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;
using Brarebex;
using Brarebex.Configuration;
using Brarebex.IO;
using Brarebex.Net;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Text;
using Brarebex.EvdaDor.WebPortal;
using static Brarebex.Time;
using Portal.Code;
using FileNotFoundException = System.IO.FileNotFoundException;

namespace Portal.Controllers
{
	public class DownloadController : ApiController
	{
		#region Constants and Fields

		/// <summary>
		/// Compared with the error code of an HttpException raised while the body is streamed; a
		/// match is treated as a dropped client and ignored.
		/// </summary>
		private const uint ConnectionClosedErrorCode = 0x800704CD;

		/// <summary>
		///   Fehlercode anwendungsunabhängiger Fehler. Wird von IIS zurückgegeben, wenn der Remote-Client die Verbindung trennt.
		///   See http://msdn.microsoft.com/en-us/library/ms817116.aspx
		/// </summary>
		private const uint ThreadAbortError = 0x800703E3;

		private static readonly Trace _Trace = new Trace("Portal.Controllers.DownloadController");
		/// <summary>
		/// Reserved characters of RFC 3986 that are percent-encoded after Uri.EscapeDataString, so
		/// no file name in Content-Disposition carries them literally. '%' is not in the list, so
		/// escapes that already exist are not escaped a second time.
		/// </summary>
		private static readonly char[] UriRfc3986CharsToEscape = {':', '/', '?', '#', '[', ']', '@', '!', '$', '&', '\'', '(', ')', '*', '+', ',', ';', '=',};

		/// <summary>
		/// Single-byte body for HEAD replies; it only gives the response a content object to hold
		/// the headers, and its Content-Length is then set to the file's size.
		/// </summary>
		private readonly byte[] _DummyContent = new byte[1];

		private readonly FileManagementConfigurationSection _Configuration;

		/// <summary>
		/// Services are wrapped in Lazy so each one is resolved only when a request path needs it;
		/// for example, the replication service is resolved only for announced downloads.
		/// </summary>
		private readonly Lazy<Brarebex.EvdaDor.Portal.IIntraWebRoleService> _IntraWebRoleService;

		private readonly Lazy<IReplicationService> _ReplicationService;

		private readonly Lazy<ISecureDataService> _SecureDataService;

		private readonly Lazy<IStorageService> _StorageService;

		#endregion

		#region Constructors and Destructors

		public DownloadController(Lazy<ISecureDataService> secureDataService,
			Lazy<IReplicationService> replicationService,
			[NotNull] IConfigurationManager configurationManager,
			Lazy<IStorageService> storageService,
			Lazy<Brarebex.EvdaDor.Portal.IIntraWebRoleService> intraWebRoleService)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			_SecureDataService = secureDataService;
			_ReplicationService = replicationService;
			_StorageService = storageService;
			_IntraWebRoleService = intraWebRoleService;
			// Creates the section when Open returns null, so a missing section still yields a
			// configuration to read PersonalizedLinks from.
			_Configuration = FileManagementConfigurationSection.Open(configurationManager) ??
							 FileManagementConfigurationSection.Create(configurationManager);
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Registers this controller's trace source under the category name "Download Controller".
		/// </summary>
		public static void Initialize(Brarebex.EvdaDor.Diagnostics.IDiagnosticsService diagnosticsService)
		{
			diagnosticsService.RegisterTraceCategory("Download Controller", _Trace);
		}

		public async Task<HttpResponseMessage> Get(string folder)
		{
			using (_Trace.StartOperation("GETing {0}", folder))
			{
				try
				{
					// AggregateException is unwrapped to its base exception so that the type
					// switch in GetResponseForExceptionOnGetRequest sees the real cause.
					return await GetCore(folder);
				}
				catch (AggregateException ex)
				{
					return GetResponseForExceptionOnGetRequest(folder, ex.GetBaseException());
				}
				catch (Exception ex)
				{
					return GetResponseForExceptionOnGetRequest(folder, ex);
				}
			}
		}

		/// <summary>
		/// Answers HEAD with status and content headers only, using the same local-then-remote
		/// metadata lookup as GET. It returns 403 for quarantined or unpersonalized files, except
		/// for synchronization requests.
		/// </summary>
		public async Task<HttpResponseMessage> Head(string folder, string fileName = null)
		{
			LargeFileInfo info = null;
			try
			{
				if (folder.IsNullOrEmpty())
				{
					throw new ArgumentNullException(nameof(folder));
				}

				if (fileName != null)
				{
					FileHelper.GetSafeFileName(fileName);
				}

				// The metadata lookup uses the decoded id, while the encrypted id and the remote
				// lookup use the id as it arrived in the URL.
				var unescapedFolder = DecodeId(folder);

				var fileId = new EncryptedFileId(HttpServerUtility.UrlTokenDecode(folder), _SecureDataService.Value);
				var reason = fileId.IsSynchronization ? StorageServiceRequestReason.Synchronization : StorageServiceRequestReason.Download;

				try
				{
					info = await LargeFileInfoHelper.GetMetadataAsync(unescapedFolder, _Configuration, _StorageService.Value, _SecureDataService.Value);

					if (info == null)
					{
						throw new FileNotFoundException();
					}
				}
				catch (FileNotFoundException) when (IsRemoteLookupEnabled())
				{
					// Reached only when the local lookup found nothing and the request did not
					// disable remote lookup; a second null still ends in 404.
					info = await _IntraWebRoleService.Value.GetMetaDataFromOtherRolesAsync(folder, CancellationToken.None);
					if (info == null)
					{
						throw new FileNotFoundException();
					}
				}

				Request.Properties["DisableOutputBuffering"] = true;

				// Synchronization requests may see quarantined or unpersonalized files; every
				// other request gets 403 for them.
				if (reason != StorageServiceRequestReason.Synchronization)
				{
					if (info.IsQuarantined || info.IsPersonalizationRequired)
					{
						return new HttpResponseMessage(HttpStatusCode.Forbidden);
					}
				}

				// Content-Length carries info.Size for synchronization and info.ContainerSize
				// otherwise, replacing the one-byte length of the placeholder body.
				return new HttpResponseMessage(HttpStatusCode.OK)
				{
					Content = new ByteArrayContent(_DummyContent)
					{
						Headers =
						{
							ContentDisposition = new ContentDispositionHeaderValue("attachment")
							{
								FileName = info.FileName,
							},
							ContentLength = reason == StorageServiceRequestReason.Synchronization ? info.Size : info.ContainerSize,
							ContentType = new MediaTypeHeaderValue(info.MimeType),
							LastModified = info.Created,
						},
					}
				};
			}
			catch (AggregateException ex)
			{
				return GetResponseMessageForExceptionOnHeadRequest(folder, fileName, ex.GetBaseException());
			}
			catch (Exception ex)
			{
				return GetResponseMessageForExceptionOnHeadRequest(folder, fileName, ex);
			}
		}

		/// <summary>
		/// Quarantine and missing personalization give 403 with a reason header, and a missing file
		/// gives 404. Anything else is logged with event id 3212 and answered with 500.
		/// </summary>
		private static HttpResponseMessage GetResponseMessageForExceptionOnHeadRequest(string folder, string fileName, Exception ex)
		{
			switch (ex)
			{
				case FileQuarantinedException _:
					return Forbidden(DownloadForbiddenReason.Quarantined);
				case FileNotFoundException _:
					return new HttpResponseMessage(HttpStatusCode.NotFound);
				case FileNotPersonalizedException _:
					return Forbidden(DownloadForbiddenReason.NotPersonalized);
			}

			_Trace.ExceptionAsWarning(3212,
				ex,
				"An unexpected error occured while processing a download request (HEAD). The folder and filename requested where {0} and {1}. Error: {2}",
				folder,
				fileName,
				ex.Message);
			return new HttpResponseMessage(HttpStatusCode.InternalServerError);
		}

		/// <summary>
		/// Remote lookup is on unless the request has X-EvdaDor-DisableRemoteLookup and its values,
		/// joined, equal exactly "1"; "0", "true" or a missing header leave it on. When it is off,
		/// the not-found filters do not match, and the error paths return status codes instead of
		/// redirects.
		/// </summary>
		private bool IsRemoteLookupEnabled()
		{
			return !Request.Headers.TryGetValues("X-EvdaDor-DisableRemoteLookup", out IEnumerable<string> skipRemoteLookup) ||
				   string.Join("", skipRemoteLookup) != "1";
		}

		/// <summary>
		/// Resolves the stream, handles authorization redirects and an optional byte range, then
		/// builds the response. Exceptions other than DownloadNotAuthorizedException propagate to
		/// Get for mapping.
		/// </summary>
		internal async Task<HttpResponseMessage> GetCore(string folder)
		{
			var unescapedFolder = DecodeId(folder);
			_Trace.Verbose("Folder id: {0}", unescapedFolder);

			INamedStream stream;
			try
			{
				stream = await GetContentStreamAsync(unescapedFolder);
			}
			catch (FileNotFoundException) when (IsRemoteLookupEnabled())
			{
				_Trace.Verbose("File was not found and remote lookup is enabled. Querying other servers.");
				// The other roles receive the id as it arrived in the URL, not the decoded one.
				stream = await _IntraWebRoleService.Value.GetFileFromOtherRolesAsync(folder, CancellationToken.None);
			}
			catch (DownloadNotAuthorizedException ex)
			{
				// An address with an existing account is sent to log on; an unknown address is
				// sent to registration.
				return MembershipHelper.Exists(ex.EmailAddress.Address, StringComparison.OrdinalIgnoreCase)
					? RedirectToLogin(folder)
					: RedirectToRegistration(ex.EmailAddress, folder);
			}

			if (stream == null)
			{
				// Get maps this to the not-found redirect or to 404.
				throw new FileNotFoundException();
			}

			// A zero length is treated as unknown, so no Content-Length is sent and the range
			// header uses its fallbacks.
			long? contentLength = stream.Stream.Length == 0 ? (long?)null : stream.Stream.Length;
			_Trace.Verbose("Content length: {0}. Returning file.", contentLength);

			// Only the first range of the Range header is used. Suffix ranges (no start) and
			// streams that cannot seek get 416.
			RangeItemHeaderValue range = Request.Headers.Range?.Ranges?.FirstOrDefault();
			ContentRangeHeaderValue responseRangeHeader = null;
			if (range != null)
			{
				if (!stream.Stream.CanSeek || range.From == null)
				{
					return new HttpResponseMessage(HttpStatusCode.RequestedRangeNotSatisfiable);
				}

				// Passes the stream by ref because a closed range replaces it with a
				// length-limited wrapper.
				responseRangeHeader = ApplyRangeRestriction(range, ref stream, contentLength);
			}

			return CreateResponseMessage(range, stream, contentLength, responseRangeHeader);
		}

		/// <summary>
		/// Positions the stream at the range start and, for a closed range, limits it to the range
		/// length. For example, bytes=100-199 on a 1000-byte file seeks to 100, sends 100 bytes and
		/// reports "bytes 100-199/1000".
		/// </summary>
		private static ContentRangeHeaderValue ApplyRangeRestriction([NotNull] RangeItemHeaderValue range,
			[NotNull] ref INamedStream stream,
			long? contentLength)
		{
			if (range.From != 0)
			{
				stream.Stream.Seek(range.From.Value, SeekOrigin.Begin);
			}

			ContentRangeHeaderValue responseRangeHeader;
			if (range.To != null)
			{
				// The wrapper ends after To - From + 1 bytes; for example, bytes=0-0 yields one
				// byte.
				stream = new NamedStream(stream.Name,
					new RangeRestrictedStream(stream.Stream,
						range.To.Value - range.From.Value + 1,
						true));

				try
				{
					// The end is clamped to the last byte: bytes=100-1999 on 1000 bytes reports
					// 100-999/1000. With unknown length, To is used as both end and total.
					responseRangeHeader = new ContentRangeHeaderValue(range.From.Value, Math.Min(range.To.Value, contentLength - 1 ?? range.To.Value), contentLength ?? range.To.Value);
				}
				catch (Exception ex)
				{
					// Wrapped with the range values so the logged error shows which request
					// produced an invalid header.
					throw new InvalidOperationException(
						$"Failed to create the content range header. From was {range.From.Value}, to was {range.To}. Total was {contentLength}",
						ex);
				}
			}
			else
			{
				// With unknown length, both end and total fall back to 0.
				try
				{
					// An open range runs to the end of the content, its last byte being the
					// total length - 1.
					responseRangeHeader = new ContentRangeHeaderValue(range.From.Value, contentLength - 1 ?? 0L, contentLength ?? 0L);
				}
				catch (Exception ex)
				{
					throw new InvalidOperationException(
						$"Failed to create the content range header. From was {range.From.Value}, to was {contentLength}. Total was {contentLength}",
						ex);
				}
			}

			return responseRangeHeader;
		}

		/// <summary>
		/// Builds a 200 reply, or 206 when a range was requested. PushStreamContent copies the
		/// stream to the client only after the headers are sent, so copy errors can no longer
		/// change the status.
		/// </summary>
		[NotNull]
		private static HttpResponseMessage CreateResponseMessage([CanBeNull] RangeItemHeaderValue range,
			[NotNull] INamedStream stream,
			long? contentLength,
			[CanBeNull] ContentRangeHeaderValue responseRangeHeader)
		{
			var responseMessage = new HttpResponseMessage(range == null ? HttpStatusCode.OK : HttpStatusCode.PartialContent)
			{
				Content = new PushStreamContent(
					async (output, content, transportContext) =>
					{
						try
						{
							// Disposing output ends the response body. Disposing stream releases
							// the content; for an announcing wrapper this also sends the
							// announcement if no read did.
							using (output)
							using (stream)
							{
								await stream.Stream.CopyToAsync(output);
							}
						}
						catch (HttpException ex)
						{
							// When a connection fails, an aspnet request error is thrown. Unwrap the inner exception
							// to identify, if it was a connection failed issue.
							var errorCode = (ex.InnerException as COMException)?.ErrorCode ??
											ex.ErrorCode;

							// ErrorCode is an int, so the unsigned constants are reinterpreted
							// with unchecked casts; any other error is rethrown.
							if (errorCode != unchecked((int)ConnectionClosedErrorCode) && errorCode != unchecked((int)ThreadAbortError))
							{
								throw;
							}
						}
					})
				{
					// For example, a "bytes 100-199/1000" reply sends Content-Length 100. Without
					// a range it sends the full length, or no header when the length is unknown.
					Headers =
					{
						// A range reply announces the length of the range it sends.
						ContentLength = responseRangeHeader == null || contentLength == null ? contentLength : responseRangeHeader.To - responseRangeHeader.From + 1,
						ContentRange = responseRangeHeader,
					},
				},
			};

			string escapedFilename = EscapeDataStringRfc3986(stream.Name);
			// The same escaped name fills both filename and the UTF-8 filename* parameter; for
			// example, "a(1).txt" becomes "a%281%29.txt".
			responseMessage.Content.Headers.Add("Content-Disposition", $"attachment; filename=\"{escapedFilename}\"; filename*=utf-8''{escapedFilename}");
			return responseMessage;
		}

		/// <summary>
		/// Links without password protection are always allowed. Protected links need a parseable
		/// recipient address and a signed-in user whose name equals it, ignoring case.
		/// </summary>
		private bool IsDownloadAuthorized([NotNull] EncryptedFileId fileId, out EmailAddress emailAddress)
		{
			if (!fileId.IsPasswordProtected)
			{
				emailAddress = null;
				return true;
			}

			if (!EmailAddress.TryParse(fileId.Recipient, out emailAddress, false))
			{
				return false;
			}

			if (!User.Identity.IsAuthenticated)
			{
				return false;
			}

			return string.Equals(User.Identity.Name, emailAddress.Address, StringComparison.OrdinalIgnoreCase);
		}

		private static string EscapeDataStringRfc3986(string input)
		{
			if (input == null)
			{
				return null;
			}

			var escaped = new StringBuilder(Uri.EscapeDataString(input));

			// See https://tools.ietf.org/html/rfc3986#section-2.2
			foreach (char toEscape in UriRfc3986CharsToEscape)
			{
				// Uri.HexEscape yields "%" plus two uppercase hex digits, for example ":" becomes
				// "%3A".
				escaped.Replace(new string(toEscape, 1), Uri.HexEscape(toEscape));
			}

			return escaped.ToString();
		}

		/// <summary>
		/// Same classification as for HEAD, but aimed at browsers: redirects to explanation pages,
		/// each of which degrades to a plain status when remote lookup is disabled.
		/// </summary>
		private HttpResponseMessage GetResponseForExceptionOnGetRequest(string folder, Exception ex)
		{
			switch (ex)
			{
				case FileQuarantinedException _:
					return RedirectToQuarantine();
				case FileNotFoundException _:
					return RedirectToFileNotFound();
				case FileNotPersonalizedException _:
					return RedirectToNotPersonalizedMessage();
			}

			_Trace.ExceptionAsWarning(3212,
				ex,
				"An unexpected error occurred while processing a download request. The folder requested was {0}. Error: {1}",
				folder,
				ex.Message);
			return RedirectToGenericError(ex);
		}

		/// <summary>
		/// The exception message travels to the error page UTF-8 encoded and URL-token encoded as
		/// the route id.
		/// </summary>
		private HttpResponseMessage RedirectToGenericError(Exception exception)
		{
			if (!IsRemoteLookupEnabled())
			{
				return new HttpResponseMessage(HttpStatusCode.InternalServerError);
			}

			return new HttpResponseMessage(HttpStatusCode.Redirect)
			{
				Headers =
				{
					Location = new Uri(Url.Link("Default",
											   new
											   {
												   controller = "File",
												   action = "GenericError",
												   id = HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(exception.Message))
											   })),
				},
			};
		}

		/// <summary>
		/// Redirects to the "FileNotFound" page, or returns 404 when remote lookup is disabled.
		/// </summary>
		private HttpResponseMessage RedirectToFileNotFound()
		{
			if (!IsRemoteLookupEnabled())
			{
				return new HttpResponseMessage(HttpStatusCode.NotFound);
			}

			return new HttpResponseMessage(HttpStatusCode.Redirect)
			{
				Headers =
				{
					Location = new Uri(Url.Link("Default",
											   new
											   {
												   controller = "File",
												   action = "FileNotFound",
											   })),
				},
			};
		}

		private HttpResponseMessage RedirectToQuarantine()
		{
			if (!IsRemoteLookupEnabled())
			{
				return Forbidden(DownloadForbiddenReason.Quarantined);
			}

			return new HttpResponseMessage(HttpStatusCode.Redirect)
			{
				Headers =
				{
					Location = new Uri(Url.Link("Default",
											   new
											   {
												   controller = "File",
												   action = "FileQuarantined",
											   })),
				},
			};
		}

		/// <summary>
		/// The folder id travels along as the route id of the log-on page.
		/// </summary>
		private HttpResponseMessage RedirectToLogin(string folder)
		{
			return new HttpResponseMessage(HttpStatusCode.Redirect)
			{
				Headers =
				{
					Location = new Uri(Url.Link("Default",
											   new
											   {
												   controller = "Account",
												   action = "LogOn",
												   id = folder
											   })),
				},
			};
		}

		private HttpResponseMessage RedirectToRegistration(EmailAddress emailAddress, string folder)
		{
			// The invitation is valid for one hour from now and is exported through the secure
			// data service into the route id.
			RegistrationInfo registrationInfo = new RegistrationInfo(emailAddress, InvitationType.EvdaDorWeb, Now() + TimeSpan.FromHours(1));

			return new HttpResponseMessage(HttpStatusCode.Redirect)
			{
				Headers =
				{
					Location = new Uri(Url.Link("Default",
											   new
											   {
												   controller = "Account",
												   action = "Register",
												   id = registrationInfo.Export(_SecureDataService.Value),
												   folder = folder,
											   })),
				},
			};
		}

		/// <summary>
		/// The reason is sent as its enum name in the X-EvdaDorFailureReason header, alongside 403.
		/// </summary>
		private static HttpResponseMessage Forbidden(DownloadForbiddenReason reason)
		{
			return new HttpResponseMessage(HttpStatusCode.Forbidden)
			{
				Headers = { { "X-EvdaDorFailureReason", reason.ToString() } }
			};
		}

		private HttpResponseMessage RedirectToNotPersonalizedMessage()
		{
			if (!IsRemoteLookupEnabled())
			{
				return Forbidden(DownloadForbiddenReason.NotPersonalized);
			}

			return new HttpResponseMessage(HttpStatusCode.Redirect)
			{
				Headers =
				{
					Location = new Uri(Url.Link("Default",
											   new
											   {
												   controller = "File",
												   action = "NotPersonalized",
											   })),
				},
			};
		}

		/// <summary>
		/// Maps '_' to '/', '$' to '+' and '~' to '='; for example, "ab_c$d~" becomes "ab/c+d=".
		/// </summary>
		private static string DecodeId(string id)
		{
			return id.Replace('_', '/').Replace('$', '+').Replace('~', '=');
		}

		/// <summary>
		/// Recognises ids in this order: GUID, 8-character short link, 24-character link with HMAC,
		/// and otherwise an encrypted id. A DirectoryNotFoundException is turned into
		/// FileNotFoundException so callers treat it like a missing file.
		/// </summary>
		private async Task<INamedStream> GetContentStreamAsync(string id)
		{
			try
			{
				// Support for legacy GUIDs
				if (Guid.TryParse(id, out _))
				{
					_Trace.Verbose("ID is a legacy GUID.");

					// This is a legacy GUID
					return await _StorageService.Value.GetContentReadStreamAsync(id, null, false, StorageServiceRequestReason.Download);
				}

				// Support for legacy short links
				if (id.Length == 8)
				{
					_Trace.Verbose("ID is a short link");

					// When personalized links are required, short links are refused because they
					// carry no recipient.
					if (_Configuration.PersonalizedLinks.AreRequired)
					{
						throw new FileNotPersonalizedException();
					}

					return await _StorageService.Value.GetContentReadStreamAsync(id, null, false, StorageServiceRequestReason.Download);
				}

				// Support for legacy links with recipient hash verification.
				if (id.Length == 24)
				{
					_Trace.Verbose("ID is a legacy folder id.");

					// Layout of the 24 characters: 0-7 folder id, 8-15 recipient hash, 16-23 HMAC
					// tag.
					string folderId = id.Substring(0, 8);
					string recipientHash = id.Substring(8, 8);
					string hmacToVerify = id.Substring(16, 8);
					using (HMAC hmac = _SecureDataService.Value.GetHMAC())
					{
						// Six HMAC bytes encode to exactly eight Base64 characters without
						// padding, which matches the tag's length.
						string hmacForCurrentId = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(folderId + recipientHash)), 0, 6);

						if (hmacToVerify != hmacForCurrentId)
						{
							// A mismatch reaches Get as an unexpected error and ends in the
							// generic error path.
							throw new InvalidOperationException("The id has been tampered with.");
						}

						INamedStream innerStream = await _StorageService.Value.GetContentReadStreamAsync(folderId, null, false, StorageServiceRequestReason.Download);
						return new NamedStream(innerStream.Name,
							new AnnounceDownloadWhenCompletedStream(innerStream.Stream, folderId, recipientHash, _ReplicationService));
					}
				}

				_Trace.Verbose("ID is in current format.");

				// Support for the new links that do NOT contain a recipient hash
				// The id is now encrypted and authenticated so we need to decrypt it.
				EncryptedFileId fileId = new EncryptedFileId(HttpServerUtility.UrlTokenDecode(id), _SecureDataService.Value);
				// When personalization is required, an encrypted id without a recipient is
				// refused.
				if (_Configuration.PersonalizedLinks.AreRequired &&
					fileId.Recipient.IsNullOrEmpty())
				{
					_Trace.Verbose("Recipient hash is empty and personalization is required. Throwing exception.");
					throw new FileNotPersonalizedException();
				}

				StorageServiceRequestReason reason = fileId.IsSynchronization ? StorageServiceRequestReason.Synchronization : StorageServiceRequestReason.Download;
				// Synchronization requests skip the recipient authorization check.
				if (reason != StorageServiceRequestReason.Synchronization)
				{
					if (!IsDownloadAuthorized(fileId, out EmailAddress emailAddress))
					{
						throw new DownloadNotAuthorizedException(emailAddress);
					}
				}

				_Trace.Verbose("Getting content stream.");
				INamedStream contentReadStream = await _StorageService.Value.GetContentReadStreamAsync(fileId.FolderId,
					fileId.EncryptionKey,
					IsValidNonPersonalizedRequest(fileId),
					reason);
				_Trace.Verbose("Stream created.");

				// When a recipient is present and the request is neither a quarantine nor a synchronization request,
				// the download is announced once the stream is read. Otherwise the plain stream is returned.
				return !fileId.Recipient.IsNullOrEmpty() && !IsValidNonPersonalizedRequest(fileId)
					? new NamedStream(contentReadStream.Name,
						new AnnounceDownloadWhenCompletedStream(contentReadStream.Stream, fileId.FolderId, fileId.RecipientHash, _ReplicationService))
					: contentReadStream;
			}
			catch (DirectoryNotFoundException)
			{
				_Trace.Verbose("The directory was not found. File may have been removed.");
				// The redirect and the remote lookup key on FileNotFoundException, so this turns a
				// missing directory into that exception.
				throw new FileNotFoundException();
			}
		}

		/// <summary>
		/// Quarantine and synchronization requests are the only ones allowed without a personalized
		/// recipient, and they are never announced.
		/// </summary>
		private static bool IsValidNonPersonalizedRequest(EncryptedFileId fileId)
		{
			return fileId.IsQuarantine || fileId.IsSynchronization;
		}

		#endregion

		/// <summary>
		/// Read-only pass-through stream that sends one
		/// AnnounceLargeFileDownloadReplicationArtefact for its folder and recipient hash. It sends
		/// it on the first completed asynchronous read or on Close, whichever comes first.
		/// </summary>
		private sealed class AnnounceDownloadWhenCompletedStream : Stream
		{
			#region Constructors and Destructors

			public AnnounceDownloadWhenCompletedStream(Stream innerStream,
				string folderId,
				string recipientHash,
				[NotNull] Lazy<IReplicationService> replicationService)
			{
				if (folderId.IsNullOrEmpty())
				{
					throw new ArgumentNullException(nameof(folderId));
				}

				if (recipientHash.IsNullOrEmpty())
				{
					throw new ArgumentNullException(nameof(recipientHash));
				}

				_InnerStream = innerStream;
				_FolderId = folderId;
				_RecipientHash = recipientHash;
				_ReplicationService = replicationService ?? throw new ArgumentNullException(nameof(replicationService));
			}

			#endregion

			#region Properties

			public override bool CanRead
			{
				get
				{
					return true;
				}
			}

			public override bool CanSeek
			{
				get
				{
					return _InnerStream.CanSeek;
				}
			}

			public override bool CanWrite
			{
				get
				{
					return false;
				}
			}

			public override long Length
			{
				get
				{
					return _InnerStream.Length;
				}
			}

			public override long Position
			{
				get
				{
					return _InnerStream.Position;
				}

				set
				{
					_InnerStream.Position = value;
				}
			}

			#endregion

			#region Methods

			/// <summary>
			/// Announces before disposing the inner stream, so even a stream closed without being
			/// read is reported.
			/// </summary>
			public override void Close()
			{
				ReplicateEvent();
				_InnerStream.Dispose();
				base.Close();
			}

			public override void Flush()
			{
				throw new NotSupportedException();
			}

			public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
			{
				return _InnerStream.BeginRead(buffer, offset, count, callback, state);
			}

			/// <summary>
			/// Announces after the first asynchronous read completes, even if that read returned 0
			/// bytes or only part of the data.
			/// </summary>
			public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
			{
				int readBytesCount = await _InnerStream.ReadAsync(buffer, offset, count, cancellationToken);
				ReplicateEvent();

				return readBytesCount;
			}

			public override int EndRead(IAsyncResult asyncResult)
			{
				int endRead = _InnerStream.EndRead(asyncResult);
				ReplicateEvent();
				return endRead;
			}

			/// <summary>
			/// The flag limits the artefact to one per stream; it is set before Replicate is
			/// called, so a Replicate that throws is not retried.
			/// </summary>
			private void ReplicateEvent()
			{
				if (!_NotificationHasBeenSent)
				{
					_NotificationHasBeenSent = true;

					_ReplicationService.Value.Replicate(new AnnounceLargeFileDownloadReplicationArtefact(_FolderId, _RecipientHash, DateTime.Now));
				}
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				return _InnerStream.Seek(offset, origin);
			}

			public override void SetLength(long value)
			{
				_InnerStream.SetLength(value);
			}

			/// <summary>
			/// Synchronous reads pass through without announcing; only ReadAsync, EndRead and Close
			/// announce.
			/// </summary>
			public override int Read(byte[] array, int offset, int count)
			{
				return _InnerStream.Read(array, offset, count);
			}

			public override int ReadByte()
			{
				return _InnerStream.ReadByte();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}

			#endregion

			#region Fields

			private readonly string _FolderId;
			private readonly Stream _InnerStream;
			private readonly string _RecipientHash;
			private readonly Lazy<IReplicationService> _ReplicationService;

			private bool _NotificationHasBeenSent;

			#endregion
		}

		/// <summary>
		/// Thrown by GetContentStreamAsync and caught in GetCore to choose between the log-on and
		/// registration redirects.
		/// </summary>
		private class DownloadNotAuthorizedException : Exception
		{
			#region Constructors and Destructors

			public DownloadNotAuthorizedException([CanBeNull] EmailAddress emailAddress)
			{
				EmailAddress = emailAddress;
			}

			#endregion

			#region Properties

			[CanBeNull]
			public EmailAddress EmailAddress { get; }

			#endregion
		}
	}
}
