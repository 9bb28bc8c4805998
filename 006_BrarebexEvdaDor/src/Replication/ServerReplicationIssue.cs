/*
 * Represents one replication diagnostic: a category, an optional exception and a solved flag, from
 * which it derives a severity and a localized message. Callers build it either from a category
 * (with an exception when the category is Exception) or from the solved flag alone. Severity and
 * Format read the same readonly fields, so an instance reports consistently for its whole life.
 * Equality and hashing cover all three fields, so equal issues can be deduplicated in sets or
 * dictionaries.
 */
using System;

using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Properties;

namespace Brarebex.EvdaDor.Replication
{
    internal class ServerReplicationIssue : IIssue, IEquatable<ServerReplicationIssue>
    {
        /// <summary>
        /// An exception is required only for the Exception category; other categories may still
        /// carry one, and that alone raises Severity to Error.
        /// </summary>
        public ServerReplicationIssue(ServerReplicationIssueType type, Exception exception = null)
        {
            if (type == ServerReplicationIssueType.Exception && exception is null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            _Type = type;
            _Exception = exception;
        }

        /// <summary>
        /// Leaves the category at the enum's default value and the exception null, so only the flag
        /// decides Severity and Format uses the default branch.
        /// </summary>
        public ServerReplicationIssue(bool isSolved)
        {
            _IsSolved = isSolved;
        }

        public bool Equals(ServerReplicationIssue other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Issues are equal when their type, solved flag and exception all match. Exception
            // equality is by reference unless a subclass overrides it.
            return _Type == other._Type && _IsSolved == other._IsSolved && Equals(_Exception, other._Exception);
        }

        public string ClaimResource => "http://brarebex.de/mailgateway/identity/resources/configuration";

        public Severity Severity
        {
            get
            {
                // Exceptions and an unreachable database are Error regardless of the flag;
                // otherwise, for example, isSolved true gives Information and false gives Warning.
                if (_Exception is not null || _Type == ServerReplicationIssueType.DatabaseNotAccessible)
                {
                    return Severity.Error;
                }

                return _IsSolved ? Severity.Information : Severity.Warning;
            }
        }

        public string Id => "ServerReplicationIssue";

        public void Format(FormatAction formatAction)
        {
            switch (_Type)
            {
                case ServerReplicationIssueType.Exception:
                    // The exception's message is passed as an argument to the resource format
                    // string.
                    formatAction(Resources.ServerReplicationIssue_Exception, _Exception.Message);
                    break;
                case ServerReplicationIssueType.DatabaseNotAccessible:
                    formatAction(Resources.ServerReplicationIssue_Format_DatabaseNotAccessible);
                    break;
                default:
                    formatAction(_IsSolved ? Resources.ServerReplicationIssue_Solved : Resources.ServerReplicationIssue_Warning);
                    break;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match keeps Equals symmetric if a subclass instance is compared with a
            // base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ServerReplicationIssue) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same three fields Equals compares. The unchecked block lets the
                // multiply wrap instead of throwing.
                return (((_IsSolved.GetHashCode() * 397) ^ (_Exception is not null ? _Exception.GetHashCode() : 0)) * 397) ^ _Type.GetHashCode();
            }
        }

        /// <summary>
        /// The fields are readonly so the hash cannot change while the issue sits in a hashed
        /// collection.
        /// </summary>
        private readonly bool _IsSolved;
        private readonly Exception _Exception;
        private readonly ServerReplicationIssueType _Type;
    }
}
