/*
 * Sets the request principal before the request moves down the handler chain. Basic credentials
 * captured by the listener are turned into a Windows logon, and a failed logon ends the request
 * with 401 without calling the inner handler. An authenticated principal then has its
 * authorization configured. A valid Bearer token replaces the principal.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Security;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.WebServices
{
	[UsedImplicitly]
	public class ClaimsAuthenticationFilter : DelegatingHandler
	{
		/// <summary>
		/// Lazy, so the authentication service is resolved on first use rather than when the
		/// handler is built.
		/// </summary>
		private readonly Lazy<IAuthenticationService> _AuthenticationService;

		public ClaimsAuthenticationFilter([NotNull] Lazy<IAuthenticationService> authenticationService)
		{
			_AuthenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
		}

		private static SecureString ConvertToSecureString(string password)
		{
			// Null and empty passwords both throw here, and the catch in SendAsync turns that into
			// a 401.
			if (password.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(password));
			}

			var securePassword = new SecureString();
			foreach (var c in password)
			{
				securePassword.AppendChar(c);
			}
			// Made read-only so the credential cannot change after it is handed to the logon.
			securePassword.MakeReadOnly();
			return securePassword;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var authorizationHeader = request.Headers.Authorization;

			var requestContext = request.GetRequestContext();
			var currentIdentity = requestContext.Principal as ClaimsPrincipal;
			if (requestContext.Principal?.Identity is HttpListenerBasicIdentity basicIdentity)
			{
				try
				{
					// Logs on with network credentials; any failure, including a wrong password,
					// becomes 401.
					using (var credentialEntry = new CredentialEntry(basicIdentity.Name, ConvertToSecureString(basicIdentity.Password), LogonType.NetworkCredentials))
					{
						currentIdentity = new WindowsPrincipal(credentialEntry.Identity);
						requestContext.Principal = currentIdentity;
					}
				}
				catch (Exception)
				{
					return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Unauthorized));
				}
			}

			// Runs before the Bearer check, so ConfigureAuthorizationFor gets the Basic or
			// existing principal, not one built from a token.
			if (currentIdentity != null && currentIdentity.Identity.IsAuthenticated)
			{
				_AuthenticationService.Value.ConfigureAuthorizationFor(currentIdentity);
			}

			if (string.Equals("Bearer", authorizationHeader?.Scheme, StringComparison.OrdinalIgnoreCase) &&
				authorizationHeader.Parameter != null)
			{
				// Try to authenticate the request using the bearer token.
				if (_AuthenticationService.Value.TryAuthenticate(authorizationHeader.Scheme, authorizationHeader.Parameter, out currentIdentity))
				{
					requestContext.Principal = currentIdentity;
				}
			}

			return base.SendAsync(request, cancellationToken);
		}
	}
}
