/*
 * Deserializes RemoteConfiguration from JSON and checks its sections. The first object sets values
 * outside their bounds, and each should be clamped to its limit. The second gives every section
 * empty, so each field should take its default. A section missing from the JSON altogether should
 * stay null.
 */
using JalvaRo.Configuration;
using Newtonsoft.Json;
using Xunit;

namespace JalvaRo.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SectionsClampToTheirBoundsAndDefaultWhenAbsent()
        {
            // Each value is past a limit: refresh 1 rises to 60, batch size 99999 falls to 5000,
            // batch sleep 1 rises to 1000 and threshold 5 to 10.
            RemoteConfiguration clamped = JsonConvert.DeserializeObject<RemoteConfiguration>(@"{
                ""client"": { ""remoteRefresh"": 1, ""enabled"": false },
                ""batch"": { ""size"": 99999, ""sleep"": 1, ""threshold"": 5, ""enabled"": false },
                ""connection"": { ""retryMin"": 50, ""retryMax"": 99999999, ""retryFactor"": 200, ""maxRequestSizeBytes"": 1 },
                ""engagement"": { ""sleep"": 99999, ""backlogThreshold"": 0, ""enabled"": false },
                ""serverLog"": { ""enabled"": false } }");
            Assert.Equal(60, clamped.Client.Refresh);
            Assert.False(clamped.Client.Enabled);
            Assert.Equal(5000, clamped.Batch.Size);
            Assert.Equal(1000, clamped.Batch.Sleep);
            Assert.Equal(10, clamped.Batch.Threshold);
            Assert.False(clamped.Batch.Enabled);
            // Connection values: retryMin 50 rises to 100, retryMax drops to 3600000, factor 200
            // to 16, and a request size of 1 rises to 1024 bytes.
            Assert.Equal(100, clamped.Connection.RetryMin);
            Assert.Equal(3600000, clamped.Connection.RetryMax);
            Assert.Equal(16, clamped.Connection.RetryFactor);
            Assert.Equal(1024, clamped.Connection.MaxRequestSizeBytes);
            // The engagement key "sleep" feeds SleepMilliSec: 99999 is cut to 5000, and a backlog
            // threshold of 0 is raised to 1.
            Assert.Equal(5000, clamped.Engagement.SleepMilliSec);
            Assert.Equal(1, clamped.Engagement.BacklogThreshold);
            Assert.False(clamped.Engagement.Enabled);
            Assert.False(clamped.ServerLog.Enabled);

            // Empty section objects give every field its default, such as a 600 refresh and a
            // retry range of 1000 to 1800000.
            RemoteConfiguration defaults = JsonConvert.DeserializeObject<RemoteConfiguration>(
                @"{ ""client"": {}, ""batch"": {}, ""connection"": {}, ""engagement"": {}, ""serverLog"": {} }");
            Assert.Equal(600, defaults.Client.Refresh);
            Assert.True(defaults.Client.Enabled);
            Assert.Equal(1000, defaults.Batch.Size);
            Assert.Equal(3000, defaults.Batch.Sleep);
            Assert.Equal(20, defaults.Batch.Threshold);
            Assert.True(defaults.Batch.Enabled);
            Assert.Equal(1000, defaults.Connection.RetryMin);
            Assert.Equal(1800000, defaults.Connection.RetryMax);
            Assert.Equal(2, defaults.Connection.RetryFactor);
            Assert.Equal(1000000, defaults.Connection.MaxRequestSizeBytes);
            Assert.Equal(500, defaults.Engagement.SleepMilliSec);
            Assert.Equal(5, defaults.Engagement.BacklogThreshold);
            Assert.True(defaults.Engagement.Enabled);
            Assert.True(defaults.ServerLog.Enabled);
            // An absent section stays null rather than being filled with defaults, so code reading
            // Batch must handle null.
            Assert.Null(JsonConvert.DeserializeObject<RemoteConfiguration>("{}").Batch);
        }
    }
}
