/*
 * ASP.NET membership provider that keeps users as password records keyed by mail address in a
 * PasswordDatabaseContext. Initialize resolves the database, secure-data and portal configuration
 * services from the MVC DependencyResolver and then rehashes legacy records, so every other member
 * needs Initialize to have run first. Passwords are stored as a PBKDF2 hash together with a random
 * 16-byte salt and the iteration count, and verification recomputes that hash. Each operation
 * opens its own database context and disposes it before returning. Reset works in two steps:
 * TryEnablePasswordReset flags a record, and TryResetPassword may then set a new password without
 * the old one.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Mvc;
using System.Web.Security;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;

namespace Portal.Code
{
	public class EnqsigMembershipProvider : MembershipProvider
	{
		/// <summary>
		/// Used for every new hash, and as the fallback when a stored record has no iteration
		/// count.
		/// </summary>
		private const int DefaultIterationCount = 8192;

		private IDatabaseService _DatabaseService;

		private ISecureDataService _SecureDataService;

		private IBasicWebPortalConfigurationService _WebPortalConfigurationService;

		public override bool EnablePasswordRetrieval => false;

		public override bool EnablePasswordReset => false;

		public override bool RequiresQuestionAndAnswer => false;

		public override string ApplicationName
		{
			get => "enQsig Membership provider";
			set => throw new NotImplementedException();
		}

		public override int MaxInvalidPasswordAttempts => 3;

		public override int PasswordAttemptWindow => 30;

		public override bool RequiresUniqueEmail => true;

		public override MembershipPasswordFormat PasswordFormat => MembershipPasswordFormat.Clear;

		public override int MinRequiredPasswordLength
		{
			get
			{
				// The minimum length follows the configured strength: Low gives 8, Medium 10 and
				// High 12, and any other value falls back to 8.
				switch (_WebPortalConfigurationService.PasswordStrength)
				{
					case PdfMailPasswordStrength.Low:
						return 8;
					case PdfMailPasswordStrength.Medium:
						return 10;
					case PdfMailPasswordStrength.High:
						return 0xC;
					default:
						return 8;
				}
			}
		}

		public override int MinRequiredNonAlphanumericCharacters => 0;

		public override string PasswordStrengthRegularExpression => string.Empty;

		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(name, config);

			_DatabaseService = DependencyResolver.Current.GetService<IDatabaseService>();
			_SecureDataService = DependencyResolver.Current.GetService<ISecureDataService>();
			_WebPortalConfigurationService = DependencyResolver.Current.GetService<IBasicWebPortalConfigurationService>();

			// Must run after the three services are resolved, because rehashing needs both the
			// database and the secure-data service.
			HashPasswordIfRequired();
		}

		private void HashPasswordIfRequired()
		{
			// the passwords in the database may originate from a time where they were protected with DPAPI. 
			// If these passwords are read now, the web portal will be unable to verify any passwords.
			// To fix this, all passwords with a missing salt are rehashed.
			using (var db = GetDatabaseContext())
			{
				// Decrypt unprotects the stored bytes to the clear password, and SetPassword then
				// overwrites Salt, IterationCount and HashedPassword. A rehashed record therefore
				// no longer matches this filter on later starts.
				foreach (var password in db.Passwords.Where(p => p.Salt == null))
				{
					SetPassword(Decrypt(password.HashedPassword), password);
				}

				// the changetracker does not detect the changed values, therefore we have to save no matter if we accidentally changed something.
				db.SaveChanges();
			}
		}

		/// <summary>
		/// The question, answer, approval flag and key are ignored. The username is the mail
		/// address, and the password is always checked against the configured strength.
		/// </summary>
		public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
		{
			return CreateUser(username, password, true, out status);
		}

		/// <summary>
		/// Returns null with UserRejected for a weak password when validation is on, or with
		/// DuplicateEmail when the address already exists. The strength check comes first, so a
		/// weak password for an existing address reports UserRejected.
		/// </summary>
		public MembershipUser CreateUser(string username, string password, bool validatePassword, out MembershipCreateStatus status)
		{
			using (var db = GetDatabaseContext())
			{
				if (validatePassword && !PdfMailPasswordStrengthExtension.IsPassswordSufficient(_WebPortalConfigurationService.PasswordStrength, password))
				{
					status = MembershipCreateStatus.UserRejected;
					return null;
				}

				if (db.Passwords.Any(p => p.MailAddress == username))
				{
					status = MembershipCreateStatus.DuplicateEmail;
					return null;
				}

				var encryptionPassword = db.Passwords.Create();
				encryptionPassword.MailAddress = username;
				encryptionPassword.IsEnabled = true;
				encryptionPassword.LastModifiedUtc = DateTime.UtcNow;
				encryptionPassword.CreatedUtc = DateTime.UtcNow;
				SetPassword(password, encryptionPassword);

				db.Passwords.Add(encryptionPassword);
				db.SaveChanges();

				status = MembershipCreateStatus.Success;
				return ConvertToMembershipUser(encryptionPassword);
			}
		}

		/// <summary>
		/// Draws a fresh 16-byte salt and stores a 32-byte PBKDF2 derivation with
		/// DefaultIterationCount iterations. It only changes the entity, so callers must save the
		/// context themselves.
		/// </summary>
		private static void SetPassword(string password, PdfEncryptionPassword pw)
		{
			using (var rng = RandomNumberGenerator.Create())
			{
				var salt = new byte[16];
				rng.GetBytes(salt);

				using (var rfc2898 = new Rfc2898DeriveBytes(password, salt, DefaultIterationCount))
				{
					pw.Salt = rfc2898.Salt;
					pw.IterationCount = rfc2898.IterationCount;
					pw.HashedPassword = rfc2898.GetBytes(32);
				}
			}
		}

		private static bool IsPasswordCorrect(string password, PdfEncryptionPassword pw)
		{
			// Re-derives the hash with the stored salt and count, and as many bytes as the stored
			// hash holds, so a 32-byte hash is compared against 32 derived bytes.
			using (var rfc2898 = new Rfc2898DeriveBytes(password, pw.Salt, pw.IterationCount ?? DefaultIterationCount))
			{
				var hash = rfc2898.GetBytes(pw.HashedPassword.Length);
				return hash.SequenceEqual(pw.HashedPassword);
			}
		}

		/// <summary>
		/// Every name field of the returned user is the mail address. The user is always approved
		/// and never locked, and its activity dates are the current UTC time.
		/// </summary>
		private static MembershipUser ConvertToMembershipUser(PdfEncryptionPassword pw) => new MembershipUser("enQsigProvider", pw.MailAddress, pw.MailAddress, pw.MailAddress, null, null, true, false, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow, DateTime.MinValue, DateTime.MinValue);

		private PasswordDatabaseContext GetDatabaseContext() => _DatabaseService.CreateDbContext<PasswordDatabaseContext>();

		public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw new NotSupportedException();

		/// <summary>
		/// Returns the stored hash as Base64, not a recoverable password. Throws
		/// InvalidOperationException when no record matches the username.
		/// </summary>
		public override string GetPassword(string username, string answer)
		{
			using (var db = GetDatabaseContext())
			{
				var pw = db.Passwords.FirstOrDefault(u => u.MailAddress == username);
				if (pw == null)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "The user {0} could not be found.", username));
				}

				return Convert.ToBase64String(pw.HashedPassword);
			}
		}

		[NotNull]
		private string Decrypt([NotNull] byte[] buffer) => _SecureDataService.UnprotectString(buffer);

		public override bool ChangePassword(string username, string oldPassword, string newPassword) => TryChangePassword(username, oldPassword, newPassword);

		/// <summary>
		/// Returns false when no record exists, when oldPassword is null and no reset is pending,
		/// or when the old password does not match. Throws for a null or empty username or an empty
		/// new password.
		/// </summary>
		private bool TryChangePassword([NotNull] string username, [CanBeNull] string oldPassword, string newPassword)
		{
			if (username == null)
			{
				throw new ArgumentNullException(nameof(username));
			}

			if (username.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(username));
			}

			if (newPassword.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(newPassword));
			}

			using (var db = GetDatabaseContext())
			{
				var entry = db.Passwords.FirstOrDefault(u => u.MailAddress == username);
				if (entry == null)
				{
					return false;
				}

				// If null is provided for the old password the password must have flagged for reset before it can be changed.
				// otherwise tampering with the address is enough to replace the password without knowing it.
				if (oldPassword == null && !entry.IsPasswordResetPending)
				{
					return false;
				}

				// The cleared flag is persisted only by the SaveChanges in the success branch. On
				// a wrong old password the context is disposed unsaved, so the flag stays set.
				entry.IsPasswordResetPending = false;

				if (oldPassword == null || IsPasswordCorrect(oldPassword, entry))
				{
					SetPassword(newPassword, entry);
					db.SaveChanges();

					return true;
				}
			}

			return false;
		}

		public override string ResetPassword(string username, string answer) => throw new NotSupportedException();

		public override void UpdateUser(MembershipUser user)
		{
			// The provider stores no user properties other than user name and password, so there is nothing to update.
		}

		/// <summary>
		/// Loads the record through its own short-lived context and then checks the password
		/// against the record's salt and hash. An unknown user gives false.
		/// </summary>
		public override bool ValidateUser(string username, string password)
		{
			var entry = GetUserFromDatabase(username);
			return entry != null && IsPasswordCorrect(password, entry);
		}

		public override bool UnlockUser(string userName) => throw new NotSupportedException();

		public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
		{
			using (var db = GetDatabaseContext())
			{
				var entry = db.Passwords.Where(u => u.MailAddress == (string)providerUserKey).FirstOrDefault();

				if (entry == null)
				{
					return null;
				}

				return ConvertToMembershipUser(entry);
			}
		}

		public override MembershipUser GetUser(string username, bool userIsOnline)
		{
			var entry = GetUserFromDatabase(username);

			if (entry == null)
			{
				return null;
			}

			return ConvertToMembershipUser(entry);
		}

		/// <summary>
		/// Returns null when no record matches the username.
		/// </summary>
		private PdfEncryptionPassword GetUserFromDatabase(string username)
		{
			using (var db = GetDatabaseContext())
			{
				return db.Passwords.Where(u => u.MailAddress == username).FirstOrDefault();
			}
		}

		/// <summary>
		/// Usernames are mail addresses, so the email is returned unchanged.
		/// </summary>
		public override string GetUserNameByEmail(string email)
		{
			return email;
		}

		public override bool DeleteUser(string username, bool deleteAllRelatedData)
		{
			return RemovePassword(username);
		}

		private bool RemovePassword(string username)
		{
			using (var db = GetDatabaseContext())
			{
				// A username that starts with "@" followed by a domain removes every record whose
				// address ends with it. Any other value removes only the exact address.
				var queryResult = username.StartsWith("@") ? db.Passwords.Where(u => u.MailAddress.EndsWith(username)) : db.Passwords.Where(u => u.MailAddress == username);

				db.Passwords.RemoveRange(queryResult);

				// No matching rows leave no tracked deletions, which is reported as false without
				// saving.
				if (!db.ChangeTracker.HasChanges())
					return false;

				db.SaveChanges();
				return true;
			}
		}

		public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
		{
			using (var db = GetDatabaseContext())
			{
				var result = new MembershipUserCollection();

				// Pages come from the records ordered by address, so pageIndex 2 with pageSize 10
				// skips 20 records and returns the next 10. totalRecords counts all records, not
				// just the page.
				foreach (var pw in db.Passwords.OrderBy(u => u.MailAddress).Skip(pageIndex * pageSize).Take(pageSize))
				{
					result.Add(ConvertToMembershipUser(pw));
				}

				totalRecords = db.Passwords.Count();
				return result;
			}
		}

		public override int GetNumberOfUsersOnline() => 0;

		public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			using (var db = GetDatabaseContext())
			{
				var result = new MembershipUserCollection();

				// Matching is a substring search on the address, and totalRecords is counted with
				// the same filter in a second query.
				foreach (var pw in db.Passwords.Where(u => u.MailAddress.Contains(usernameToMatch)).OrderBy(u => u.MailAddress).Skip(pageIndex * pageSize).Take(pageSize))
				{
					result.Add(ConvertToMembershipUser(pw));
				}

				totalRecords = db.Passwords.Count(u => u.MailAddress.Contains(usernameToMatch));
				return result;
			}
		}

		/// <summary>
		/// Name and email searches are the same because the username is the address.
		/// </summary>
		public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => FindUsersByName(emailToMatch, pageIndex, pageSize, out totalRecords);

		/// <summary>
		/// Skips the strength check but still rejects duplicate addresses. Instead of returning the
		/// failure status, it throws MembershipCreateUserException carrying it.
		/// </summary>
		public void CreateUserIgnorePasswordPolicy(string address, string password)
		{
			var membershipUser = CreateUser(address, password, false, out var status);

			if (membershipUser == null)
			{
				throw new MembershipCreateUserException(status);
			}
		}

		/// <summary>
		/// Marks an existing record as awaiting reset so that a later TryResetPassword may set a
		/// password without the old one. Returns false for an unknown address.
		/// </summary>
		public bool TryEnablePasswordReset(Brarebex.Net.EmailAddress address)
		{
			using (var db = GetDatabaseContext())
			{
				var user = db.Passwords.FirstOrDefault(e => e.MailAddress == address.Address);
				if (user == null)
				{
					return false;
				}

				user.IsPasswordResetPending = true;

				db.SaveChanges();

				return true;
			}
		}

		public bool TryResetPassword(Brarebex.Net.EmailAddress address, string newPassword)
		{
			// Passing null as the old password makes TryChangePassword require the pending-reset
			// flag.
			return TryChangePassword(address.Address, null, newPassword);
		}

		/// <summary>
		/// Joins the parts into one address. An empty localPart gives "@" plus the domain, which
		/// RemovePassword treats as a domain-wide suffix match.
		/// </summary>
		public void RemovePasswords([NotNull] string domain, [NotNull] string localPart) => RemovePassword(localPart + "@" + domain);

		public bool IsPasswordResetPending(Brarebex.Net.EmailAddress address)
		{
			using (var db = GetDatabaseContext())
			{
				var user = db.Passwords.FirstOrDefault(e => e.MailAddress == address.Address);

				// Returns false both for an unknown address and for a record without the flag.
				return user?.IsPasswordResetPending == true;
			}
		}
	}
}
