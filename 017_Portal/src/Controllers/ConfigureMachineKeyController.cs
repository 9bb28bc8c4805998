/*
 * Web API endpoint that writes the application's machineKey section. It runs under a Windows
 * account taken from a Basic-style Authorization header. The decryption and validation keys are
 * derived from the secure data service's encryption password, and the file is only rewritten when
 * the derived decryption key differs from the stored one. Failures become HTTP errors: bad
 * credentials become 401 and anything else becomes 500 with the exception message.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web.Configuration;
using System.Web.Http;
using InfiniTec.Security;
using Brarebex;
using Brarebex.EvdaDor.Security;

namespace Portal.Controllers
{
	public class ConfigureMachineKeyController : ApiController
	{
		/// <summary>
		/// Native error code that the catch filter in Post maps to 401.
		/// </summary>
		private const int BadCredential = 1326;

		/// <summary>
		/// The salt is fixed, like the password and iteration count, so the derivation yields the
		/// same keys on every call, which is what makes the comparison with the stored key
		/// meaningful.
		/// </summary>
		internal static byte[] Salt { get; } = new byte[]
		                               {
                                           0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                           0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
		                               };

        private readonly Lazy<ISecureDataService> _SecureDataService;

        public ConfigureMachineKeyController(Lazy<ISecureDataService> secureDataService)
        {
            _SecureDataService = secureDataService;
        }

        [HttpPost]
		public void Post()
		{
			try
			{
				var credential = GetCredential();

				// Opening and saving web.config happen under the supplied account, so that account
				// needs write access to the file.
				using (new ImpersonationScope(credential.UserName, credential.Password, LogonType.Interactive))
				{
					var configuration = WebConfigurationManager.OpenWebConfiguration("~");
					var machineKeySection = (MachineKeySection)configuration.GetSection("system.web/machineKey");
				    string encryptionKey;
				    string sharedSecret;

                    // The two GetBytes calls read consecutive parts of one output stream, so the
                    // 64-byte validation secret continues after the 32-byte key and differs from
                    // it.
                    using (var derivation = new Rfc2898DeriveBytes(_SecureDataService.Value.GetEncryptionPassword(), Salt, 16384))
                    {
                        encryptionKey = derivation.GetBytes(32).ToHexString();
                        sharedSecret = derivation.GetBytes(64).ToHexString();
                    }

                    // Skipping the save when the key already matches leaves the file untouched on
                    // repeated calls and avoids the restart ASP.NET performs when web.config
                    // changes.
                    if (machineKeySection.DecryptionKey != encryptionKey)
					{
                        machineKeySection.DecryptionKey = encryptionKey;
						machineKeySection.CompatibilityMode = MachineKeyCompatibilityMode.Framework45;
						machineKeySection.Decryption = "AES";
						machineKeySection.Validation = MachineKeyValidation.HMACSHA384;
                        machineKeySection.ValidationKey = sharedSecret;
						// ApplicationName is a member of .NET 4.5 and later; Mono's MachineKeySection has none.
						typeof(MachineKeySection).GetProperty(nameof(MachineKeySection.ApplicationName))?.SetValue(machineKeySection, "EvdaDor Web Portal");

						configuration.Save();
					}
				}
			}
			catch (Win32Exception ex) when (ex.NativeErrorCode == BadCredential)
			{
				throw new HttpResponseException(HttpStatusCode.Unauthorized);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new HttpResponseException(HttpStatusCode.InternalServerError) { Response = { Content = new StringContent(ex.Message) } };
			}
		}

		private NetworkCredential GetCredential()
		{
			// Reads the scheme parameter only. Invalid base64 throws FormatException, which Post
			// reports as a 500.
			var credential = Request.Headers.Authorization?.Parameter;

			if (string.IsNullOrEmpty(credential))
			{
				throw new HttpResponseException(HttpStatusCode.Unauthorized);
			}

			// Splitting into at most two parts at the first colon keeps colons in the password:
			// "user:pa:ss" gives "user" and "pa:ss".
			var combinedUserNameAndPassword = Encoding.ASCII
			                                          .GetString(Convert.FromBase64String(credential))
			                                          .Split(new[] { ':' }, 2);

			if (combinedUserNameAndPassword.Length < 2)
			{
				throw new HttpResponseException(HttpStatusCode.Unauthorized);
			}

			return new NetworkCredential(combinedUserNameAndPassword[0], combinedUserNameAndPassword[1]);
		}
	}
}
