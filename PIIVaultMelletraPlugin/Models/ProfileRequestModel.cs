/*
 * JSON shapes for a profile submission request, with field names set by JsonPropertyName. A
 * request carries an id and an array of profiles. Each profile holds core person or organisation
 * fields, plus lists of emails, phones, addresses, keys and alternate names. Every entry in those
 * lists has its own creation time.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PIIVaultMelletraPlugin.Models
{
    internal class ProfileRequestModel
    {
        public class ProfilesRequest
        {
            [JsonPropertyName("sunderId")]
            public string SunderId { get; set; }
            [JsonPropertyName("profiles")]
            public Profile[] Profiles { get; set; }
        }

        public class Profile
        {
            [JsonPropertyName("sourceSystemName")]
            public string SourceSystemName { get; set; } = "Default";

            [JsonPropertyName("subSourceSystemName")]
            public string SubSourceSystemName { get; set; } = "Default";

            /// <summary>
            /// The response model's Datum carries a field of the same name.
            /// </summary>
            [JsonPropertyName("sourceSystemKey")]
            public string SourceSystemKey { get; set; }

            [JsonPropertyName("firstName")]
            public string FirstName { get; set; }

            [JsonPropertyName("middleName")]
            public string MiddleName { get; set; }

            [JsonPropertyName("lastName")]
            public string LastName { get; set; }

            [JsonPropertyName("orgName")]
            public string OrgName { get; set; }

            /// <summary>
            /// A non-nullable DateTime, so a profile with no birth date set still sends one,
            /// DateTime.MinValue.
            /// </summary>
            [JsonPropertyName("dateOfBirth")]
            public DateTime DateOfBirth { get; set; }

            [JsonPropertyName("gender")]
            public string Gender { get; set; }

            /// <summary>
            /// An int rather than a bool, so it is written as a number.
            /// </summary>
            [JsonPropertyName("isForgotten")]
            public int IsForgotten { get; set; }

            /// <summary>
            /// With default serializer options, a list left null is written as JSON null, not as an
            /// empty array.
            /// </summary>
            [JsonPropertyName("emails")]
            public List<Email> Emails { get; set; }

            [JsonPropertyName("phones")]
            public List<Phone> Phones { get; set; }

            [JsonPropertyName("addresses")]
            public List<Address> Addresses { get; set; }

            [JsonPropertyName("keys")]
            public List<Key> Keys { get; set; }

            [JsonPropertyName("names")]
            public List<Name> Names { get; set; }

            /// <summary>
            /// The response model's Datum also carries an index, there nullable.
            /// </summary>
            [JsonPropertyName("index")]
            public int Index { get; set; }
        }

        public class Email
        {
            [JsonPropertyName("emailType")]
            public string EmailType { get; set; }

            [JsonPropertyName("emailAddress")]
            public string EmailAddress { get; set; }

            /// <summary>
            /// CreatedAt on each list entry is non-nullable too, so an unset one is written as
            /// DateTime.MinValue.
            /// </summary>
            [JsonPropertyName("createdAt")]
            public DateTime CreatedAt { get; set; }
        }

        public class Phone
        {
            [JsonPropertyName("phoneType")]
            public string PhoneType { get; set; }

            [JsonPropertyName("phoneOwner")]
            public string PhoneOwner { get; set; }

            [JsonPropertyName("phoneNumber")]
            public string PhoneNumber { get; set; }

            [JsonPropertyName("createdAt")]
            public DateTime CreatedAt { get; set; }
        }

        public class Address
        {
            [JsonPropertyName("addressType")]
            public string AddressType { get; set; }

            [JsonPropertyName("streetAddress1")]
            public string StreetAddress1 { get; set; }

            [JsonPropertyName("streetAddress2")]
            public string StreetAddress2 { get; set; }

            [JsonPropertyName("streetAddress3")]
            public string StreetAddress3 { get; set; }

            [JsonPropertyName("streetAddress4")]
            public string StreetAddress4 { get; set; }

            [JsonPropertyName("city")]
            public string City { get; set; }

            [JsonPropertyName("stateCode")]
            public string StateCode { get; set; }

            [JsonPropertyName("postalCode")]
            public string PostalCode { get; set; }

            [JsonPropertyName("county")]
            public string County { get; set; }

            [JsonPropertyName("country")]
            public string Country { get; set; }

            [JsonPropertyName("createdAt")]
            public DateTime CreatedAt { get; set; }
        }

        /// <summary>
        /// Free-form type and value pairs attached to the profile.
        /// </summary>
        public class Key
        {
            [JsonPropertyName("keyType")]
            public string KeyType { get; set; }

            [JsonPropertyName("keyValue")]
            public string KeyValue { get; set; }

            [JsonPropertyName("createdAt")]
            public DateTime CreatedAt { get; set; }
        }

        /// <summary>
        /// Alternate names, kept apart from the profile's own first, middle and last name fields.
        /// </summary>
        public class Name
        {
            [JsonPropertyName("firstName")]
            public string FirstName { get; set; }

            [JsonPropertyName("middleName")]
            public string MiddleName { get; set; }

            [JsonPropertyName("lastName")]
            public string LastName { get; set; }

            [JsonPropertyName("createdAt")]
            public DateTime CreatedAt { get; set; }
        }
    }
}
