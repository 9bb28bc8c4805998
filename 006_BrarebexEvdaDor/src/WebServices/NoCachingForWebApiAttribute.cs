/*
 * Marks responses to paths starting with /api as not cacheable by sending Cache-Control no-cache
 * with a max-age of zero. Other paths, and responses without headers, are left unchanged.
 */
using System;
using System.Net.Http.Headers;
using System.Web.Http.Filters;

namespace Brarebex.EvdaDor.WebServices
{
	public class NoCachingForWebApiAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuted(HttpActionExecutedContext context)
		{
			if (!context.Request.RequestUri.PathAndQuery.StartsWith("/api", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			if (context.Response?.Headers == null)
			{
				return;
			}

			context.Response.Headers.CacheControl = new CacheControlHeaderValue()
			{
				MaxAge = TimeSpan.Zero,
				NoCache = true
			};
		}
	}
}
