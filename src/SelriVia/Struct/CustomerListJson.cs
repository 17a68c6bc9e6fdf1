/*
 * Data-contract shape for reading a list response whose entries carry an integer id and a
 * reference string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelriVia.Struct
{
    [DataContract]
    public class CustomerListJson
    {
        [DataMember]
        public List<CustomerList> customerList { get; set; }
    }

    public class CustomerList
    {
        public int id { get; set; }
        public string reference { get; set; }
    }
}
