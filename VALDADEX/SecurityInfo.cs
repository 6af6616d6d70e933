/*
 * Nested data contracts model a security-state payload: visibleSecurityState holds a securityState
 * string and a certificate state with certificate strings and a network error. Each class
 * implements IExtensibleDataObject, so data-contract serializers keep undeclared members for a
 * round trip.
 */
using System.Runtime.Serialization;

namespace VALDADEX
{
    [DataContract]
    public class SecurityInfo : IExtensibleDataObject
    {
        /// <summary>
        /// The explicit DataMember names fix the serialized keys, so renaming a property does not
        /// change the wire format.
        /// </summary>
        [DataMember(Name = "visibleSecurityState")]
        public VisibleSecurityState visibleSecurityState { get; set; }
        /// <summary>
        /// ExtensionData has no DataMember, and the serializer fills it with any incoming members
        /// this class does not declare.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataContract]
        public class VisibleSecurityState : IExtensibleDataObject
        {
            [DataMember(Name = "securityState")]
            public string securityState { get; set; }
            [DataMember(Name = "certificateSecurityState")]
            public CertificateSecurityState certificateSecurityState { get; set; }
            public ExtensionDataObject ExtensionData { get; set; }
        }

        [DataContract]
        public class CertificateSecurityState : IExtensibleDataObject
        {
            [DataMember(Name = "certificate")]
            public string[] certificate { get; set; }
            [DataMember(Name = "certificateNetworkError")]
            public string certificateNetworkError { get; set; }
            public ExtensionDataObject ExtensionData { get; set; }
        }
    }


}
