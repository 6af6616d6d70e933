/*
 * Checks the RSA key that SSBSession holds. Its public key is published in base64url PKCS#1 form
 * and carried in the registration JSON. Challenges encrypted with that key are answered by
 * Decrypt. An exported key, once imported into another session, makes it answer the same
 * challenges. A last test checks that SelectedCertInfo keeps a certificate's subject and SHA-1
 * thumbprint.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CsCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.CsCore;

public class SSBSessionTests
{
    [Fact]
    public void ToSSBAddJson_CarriesApIdNicknameAndPublicKey()
    {
        using var session = new SSBSession { ApId = "AP1" };
        var json = JObject.Parse(session.ToSSBAddJson());

        Assert.Equal("AP1", (string)json["apid"]);
        Assert.Equal(Environment.MachineName, (string)json["nickname"]);
        using var rsa = RSA.Create();
        // publicKey is a base64url PKCS#1 RSAPublicKey, and the session's key must be 2048 bits.
        rsa.ImportRSAPublicKey(Base64url.Decode((string)json["publicKey"]), out _);
        Assert.Equal(2048, rsa.KeySize);
    }

    [Fact]
    public void Decrypt_AnswersAChallengeEncryptedWithItsPublicKey()
    {
        using var session = new SSBSession();
        var secret = new byte[] { 1, 2, 3, 250, 251 };
        using var rsa = RSA.Create();
        rsa.ImportRSAPublicKey(Base64url.Decode(session.PublicKey), out _);
        // A challenge is the secret encrypted with OAEP-SHA1 and then base64url-encoded.
        var challenge = Base64url.Encode(rsa.Encrypt(secret, RSAEncryptionPadding.OaepSHA1));

        // The answer is the base64url of the decrypted bytes. Input that is not a challenge, and
        // null, give null rather than an exception.
        Assert.Equal(Base64url.Encode(secret), session.Decrypt(challenge));
        Assert.Null(session.Decrypt("not-a-challenge"));
        Assert.Null(session.Decrypt(null));
    }

    [Fact]
    public void ExportedKey_IsImportedByAnotherSession()
    {
        using var first = new SSBSession();
        using var second = new SSBSession();
        // After the import, both sessions hold the same key pair, so the second session decrypts
        // what was encrypted for the first.
        second.ImportRSAKey(first.ExportRSAKey());

        Assert.Equal(first.PublicKey, second.PublicKey);
        using var rsa = RSA.Create();
        rsa.ImportRSAPublicKey(Base64url.Decode(first.PublicKey), out _);
        var challenge = Base64url.Encode(rsa.Encrypt(new byte[] { 9 }, RSAEncryptionPadding.OaepSHA1));
        Assert.Equal(Base64url.Encode(new byte[] { 9 }), second.Decrypt(challenge));
    }

    [Fact]
    public void SelectedCertInfo_StoresTheThumbprintAsHex()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=User", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));

        var info = new SelectedCertInfo().FromCert(cert);

        Assert.Equal("CN=User", info.Subject);
        // Hash is the uppercase hex thumbprint, and GetHashBin turns it back into the raw SHA-1
        // bytes.
        Assert.Equal(cert.Thumbprint, info.Hash);
        Assert.Equal(cert.GetCertHash(), info.GetHashBin());
    }
}
