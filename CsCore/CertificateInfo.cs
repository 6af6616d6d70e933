namespace CsCore
{
    /// <summary>The client certificate the user signed in with.</summary>
    public class CertificateInfo
    {
        public string SubjectCN { get; set; }
        public string SerialNumber { get; set; }
        public DateTime NotAfter { get; set; }
    }
}
