/*
 * Role provider with two fixed roles, taken only from the form of the username: a name that is a
 * valid mail address is a User, and anything else is an Administrator. No role data is stored, so
 * the members that would create, assign or list role members throw NotSupportedException.
 */
using System;
using System.Web.Security;

using Brarebex.Net;

namespace Portal.Code
{
	public class EnqsigRoleProvider : RoleProvider
	{
		public override bool IsUserInRole(string username, string roleName)
		{
			// User is matched ignoring case, while Administrator below must match exactly.
			// RoleExists accepts both names in any case.
			if (EmailAddress.IsValid(username))
			{
				return string.Equals(roleName, "User", StringComparison.OrdinalIgnoreCase);
			}

			return roleName == "Administrator";
		}

		public override string[] GetRolesForUser(string username)
		{
			if (EmailAddress.IsValid(username))
			{
				return new[] { "User" };
			}

			return new[] { "Administrator" };
		}

		public override void CreateRole(string roleName)
		{
			throw new NotSupportedException();
		}

		public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
		{
			throw new NotSupportedException();
		}

		public override bool RoleExists(string roleName)
		{
			return string.Equals(roleName, "User", StringComparison.OrdinalIgnoreCase) || string.Equals(roleName, "Administrator", StringComparison.OrdinalIgnoreCase);
		}

		public override void AddUsersToRoles(string[] usernames, string[] roleNames)
		{
			throw new NotSupportedException();
		}

		public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
		{
			throw new NotSupportedException();
		}

		public override string[] GetUsersInRole(string roleName)
		{
			throw new NotSupportedException();
		}

		public override string[] GetAllRoles()
		{
			return new[] { "User", "Administrator" };
		}

		public override string[] FindUsersInRole(string roleName, string usernameToMatch)
		{
			throw new NotSupportedException();
		}

		public override string ApplicationName
		{
			get { return "enQsig"; }
			set { throw new NotSupportedException(); }
		}
	}
}
