using System.Reflection;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.Controllers;
using InfiniTec.Diagnostics;

namespace Brarebex.EvdaDor.WebServices
{
	/// <summary>
	/// Checks if a user has the requested permission to access a service.
	/// </summary>
	public class ClaimsAuthorizeAttribute : AuthorizeAttribute
	{
		/// <summary>
		/// Shared by every instance of the attribute. While it is null, refusals are not logged but
		/// are still enforced.
		/// </summary>
		private static Trace _Trace;

		/// <summary>
		/// The checked action. Combined with the resource gives a permission.
		/// </summary>
		public string Action { get; }

		/// <summary>
		/// The checked resource. Combined with the action gives a permission.
		/// </summary>
		public string Resource { get; }

		/// <summary>
		/// Enables or disables tracing for this class.
		/// </summary>
		/// <param name="trace">
		/// The trace object to use.
		/// </param>
		public static void SetTracing(Trace trace)
		{
			_Trace = trace;
		}

		/// <summary>
		/// Checks if a user has the requested permission to access a service.
		/// </summary>
		/// <param name="action">
		/// The requested action. See <see cref="EvdaDorClaimTypes"/> for possible values.
		/// </param>
		/// <param name="resource">
		/// The requested resource. See <see cref="EvdaDorResources"/> for possible values.
		/// </param>
		public ClaimsAuthorizeAttribute(string action, string resource)
		{
			Action = action;
			Resource = resource;
		}

		/// <summary>
		/// Gets the claims authorize attribute of the given type.
		/// </summary>
		/// <param name="type">
		/// The type to look for it.
		/// </param>
		/// <returns>
		/// The attribute or null if it doesn't exist.
		/// </returns>
		public static ClaimsAuthorizeAttribute Get(System.Type type)
		{
			return (ClaimsAuthorizeAttribute)type.GetCustomAttribute(typeof(ClaimsAuthorizeAttribute));
		}

		/// <summary>
		/// Gets the claims authorize attribute of the given method.
		/// </summary>
		/// <param name="method">
		/// The method to look for it.
		/// </param>
		/// <returns>
		/// The attribute or null if it doesn't exist.
		/// </returns>
		public static ClaimsAuthorizeAttribute Get(MethodInfo method)
		{
			return (ClaimsAuthorizeAttribute)method.GetCustomAttribute(typeof(ClaimsAuthorizeAttribute));
		}

		/// <summary>
		/// Check if a user has the requested permission.
		/// </summary>
		/// <param name="actionContext">
		/// The context of the requested action.
		/// </param>
		/// <returns>
		/// True when the user has the permission otherwise false.
		/// </returns>
		protected override bool IsAuthorized(HttpActionContext actionContext)
		{
			var principal = actionContext.ControllerContext.RequestContext.Principal;
			var claimsIdentity = principal as ClaimsPrincipal;
			// The action is matched as the claim type and the resource as the claim value, across
			// every identity of the principal. A missing principal or one that is not a
			// ClaimsPrincipal is always refused.
			var hasClaim = claimsIdentity != null && claimsIdentity.HasClaim(Action, Resource);

			if (!hasClaim)
			{
				// The identity name falls back to "(unknown)", so a null principal or anonymous
				// caller is still logged.
				_Trace?.Warning(
					1921,
					"A request was received from a client with the identity {0}, but access to the requested resource ({1}:{2}) was not granted.",
					principal?.Identity?.Name ?? "(unknown)",
					Action,
					Resource);
			}

			// When this is false, the base AuthorizeAttribute answers the request with 401
			// Unauthorized.
			return hasClaim;
		}
	}
}
