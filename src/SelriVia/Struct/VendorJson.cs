/*
 * Defines a data contract for a vendor record whose property names, with their casing, are the
 * serialized member names. Its address fields are flat rather than nested, and its zip is an
 * Int32, whereas AddressJson in CustomerJson keeps zip as a string.
 */
using System;
using System.Runtime.Serialization;

namespace SelriVia.Struct
{
    [DataContract]
    public class VendorJson
    {
        [DataMember]
        public Int32 id { get; set; }
        [DataMember]
        public Int32 company { get; set; }
        [DataMember]
        public String name { get; set; }
        [DataMember]
        public String number { get; set; }
        [DataMember]
        public String registrationNumber { get; set; }
        [DataMember]
        public String bankgiro { get; set; }
        [DataMember]
        public String plusgiro { get; set; }
        [DataMember]
        public String address { get; set; }
        /// <summary>
        /// Because zip is an Int32, the input must carry a number here, and a leading zero does not
        /// survive a round trip.
        /// </summary>
        [DataMember]
        public Int32 zip { get; set; }
        [DataMember]
        public String city { get; set; }
        [DataMember]
        public Int32 country { get; set; }
        [DataMember]
        public String phone0 { get; set; }
        [DataMember]
        public String phone1 { get; set; }
        [DataMember]
        public String email { get; set; }
        [DataMember]
        public String note { get; set; }
        /// <summary>
        /// When paymentTerms or active is absent from the input, it is left as 0 or false.
        /// </summary>
        [DataMember]
        public Int32 paymentTerms { get; set; }
        [DataMember]
        public Boolean active { get; set; }
    }
}
