using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brarebex;
using Brarebex.EvdaDor.LevelOfTrust;
using StackExchange.Redis;
using Xunit;

namespace Security.Tests.LevelOfTrust
{
    /// <summary>
    /// Trust entries stored in and read back from a local redis-server.
    /// </summary>
    public class RedisTrustEntryTests : IClassFixture<RedisFixture>
    {
        private readonly RedisFixture _Redis;

        public RedisTrustEntryTests(RedisFixture redis)
        {
            _Redis = redis;
        }

        [Fact]
        public async Task SavedEntryIsReadBackDecayedWithItsKeyExpiry()
        {
            var validFrom = Time.UtcNow().AddDays(-2);
            var entry = RedisTrustEntry.New(0x1f2e, _Redis, validFrom, points: 150, gravity: 1);
            Assert.True(entry.IsNewEntry);
            await entry.SaveAsync(CancellationToken.None);

            var read = await RedisTrustEntry.GetAsync(0x1f2e, _Redis);

            Assert.False(read.IsNewEntry);
            Assert.Equal(1, read.Gravity);
            Assert.Equal(validFrom.Ticks, read.ValidFrom.Ticks);
            // Clamped to 100, then two days at a factor of 0.9.
            Assert.Equal(81, read.TrustLevel);
            var ttl = await _Redis.GetConnection().KeyTimeToLiveAsync("HT1f2e");
            // The raw 100 needs 21 whole days at 0.9 to fall to 10.
            Assert.True(ttl > TimeSpan.FromDays(20.9) && ttl <= TimeSpan.FromDays(21));
        }

        [Fact]
        public async Task MissingKeysReadAsNewEntries()
        {
            RedisTrustEntry.New(0xabc, _Redis, Time.UtcNow(), points: -40, gravity: 0).DangerousSave();
            await _Redis.GetConnection().PingAsync();

            var single = await RedisTrustEntry.GetAsync(0xdead, _Redis);
            Assert.True(single.IsNewEntry);
            Assert.Equal(0, single.TrustLevel);

            // A missing key reads as an empty hash, not null, so the batch read keeps it as a new entry.
            var batch = (await RedisTrustEntry.GetAsync(new long[] { 0xabc, 0xdead }, _Redis)).ToList();
            Assert.Equal(new long[] { 0xabc, 0xdead }, batch.Select(e => e.Name));
            Assert.Equal(-40, batch[0].TrustLevel);
            Assert.True(batch[1].IsNewEntry);
            // Gravity 0 never decays, so the key does not expire.
            Assert.Null(await _Redis.GetConnection().KeyTimeToLiveAsync("HTabc"));
        }

        [Fact]
        public void GetHashParsesHexAfterThePrefix()
        {
            Assert.Equal(255, RedisTrustEntry.GetHash((RedisKey)"HTff"));
            Assert.Throws<ArgumentException>(() => RedisTrustEntry.GetHash((RedisKey)"XYff"));
        }
    }
}
