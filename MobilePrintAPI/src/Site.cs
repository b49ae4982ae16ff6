/*
 * Describes a physical site by name, up to three street address lines, city, state or province,
 * postal code, country, optional GPS coordinates and a description.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{

    [DataContract]
    public class Site
    {
        /// <summary>
        /// Every member shares Order = 1, so the data contract serializer falls back to
        /// alphabetical order among them, for example City before Country before Description.
        /// </summary>
        [DataMember(Name = "Name", Order = 1)]
        public string Name { get; set; }
        [DataMember(Name = "StreetAddress1", Order = 1)]
        public string StreetAddress1 { get; set; }
        [DataMember(Name = "StreetAddress2", Order = 1)]
        public string StreetAddress2 { get; set; }
        [DataMember(Name = "StreetAddress3", Order = 1)]
        public string StreetAddress3 { get; set; }
        [DataMember(Name = "City", Order = 1)]
        public string City { get; set; }
        [DataMember(Name = "StateProvince", Order = 1)]
        public string StateProvince { get; set; }
        [DataMember(Name = "PostalCode", Order = 1)]
        public string PostalCode { get; set; }
        [DataMember(Name = "Country", Order = 1)]
        public string Country { get; set; }
        /// <summary>
        /// Nullable so that a site without coordinates carries null rather than 0.0, which would be
        /// a real position.
        /// </summary>
        [DataMember(Name = "GPSLatitude", Order = 1)]
        public double? GPSLatitude { get; set; }
        [DataMember(Name = "GPSLongitude", Order = 1)]
        public double? GPSLongitude { get; set; }
        [DataMember(Name = "Description", Order = 1)]
        public string Description { get; set; }
    }
}
