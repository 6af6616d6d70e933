/*
 * Holds small data records, most marked with SQLite attributes for table storage, plus an RSA
 * session object. InfoBase subclasses get creation and update time stamps through SetDateTime.
 * SSBSession generates an RSA key pair, puts its public key into a JSON body, and decrypts
 * base64url challenges with the private key. The full key pair can be exported and re-imported as
 * base64url-encoded key XML.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

#nullable disable

namespace CsCore
{
    public class ProxyInfo
    {
        public ProxyInfo()
        {
        }
        public string Uri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool ProxyAuthenticationSucceeded { get; set; }
        /// <summary>
        /// True only when both UserName and Password are null or empty; Uri is not considered.
        /// </summary>
        public bool Empty { get => string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password); }
        
        public bool UriEquals(string targetUri)
        {
            Uri uri = new Uri(Uri);
            Uri target  = new Uri(targetUri);
            return uri.Equals(target);
        }
    }
    public class InfoBase
    {
        public string CreatedUTC { get; set; }
        public string UpdatedUTC { get; set; }

        /// <summary>
        /// CreatedUTC is set only while still null, while UpdatedUTC is overwritten on every call;
        /// the "/" in the format is replaced by the current culture's date separator.
        /// </summary>
        public InfoBase SetDateTime()
        {
            if (CreatedUTC == null)
            {
                CreatedUTC = DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss");
            }

            UpdatedUTC = DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss");
            return this;
        }
    }

    public class VersionInfo
    {
        /// <summary>
        /// Defaults to 1, so instances created without setting ID all carry the same key.
        /// </summary>
        [SQLite.PrimaryKey,SQLite.AutoIncrement] public int ID { get; set; } = 1;
        public int Version { get; set; }
    }

    public class GeneralInfo
    {
        [SQLite.PrimaryKey,SQLite.AutoIncrement] public int ID { get; set; } = 1;
        public string UICulture { get; set; }
    }
    

    public class ApIdInfo : InfoBase
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement] public int ID { get; set; }
        /// <summary>
        /// Together with EmployeeId this forms the unique index "CompositeKey", allowing one row
        /// per tenant and employee pair.
        /// </summary>
        [SQLite.Indexed("CompositeKey", 1, Unique = true)] public string TenantCode { get; set; }
        [SQLite.Indexed("CompositeKey", 2, Unique = true)] public string EmployeeId { get; set; }
        public string ApId { get; set; }
        
        
    }
    public class SelectedCertInfo : InfoBase
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement] public int ID { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string Hash { get; set; }
        
        /// <summary>
        /// Reverses the hex encoding that FromCert applies to the certificate's hash.
        /// </summary>
        public byte[] GetHashBin()
        {
            return Util.HexStringToByte(Hash);
        }
        
        public SelectedCertInfo FromCert(X509Certificate2 cert)
        {
            this.Subject = cert.Subject;
            this.Issuer = cert.Issuer;
            this.Hash = Util.ByteToHexString(cert.GetCertHash());
            return this;
        }
    }

    class SSBSession : IDisposable
    {
        public static int KEY_SIZE = 2048;
        public RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(KEY_SIZE);
        public string ApId { get; set; }
        public string Nickname { get => Env.GetPCName(); }
        public string EmployeeId { get; set; }
        public string PublicKey { get => Base64url.Encode(rsaKey.ExportRSAPublicKey()); }

        public void Dispose()
        {
            rsaKey.Dispose();
        }
        /// <summary>
        /// The challenge is base64url ciphertext decrypted with OAEP padding, and the plaintext is
        /// returned base64url-encoded; null input or any decryption failure yields null, the
        /// failure also being logged.
        /// </summary>
        public string Decrypt(string challenge_base64)
        {
            if (challenge_base64 == null)
            {
                return null;
            }
            try
            {
                var encrypted_data = Base64url.Decode(challenge_base64);
                return Base64url.Encode(rsaKey.Decrypt(encrypted_data, true));
            }catch(Exception e)
            {
                Logger.Instance.WriteErrorLog(e.ToString());
                return null;
            }
        }
        public string ToSSBAddJson()
        {
            JObject jObject = new JObject { ["apid"] = ApId, ["nickname"] = Nickname, ["publicKey"] = PublicKey };
            return jObject.ToString();
        }
        /// <summary>
        /// ToXmlString(true) includes the private key parameters; ImportRSAKey replaces the current
        /// key with such an export.
        /// </summary>
        public string ExportRSAKey()
        {
            return Base64url.Encode(Encoding.UTF8.GetBytes(rsaKey.ToXmlString(true)));
        }
        public void ImportRSAKey(string data)
        {
            rsaKey.FromXmlString(Encoding.UTF8.GetString(Base64url.Decode(data)));
        }

    }
}
