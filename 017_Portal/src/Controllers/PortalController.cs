/*
 * Base controller that turns off output caching for every portal page and hands out script nonces.
 * Each call turns eight random bytes into a 16-character hex nonce. The nonce is added to the list
 * stored under NSPScriptNonces in the request items, which must already exist.
 */
using System.Collections.Generic;
using System.Web.Mvc;

using JetBrains.Annotations;

using Brarebex;

using SecurityDriven.Inferno;

namespace Portal.Controllers
{
	[OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
	public abstract class PortalController : Controller
	{
		private readonly IList<string> _ScriptNonces = new List<string>();

		public string GetScriptNonce()
		{
			var randomNumberGenerator = new CryptoRandom();
			var scriptNonces = (List<string>)HttpContext.Items["NSPScriptNonces"];

			var nonceBuffer = new byte[8];
			randomNumberGenerator.NextBytes(nonceBuffer);
			var scriptNonce = nonceBuffer.ToHexString();

			scriptNonces.Add(scriptNonce);

			return scriptNonce;
		}
	}
}
