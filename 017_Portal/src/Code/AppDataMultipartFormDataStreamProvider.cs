/*
 * Receives a multipart upload request, which may be one chunk of an upload spread over several
 * requests, and writes its single file part both to a storage service stream and to a local file.
 * The multipart reader calls GetStream for every part. Non-file parts are buffered in memory. When
 * the file part starts, the form fields read so far are parsed into upload options, the
 * anti-forgery token is checked, and the encrypted state carried in the correlation token is
 * decrypted to recover the token and the encryption key. Chunks are linked across requests by
 * InternalState, which the client sends back base64 encoded as its correlation token. The returned
 * stream copies every write to both targets and, when a content filter set gives a maximum size,
 * enforces the remaining budget.
 */
using JetBrains.Annotations;

using Brarebex;
using Brarebex.Collections.Generic;
using Brarebex.IO;
using Brarebex.Net;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Security;

using Portal.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Helpers;
using System.Web.Http;

namespace Portal.Code
{
    public class AppDataMultipartFormDataStreamProvider : MultipartFormDataStreamProvider
    {
        /// <summary>
        /// The same bytes go to EncryptAndSecure and DecryptAndAuthenticate, so state written with
        /// one salt can only be read back with that same salt.
        /// </summary>
        private static readonly byte[] _Salt =
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };

        /// <summary>
        /// Shared random source, used only by CreateEncryptionKey.
        /// </summary>
        private static readonly SecurityDriven.Inferno.CryptoRandom _Random = new SecurityDriven.Inferno.CryptoRandom();

        /// <summary>
        /// Called with the sender and recipient of the reply model, or with two nulls when no
        /// SecuredToken field was posted. It may return null, in which case no size limit applies.
        /// </summary>
        private readonly Func<EmailAddress, EmailAddress, IContentFilterSet> _ContentFilterSetProvider;
        /// <summary>
        /// Lazy, so the service is only resolved when InternalState is read or LoadInternalState
        /// runs.
        /// </summary>
        private readonly Lazy<ISecureDataService> _SecureDataService;
        private readonly IStorageService _StorageService;
        private readonly bool _ValidateAntiForgeryToken;
        private MemoryStream _CorrelationTokenContent;

        /// <summary>
        /// Null until the first file part reaches GetStream. HasCorrelationTokenBeenSent,
        /// GetCorrelationToken and the anti-forgery check all depend on it being filled first.
        /// </summary>
        private IDictionary<string, string> _FormData;
        /// <summary>
        /// Allows one file part per request; a second file part is rejected with 400.
        /// </summary>
        private bool _HasStreamBeenReturned;

        public IContentFilterSet ContentFilterSet { get; private set; }

        public string CorrelationToken { get; private set; }

        /// <summary>
        /// Re-encrypts the current token and key on every read. The result, base64 encoded, is what
        /// a client sends as the correlation token of its next chunk.
        /// </summary>
        public byte[] InternalState
        {
            get { return CreateInternalState(CorrelationToken, EncryptionKey, _SecureDataService.Value); }
        }

        /// <summary>
        /// True when no range was sent, or when the range ends at the last byte (To == Length - 1).
        /// </summary>
        public bool IsUploadComplete { get; private set; }

        /// <summary>
        /// Starts as a fresh random key from the constructor. GetStream replaces it with the key
        /// stored in the decrypted state, so every chunk of one upload uses the same key.
        /// </summary>
        public byte[] EncryptionKey { get; private set; }

        public string LocalFilePath { get; private set; }

        public string OriginalFilename { get; private set; }

        /// <summary>
        /// Only the form field counts here, not the X-CorrelationToken header, so a chunk that
        /// starts past offset 0 must send the token as a form field.
        /// </summary>
        private bool HasCorrelationTokenBeenSent
        {
            get
            {
                // ReSharper disable once PossibleNullReferenceException
                return _FormData.SafeGetValue("CorrelationToken", null).IsNotNullOrEmpty();
            }
        }

        /// <summary>
        /// Null when the form field is absent. Otherwise the value is parsed with bool.Parse, so a
        /// malformed value throws a FormatException from GetStream. The same applies to the three
        /// properties below, with TimeSpan.Parse for AutoApproveAfter.
        /// </summary>
        public bool? QuarantineFile { get; private set; }

        public TimeSpan? AutoApproveAfter { get; private set; }
        public bool? SendAdministrativeNotification { get; private set; }
        public bool? IsAttachmentPasswordRequired { get; private set; }

