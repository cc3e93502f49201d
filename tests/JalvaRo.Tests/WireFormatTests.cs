/*
 * Serializes a User and a Track with Newtonsoft.Json and checks the property names the service
 * expects. It also checks that unset properties are left out of the JSON and that SignUpDate reads
 * back unchanged.
 */
using JalvaRo.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Xunit;

namespace JalvaRo.Tests
{
    public class WireFormatTests
    {
        [Fact]
        public void UserAndTrackUseTheServiceNames()
        {
            User user = new User("u-1")
            {
                Email = "a@b.c",
                SignUpDate = new DateTime(2026, 3, 4, 5, 6, 7, 89, DateTimeKind.Utc),
                CustomAttributes = new Dictionary<string, object> { { "plan", "pro" } }
            };
            JObject userJson = JObject.Parse(JsonConvert.SerializeObject(user));
            Assert.Equal("u-1", (string)userJson["ide"]);
            Assert.Equal("a@b.c", (string)userJson["usem"]);
            // The date is written in UTC with milliseconds and a trailing Z;
            // ToString(Formatting.None) returns the quoted JSON token, and Trim strips the quotes.
            Assert.Equal("2026-03-04T05:06:07.089Z", userJson["signUpDate"].ToString(Formatting.None).Trim('"'));
            Assert.Equal("pro", (string)userJson["customAttributes"]["plan"]);
            // Unset properties are left out rather than written as null.
            Assert.Null(userJson["firstName"]);
            Assert.Null(userJson["firstVisitDate"]);
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7, 89, DateTimeKind.Utc),
                         JsonConvert.DeserializeObject<User>(userJson.ToString()).SignUpDate);

            // The event name and properties go under "payload", and the type is "custom".
            Track track = new Track("v-1", "opened", new Dictionary<string, object> { { "count", 3 } });
            track.SessionId = "s-1";
            JObject trackJson = JObject.Parse(JsonConvert.SerializeObject(track));
            Assert.Equal("custom", (string)trackJson["type"]);
            Assert.Equal("v-1", (string)trackJson["visitorId"]);
            Assert.Equal("s-1", (string)trackJson["sessionId"]);
            Assert.Equal("opened", (string)trackJson["payload"]["customEventName"]);
            Assert.Equal(3, (int)trackJson["payload"]["customEventProperties"]["count"]);
            // Unset fields such as osInfo are left out, and the name appears only as
            // customEventName, never as eventName.
            Assert.Null(trackJson["osInfo"]);
            Assert.Null(trackJson["eventName"]);
        }
    }
}
