/*
 * Loads, scores and saves per-hash trust entries kept as Redis hashes with the fields V (raw
 * level), G (gravity) and VF (ValidFrom ticks). Entries come from the GetAsync overloads or from
 * New, and the private constructor treats a read with fewer than three fields as a new entry
 * starting now. Reading TrustLevel returns a value that LevelOfTrustHelper computes from the
 * level, gravity and ValidFrom; writing it clamps the level and restarts ValidFrom. SaveAsync and
 * DangerousSave share one transaction that writes the fields and, when the level is high enough,
 * sets an expiry that depends on gravity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;

using Brarebex.EvdaDor.Data;
using StackExchange.Redis;

namespace Brarebex.EvdaDor.LevelOfTrust
{
    public class RedisTrustEntry : ITrustEntry<long>
    {
        public const string KeyPrefix = "HT";
        /// <summary>
        /// Computed level needed before a key expiry is set; it is also the numerator of the
        /// day-count formula.
        /// </summary>
        private const double ExpirationThreshold = 10;
        private static readonly Random Random = new Random();

        private readonly IRedisService _RedisService;
        /// <summary>
        /// Raw clamped level stored in field V; the TrustLevel getter returns a value derived from
        /// it, not this number.
        /// </summary>
        private int _TrustLevel;

        /// <summary>
        /// Formats the hash as lowercase hex, so 255 becomes "HTff" and -1 becomes
        /// "HTffffffffffffffff".
        /// </summary>
        private static RedisKey GetRedisKey(long hash)
        {
            return KeyPrefix + hash.ToString("x");
        }

        /// <summary>
        /// Parses the text after the prefix as base 16, so "HTffffffffffffffff" gives back -1.
        /// </summary>
        public static long GetHash(RedisKey key)
        {
            var keyAsString = key.ToString();

            if (!keyAsString.StartsWith(KeyPrefix))
            {
                throw new ArgumentException($"Key {key} does not start with prefix {KeyPrefix}", nameof(key));
            }

            return Convert.ToInt64(keyAsString.Substring(KeyPrefix.Length), 16);
        }

        /// <summary>
        /// Every read is started before any is awaited, so the lookups run concurrently, each with
        /// retries; a missing key comes back as an empty array and yields an entry flagged
        /// IsNewEntry.
        /// </summary>
        public static async Task<IEnumerable<RedisTrustEntry>> GetAsync(IEnumerable<long> queries, IRedisService connection)
        {
            var databaseAsync = connection.GetConnection();
            var values = (await queries.Select(e => new
            {
                Hash = e,
                Query = GetAllValuesFromRedis(databaseAsync, e)
            }).WhenAll(e => e.Query)).NotNull(e => e.Query.Result);

            return values.Select(e => new RedisTrustEntry(e.Hash, e.Query.Result, connection));
        }

        /// <summary>
        /// With the default maxRetries of 3 there are at most four attempts, separated by random
        /// waits of 50 to 199 ms; the token only shortens the wait.
        /// </summary>
        private static async Task<T> RetryAsync<T>(Func<Task<T>> action, int maxRetries = 3, CancellationToken? cancellationToken = default)
        {
            int retryCount = maxRetries;

            while (true)
            {
                bool requiresRetry = false;

                try
                {
                    return await action();
                }
                catch (RedisConnectionException)
                {
                    if (retryCount == 0)
                    {
                        throw;
                    }

                    requiresRetry = true;
                }
                catch (Exception)
                {
                    if (retryCount <= 0)
                    {
                        throw;
                    }

                    requiresRetry = true;
                }

                if (requiresRetry)
                {
                    retryCount--;

                    int waitTime = Random.Next(50, 200);
                    await Task.Delay(waitTime, cancellationToken ?? CancellationToken.None);
                }
            }
        }

        private static Task<HashEntry[]> GetAllValuesFromRedis(IDatabaseAsync db, long hash)
        {
            return RetryAsync(() => db.HashGetAllAsync(GetRedisKey(hash)));
        }

        public static Task<ITrustEntry<long>> GetAsync(long hash, IRedisService connection)
        {
            return connection.GetConnection().HashGetAllAsync(GetRedisKey(hash)).ContinueWith(t =>
            {
                if (t.Result != null)
                {
                    return (ITrustEntry<long>)new RedisTrustEntry(hash, t.Result, connection);
                }

                return new RedisTrustEntry(hash, null, connection);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// The TrustLevel setter stamps ValidFrom with the current time, so ValidFrom must be
        /// assigned after it to keep the caller's value.
        /// </summary>
        public static ITrustEntry<long> New(long hash, IRedisService connection, DateTime validFrom, int points = 0, int gravity = 1)
        {
            return new RedisTrustEntry(hash, null, connection)
            {
                TrustLevel = points,
                Gravity = gravity,
                ValidFrom = validFrom,
            };
        }

        private RedisTrustEntry(long hash, IReadOnlyCollection<HashEntry> values, IRedisService redisService)
        {
            _RedisService = redisService;
            Name = hash;

            // Unknown field names are skipped, and known fields that are missing keep their
            // defaults.
            if (values != null && values.Count >= 3)
            {
                foreach (var hashEntry in values)
                {
                    switch ((string)hashEntry.Name)
                    {
                        case "V":
                            _TrustLevel = (int)hashEntry.Value;
                            break;
                        case "G":
                            Gravity = (int)hashEntry.Value;
                            break;
                        case "VF":
                            ValidFrom = new DateTime((long)hashEntry.Value);
                            break;
                    }
                }
            }
            else
            {
                IsNewEntry = true;
                ValidFrom = Time.UtcNow();
            }
        }

        public int TrustLevel
        {
            get => LevelOfTrustHelper.CalculateTrustLevel(_TrustLevel, Gravity, ValidFrom);
            set
            {
                // Clamps to -100..100, so 150 becomes 100, and restarts ValidFrom so the getter's
                // time-based calculation starts over.
                _TrustLevel = LimitTrustLevel(value);

                ValidFrom = Time.UtcNow();
            }
        }

        private static int LimitTrustLevel(int trustLevel)
        {
            return Math.Min(100, Math.Max(-100, trustLevel));
        }

        /// <summary>
        /// Determines the strength and heaviness of the action. 0 is the minimum, 1 is the default and higher gravities multiply the outcome of the action.
        /// Redis: Property is stored inside HMap -> [key, subkey("G"), value]
        /// </summary>
        public int Gravity { get; set; }

        /// <summary>
        /// Determines the prior trust level while adding.
        /// Redis: Property is stored inside HMap -> [key, subkey("VF"), value]
        /// </summary>
        public DateTime ValidFrom { get; set; }

        /// <summary>
        /// Hash of the element
        /// </summary>
        public long Name { get; }

        /// <summary>
        /// Used to identify if the element is new inside the redis cluster.
        /// </summary>
        public bool IsNewEntry { get; }

        public async Task SaveAsync(CancellationToken cancellationToken)
        {
            var transaction = GetSaveTransaction();
            await transaction.ExecuteAsync();
        }

        private ITransaction GetSaveTransaction()
        {
            var database = _RedisService.GetConnection();
            var key = GetRedisKey(Name);
            var transaction = database.CreateTransaction();
            // Queued commands run only when the transaction executes, so these tasks are discarded
            // and the outcome is seen through Execute or ExecuteAsync.
            _ = transaction.HashSetAsync(key, GetHashValues());

            var expiration = GetKeyExpiration();
            if (expiration.HasValue)
            {
                _ = transaction.KeyExpireAsync(key, expiration);
            }

            return transaction;
        }

        private TimeSpan? GetKeyExpiration()
        {
            // The gate uses the computed TrustLevel, while the formula uses the raw stored level;
            // zero gravity or a computed level under 10 means no expiry.
            if (Gravity != 0 && TrustLevel >= ExpirationThreshold)
            {
                // For a stored level of 50 and gravity 1 this is floor(log base 0.9 of 0.2) =
                // floor(15.27) = 15 days; gravity 2 gives floor(7.21) = 7 days.
                return TimeSpan.FromDays(Math.Floor(Math.Log(ExpirationThreshold / _TrustLevel, 1 - 0.1 * Gravity)));
            }

            return null;
        }

        private HashEntry[] GetHashValues()
        {
            return new[]
            {
                new HashEntry("V", _TrustLevel),
                new HashEntry("G", Gravity),
                new HashEntry("VF", ValidFrom.Ticks),
            };
        }

        public void DangerousSave()
        {
            var transaction = GetSaveTransaction();
            // FireAndForget returns without waiting for a reply, so failures never reach the
            // caller.
            transaction.Execute(CommandFlags.FireAndForget);
        }
    }
}