        /// <summary>
        /// temporaryFilesFolder becomes RootPath, under which each correlation token gets its own
        /// folder. Only contentFilterSetProvider is null-checked.
        /// </summary>
        public AppDataMultipartFormDataStreamProvider(
            IStorageService storageService,
            [NotNull] Func<EmailAddress, EmailAddress, IContentFilterSet> contentFilterSetProvider,
            bool validateAntiForgeryToken,
            string temporaryFilesFolder,
            Lazy<ISecureDataService> secureDataService)
            : base(temporaryFilesFolder)
        {
            _StorageService = storageService;

            _ContentFilterSetProvider = contentFilterSetProvider ?? throw new ArgumentNullException(nameof(contentFilterSetProvider));

            _ValidateAntiForgeryToken = validateAntiForgeryToken;
            _SecureDataService = secureDataService;

            EncryptionKey = CreateEncryptionKey();
        }

        /// <summary>
        /// The layout is a version number of 1, then the correlation token as a length-prefixed
        /// string, then the key as an optional buffer. The whole buffer is encrypted with the salt.
        /// LoadInternalState reads the same fields in the same order, so the two methods must
        /// change together.
        /// </summary>
        private static byte[] CreateInternalState(string correlationToken, [CanBeNull] byte[] encryptionKey, ISecureDataService secureDataService)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.WriteVersion(1);
                writer.Write(correlationToken);
                writer.WriteOptional(encryptionKey != null, encryptionKey, (w, v) => w.WriteBuffer(v));

