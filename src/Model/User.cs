/*
 * Profile of an identified user, serialized under the JSON key given on each property with null
 * properties left out, so only fields that were set are sent. The id is fixed by the constructor.
 * Every other field is optional and settable; the two dates go through a custom converter, and
 * free-form values go in CustomAttributes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalvaRo.Model
{
    /// <summary>
    /// User Model
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class User
    {
        /// <summary>
        /// Serialized under "usem" rather than its property name.
        /// </summary>
        [JsonProperty(PropertyName = "usem")]
        public string Email { get; set; }
        /// <summary>
        /// Private setter: only the constructor, or the JSON reader through the JsonProperty
        /// attribute, can assign it. It is written under "ide".
        /// </summary>
        [JsonProperty(PropertyName = "ide")]
        public string ClientUserId { get; private set; }
        [JsonProperty(PropertyName = "userHash")]
        public string UserHash { get; set; }
        [JsonProperty(PropertyName = "gender")]
        public string Gender { get; set; }
        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }
        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }
        /// <summary>
        /// Both date fields use DateTimeConverter and are left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "signUpDate"), JsonConverter(typeof(DateTimeConverter))]
        public DateTime? SignUpDate { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "role")]
        public string Role { get; set; }
        /// <summary>
        /// Nullable numbers such as Score, Latitude and Longitude are omitted when unset rather
        /// than written as zero.
        /// </summary>
        [JsonProperty(PropertyName = "score")]
        public int? Score { get; set; }
        [JsonProperty(PropertyName = "subscriptionId")]
        public string SubscriptionId { get; set; }
        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
        [JsonProperty(PropertyName = "countryCode")]
        public string CountryCode { get; set; }
        [JsonProperty(PropertyName = "countryName")]
        public string CountryName { get; set; }
        [JsonProperty(PropertyName = "stateCode")]
        public string StateCode { get; set; }
        [JsonProperty(PropertyName = "stateName")]
        public string StateName { get; set; }
        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }
        [JsonProperty(PropertyName = "street")]
        public string Street { get; set; }
        [JsonProperty(PropertyName = "continent")]
        public string Continent { get; set; }
        [JsonProperty(PropertyName = "postalCode")]
        public string PostalCode { get; set; }
        [JsonProperty(PropertyName = "regionName")]
        public string RegionName { get; set; }
        [JsonProperty(PropertyName = "timeZone")]
        public string TimeZone { get; set; }
        [JsonProperty(PropertyName = "latitude")]
        public double? Latitude { get; set; }
        [JsonProperty(PropertyName = "longitude")]
        public double? Longitude { get; set; }
        [JsonProperty(PropertyName = "organization")]
        public string Organization { get; set; }
        /// <summary>
        /// Employee count and revenue are strings and are sent as given, unlike the numeric
        /// OrganizationSicCode and OrganizationDuns below.
        /// </summary>
        [JsonProperty(PropertyName = "organizationEmployees")]
        public string OrganizationEmployees { get; set; }
        [JsonProperty(PropertyName = "organizationRevenue")]
        public string OrganizationRevenue { get; set; }
        [JsonProperty(PropertyName = "organizationIndustry")]
        public string OrganizationIndustry { get; set; }
        [JsonProperty(PropertyName = "organizationSicCode")]
        public int? OrganizationSicCode { get; set; }
        [JsonProperty(PropertyName = "organizationDuns")]
        public long? OrganizationDuns { get; set; }
        /// <summary>
        /// Code outside the assembly cannot set this internal property, yet it is still serialized
        /// because of its JsonProperty attribute.
        /// </summary>
        [JsonProperty(PropertyName = "accountId")]
        internal string AccountId { get; set; }
        [JsonProperty(PropertyName = "firstVisitDate"), JsonConverter(typeof(DateTimeConverter))]
        public DateTime? FirstVisitDate { get; set; }
        [JsonProperty(PropertyName = "sfdcContactId")]
        public string SfdcContactId { get; set; }
        /// <summary>
        /// Free-form key/value pairs, serialized as a nested JSON object. A null dictionary leaves
        /// the key out entirely.
        /// </summary>
        [JsonProperty(PropertyName = "customAttributes")]
        public IDictionary<string, object> CustomAttributes { get; set; }

        /// <summary>
        /// Nothing here checks the id. A null id is omitted from the JSON like any other null.
        /// </summary>
        public User(string id)
        {
            this.ClientUserId = id;
        }
    }
}
