using System;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;

namespace Brarebex.EvdaDor.WebServices
{
	/// <summary>
	/// Compresses the response body only when Accept-Encoding lists gzip.
	/// </summary>
	public class GzipCompressedAttribute : ActionFilterAttribute
	{
		public override async Task OnActionExecutedAsync(HttpActionExecutedContext context, CancellationToken token)
		{
			// return normaly if the client doesn't accept gzip encoding
			if (!context.Request.Headers.AcceptEncoding.Any(x => x.Value.Equals("gzip", StringComparison.OrdinalIgnoreCase)))
			{
				await base.OnActionExecutedAsync(context, token);
				return;
			}

			// return normaly if no content is returned to the client, i.e trying to send 304 NotModified response with gzip causes error
			if (context.Response?.Content == null)
			{
				return;
			}

			var previousContentType = context.Response.Content.Headers.ContentType;
			var contentStream = await context.Response.Content.ReadAsStreamAsync();
			// Captured before Content is replaced, because the new content starts with its own
			// headers.
			var previousHeaders = context.Response.Content.Headers.ToList();

			// Compresses while the body is written to the client. The source stream is disposed
			// after the copy, which uses an 81920-byte buffer.
			context.Response.Content = new PushStreamContent(async (stream, content, transportContext) =>
			{
				using (contentStream)
				using (var zipStream = new GZipStream(stream, CompressionLevel.Optimal))
				{
					await contentStream.CopyToAsync(zipStream, 81920, token);
				}
			});

			// headers are lost at this point, copy them over
			foreach (var header in previousHeaders)
			{
				context.Response.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}

			context.Response.Content.Headers.ContentLength = null;
			context.Response.Content.Headers.Add("Content-encoding", "gzip");
			// Set last so that the original content type wins over anything added by the header
			// copy.
			context.Response.Content.Headers.ContentType = previousContentType;
		}
	}
}