                return secureDataService.EncryptAndSecure(stream.ToArray(), _Salt);
            }
        }

        /// <summary>
        /// Starts a new upload without needing a provider instance: it pairs the given token with a
        /// freshly generated random key.
        /// </summary>
        public static byte[] GetEmptyInternalState(string correlationToken, ISecureDataService secureDataService)
        {
            return CreateInternalState(correlationToken, CreateEncryptionKey(), secureDataService);
        }

        /// <summary>
        /// Decrypts and authenticates the blob, checks that the version is 1, and then overwrites
        /// both CorrelationToken and EncryptionKey. A state without a key leaves EncryptionKey
        /// null.
        /// </summary>
        private void LoadInternalState(byte[] internalState)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(_SecureDataService.Value.DecryptAndAuthenticate(internalState, _Salt))))
            {
                reader.EnsureVersion(1);

                CorrelationToken = reader.ReadString();
                EncryptionKey = reader.ReadOptional(r => r.ReadBuffer(), null);
            }
        }

        /// <summary>
        /// Sanitises the name given in Content-Disposition. Only its extension is used in the local
        /// path.
        /// </summary>
        public override string GetLocalFileName(HttpContentHeaders headers)
        {
            return FileHelper.GetSafeFileName(headers.ContentDisposition.FileName);
        }

        /// <summary>
        /// The form field takes precedence. The header is only consulted when the field is missing
        /// or empty, and then only its first value is used. When both are absent, an
        /// InvalidOperationException is thrown. The string is expected to be base64 of an
        /// InternalState blob.
        /// </summary>
        private string GetCorrelationToken(HttpHeaders headers)
        {
            string correlationToken = _FormData.SafeGetValue("CorrelationToken", null);
            if (correlationToken.IsNullOrEmpty())
            {
                if (headers.TryGetValues("X-CorrelationToken", out IEnumerable<string> correlationTokens))
                {
                    correlationToken = correlationTokens?.FirstOrDefault();
                }

                if (correlationToken.IsNullOrEmpty())
                {
                    throw new InvalidOperationException("No correlationtoken has been submitted.");
                }
            }

            return correlationToken;
        }

        /// <summary>
        /// Does nothing when disabled. Otherwise it takes the first cookie whose name starts with
        /// __RequestVerificationToken and checks its value against the form field of the same name.
        /// With no such cookie, an AuthenticationException is thrown. _FormData must already be
        /// loaded.
        /// </summary>
        private void ValdiateAntiForgeryTokenIfRequired()
        {
            if (!_ValidateAntiForgeryToken)
            {
                return;
            }

            string cookieName = HttpContext.Current.Request.Cookies.Cast<string>().FirstOrDefault(c => c.StartsWith("__RequestVerificationToken"));
            if (cookieName == null)
            {
                throw new AuthenticationException("Antif");
            }

            HttpCookie cookieToken = HttpContext.Current.Request.Cookies[cookieName];

            _FormData.TryGetValue("__RequestVerificationToken", out string formToken);

            AntiForgery.Validate(cookieToken?.Value, formToken);
        }

        /// <summary>
        /// For the file part, the steps run in a fixed order: read the form data, parse the
        /// options, check anti-forgery, and only then decrypt the state and create any directory or
        /// file.
        /// </summary>
        public override Stream GetStream(HttpContent parent, HttpContentHeaders headers)
        {
            // The correlation token field is buffered in its own memory stream rather than going
            // to a file.
            if (headers.ContentDisposition.Name == "CorrelationToken")
            {
                _CorrelationTokenContent = new MemoryStream();
                return _CorrelationTokenContent;
            }

            // Other non-file fields are buffered in memory, so GetFormData can later read them
            // through Contents.
            if (headers.ContentDisposition.FileName.IsNullOrEmpty())
            {
                return new MemoryStream();
            }

            if (_HasStreamBeenReturned)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            _HasStreamBeenReturned = true;

            // Captured once, when the file part begins. All the option and token checks below see
            // only this snapshot.
            _FormData = GetFormData();

            if (_FormData.TryGetValue("QuarantineFile", out string quarantineFile))
            {
                QuarantineFile = bool.Parse(quarantineFile);
            }

            if (_FormData.TryGetValue("AutoApproveAfter", out string autoApproveAfter))
            {
                AutoApproveAfter = TimeSpan.Parse(autoApproveAfter);
            }

            if (_FormData.TryGetValue("SendAdministrativeNotification", out string sendAdministrativeNotification))
            {
                SendAdministrativeNotification = bool.Parse(sendAdministrativeNotification);
            }

            if (_FormData.TryGetValue("IsAttachmentPasswordRequired", out string isAttachmentPasswordRequired))
            {
                IsAttachmentPasswordRequired = bool.Parse(isAttachmentPasswordRequired);
            }

            ValdiateAntiForgeryTokenIfRequired();

            string localFileName = GetLocalFileName(headers);

            // The chunk range comes from the request's Content-Range header, not from the part's
            // own headers.
            ContentRangeHeaderValue contentRange = parent.Headers.ContentRange;

            // Replaces the constructor's key and the token with those from the decrypted state, so
            // all chunks of one upload share a folder and a key.
            LoadInternalState(Convert.FromBase64String(GetCorrelationToken(headers)));

            // Example: RootPath C:\tmp, token abc and file report.pdf give
            // C:\tmp\abc\UploadedFile.pdf. The original name survives only in OriginalFilename.
            string localPath = Path.Combine(RootPath, CorrelationToken, "UploadedFile" + Path.GetExtension(localFileName));
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));

            long size;
            // Example with a 5000-byte file: the chunk 0-999/5000 gives size 1000 and is not
            // complete. The final chunk 4000-4999/5000 requires the local file to already hold
            // exactly 4000 bytes, or "Sequence error" is thrown, and it marks the upload complete.
            // A single chunk 0-4999/5000 completes without checking the file.
            if (contentRange != null && contentRange.HasRange)
            {
                if (!contentRange.From.HasValue || !contentRange.To.HasValue || !contentRange.Length.HasValue)
                {
                    throw new InvalidOperationException("The range must specify the from, to and length parts.");
                }

                if (contentRange.From > 0 && !HasCorrelationTokenBeenSent)
                {
                    throw new InvalidOperationException("A correlation token must be supplied if the range starts with an offset.");
                }

                if (contentRange.To == contentRange.Length - 1)
                {
                    if (contentRange.From != 0 && new FileInfo(localPath).Length != contentRange.From)
                    {
                        throw new InvalidOperationException("Sequence error");
                    }

                    IsUploadComplete = true;
                }

                // The bounds are inclusive: 4000 to 4999 is 1000 bytes.
                size = contentRange.To.Value - contentRange.From.Value + 1;
            }
            else
            {
                // Without a range, size 0 is passed to the storage service and the whole upload is
                // treated as finished in this one request.
                size = 0;
                IsUploadComplete = true;
            }

            OriginalFilename = FileHelper.GetSafeFileName(localFileName);

            // GetStream is synchronous, so the asynchronous storage call is run on the thread pool
            // and blocked on.
            Stream stream = Task.Run(() => _StorageService.GetContentWriteStreamAsync(CorrelationToken, OriginalFilename, EncryptionKey, size, CancellationToken.None))
                                .Result;

            // The local file is opened in append mode, so successive chunks accumulate. Its length
            // feeds both the sequence check and the size budget.
            FileData.Add(new MultipartFileData(headers, localPath));
            LocalFilePath = localPath;
            FileStream readSideOfStream = new FileStream(localPath, FileMode.Append, FileAccess.Write, FileShare.None, 65536, FileOptions.Asynchronous | FileOptions.SequentialScan);

            // Every byte written goes both to the storage stream and to the local file.
            stream = new SplittingWriteStream(stream, readSideOfStream);

            // The filter set is chosen by the sender and recipient taken from the SecuredToken
            // field, when that field is present.
            EditMailModel mailModelOrNull = GetMailReplyModelOrNull();
            ContentFilterSet = _ContentFilterSetProvider(mailModelOrNull?.Sender, mailModelOrNull?.Recipient);

            // The budget is MaxMailSize minus the bytes earlier chunks already appended locally.
            // For example, a limit of 10,000,000 with 6,000,000 already stored leaves 4,000,000
            // for this chunk. Going past the budget gives 413.
            if (ContentFilterSet != null && ContentFilterSet.MaxMailSize != null)
            {
                return new SizeLimitedStream(stream, ContentFilterSet.MaxMailSize.Value - readSideOfStream.Length);
            }

            return stream;
        }

        /// <summary>
        /// 16 random bytes, a 128-bit key.
        /// </summary>
        private static byte[] CreateEncryptionKey()
        {
            byte[] encryptionKey = new byte[16];
            _Random.NextBytes(encryptionKey);
            return encryptionKey;
        }

        /// <summary>
        /// The SecuredToken string is parsed by EditMailModel. Null is returned when the field is
        /// absent.
        /// </summary>
        private EditMailModel GetMailReplyModelOrNull()
        {
            if (_FormData.TryGetValue("SecuredToken", out string serializedMailReply))
            {
                return new EditMailModel(serializedMailReply);
            }

            return null;
        }

        /// <summary>
        /// Keeps named parts without a file name, strips quotes from the names, and reads each
        /// value synchronously. Duplicate field names make ToDictionary throw an ArgumentException.
        /// </summary>
        private IDictionary<string, string> GetFormData()
        {
            return
                Contents.Where(c => c.Headers.ContentDisposition.FileName == null && c.Headers.ContentDisposition.Name.IsNotNullOrEmpty())
                    .ToDictionary(c => c.Headers.ContentDisposition.Name.Trim('"'), c => c.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Counts the bytes requested by Write, WriteByte and BeginWrite against a fixed limit. The
        /// call that would exceed the limit is rejected with 413 before anything is written. Reads
        /// and the other members pass straight through, and Seek is not supported.
        /// </summary>
        private class SizeLimitedStream : Stream
        {
            public override bool CanRead => _Stream.CanRead;

            public override bool CanSeek => false;

            public override bool CanTimeout => _Stream.CanTimeout;

            public override bool CanWrite => _Stream.CanWrite;
            private readonly long _Limit;

            public override long Length => _Stream.Length;
            private readonly Stream _Stream;

            public override long Position
            {
                get => _Stream.Position;
                set => _Stream.Position = value;
            }

            public override int ReadTimeout
            {
                get => _Stream.ReadTimeout;
                set => _Stream.ReadTimeout = value;
            }

            public override int WriteTimeout
            {
                get => _Stream.WriteTimeout;
                set => _Stream.WriteTimeout = value;
            }
            private long _BytesWritten;

            /// <inheritdoc />
            public SizeLimitedStream(Stream stream, long limit)
            {
                _Stream = stream;
                _Limit = limit;
            }

            public override void Close()
            {
                _Stream.Close();
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    _Stream.Dispose();
                    GC.SuppressFinalize(this);
                }
            }

            public override void Flush()
            {
                _Stream.Flush();
            }

            public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                return _Stream.BeginRead(buffer, offset, count, callback, state);
            }

            public override int EndRead(IAsyncResult asyncResult)
            {
                return _Stream.EndRead(asyncResult);
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                EnsureLimitIsNotReached(count);
                return _Stream.BeginWrite(buffer, offset, count, callback, state);
            }

            /// <summary>
            /// The count is recorded before the write happens. Example: with a limit of 100 and 90
            /// bytes already written, a write of 11 throws while a write of 10 succeeds. A limit of
            /// zero or less rejects every non-empty write.
            /// </summary>
            private void EnsureLimitIsNotReached(int count)
            {
                if (_BytesWritten + count > _Limit)
                {
                    throw new HttpResponseException(HttpStatusCode.RequestEntityTooLarge);
                }

                _BytesWritten += count;
            }

            public override void EndWrite(IAsyncResult asyncResult)
            {
                _Stream.EndWrite(asyncResult);
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                _Stream.SetLength(value);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return _Stream.Read(buffer, offset, count);
            }

            public override int ReadByte()
            {
                return _Stream.ReadByte();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                EnsureLimitIsNotReached(count);

                _Stream.Write(buffer, offset, count);
            }

            public override void WriteByte(byte value)
            {
                EnsureLimitIsNotReached(1);

                _Stream.WriteByte(value);
            }
        }
    }
}
