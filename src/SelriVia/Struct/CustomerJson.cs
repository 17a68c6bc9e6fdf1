/*
 * Defines data-contract classes for a customer record: CustomerJson embeds one AddressJson for its
 * invoice address and a list of CustomercontactJson contact names. A data contract serializer maps
 * them to and from text, and each property's own name, with its casing, is used as the member
 * name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelriVia.Struct
{
    /// <summary>
    /// No DataMember sets a Name, so renaming any property here changes the serialized member name
    /// and breaks matching with existing data.
    /// </summary>
    [DataContract]
    public class CustomerJson
    {
        [DataMember]
        public int id { get; set; }
        [DataMember]
        public int company { get; set; }
        [DataMember]
        public string reference { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string registrationNumber { get; set; }
        /// <summary>
        /// If this member is absent from the input, the property stays null after deserialization,
        /// so check it before reading address fields.
        /// </summary>
        [DataMember]
        public AddressJson invoiceAddressObject { get; set; }
        [DataMember]
        public string phone0 { get; set; }
        [DataMember]
        public string phone1 { get; set; }
        [DataMember]
        public string email { get; set; }
        [DataMember]
        public string vatNumber { get; set; }
        [DataMember]
        public string note { get; set; }
        /// <summary>
        /// For the int and bool members, absent input leaves 0 or false, which cannot be told apart
        /// from an explicit 0 or false.
        /// </summary>
        [DataMember]
        public int paymentTerms { get; set; }
        [DataMember]
        public bool reversedVat { get; set; }
        [DataMember]
        public bool active { get; set; }
        [DataMember]
        public int type { get; set; }
        [DataMember]
        public string insightCode { get; set; }
        /// <summary>
        /// Like the address, the list stays null, not empty, when the input has no contact list.
        /// </summary>
        [DataMember]
        public List<CustomercontactJson> contactList { get; set; }
    }

    [DataContract]
    public class AddressJson
    {
        [DataMember]
        public string address { get; set; }
        [DataMember]
        public string zip { get; set; }
        [DataMember]
        public string city { get; set; }
        /// <summary>
        /// country is numeric, unlike the other text fields in the address.
        /// </summary>
        [DataMember]
        public int country { get; set; }
    }

    [DataContract]
    public class CustomercontactJson
    {
        [DataMember]
        public string firstName { get; set; }
        [DataMember]
        public string lastName { get; set; }
    }
}
