/*
 * Data-contract wrapper for a list of vendor records, each holding a numeric id plus bankgiro and
 * plusgiro strings.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace SelriVia.Struct
{
    [DataContract]
    public class VendorListJson
    {
        [DataMember]
        public List<VendorList> vendorList { get; set; }
    }

    public class VendorList
    {
        public Int32 id { get; set; }
        public String bankgiro { get; set; }
        public String plusgiro { get; set; }
    }
}
