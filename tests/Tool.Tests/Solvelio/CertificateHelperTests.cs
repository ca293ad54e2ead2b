/*
 * Checks that CertificateHelper turns a certificate into a string that only the
 * CertificateEncryptionKey setting in force at the time can turn back, private key included. It
 * also checks that runtime verification rejects a null or expired certificate and accepts a valid
 * one. The test certificates are read from files next to the test assembly, and each key is a
 * fresh random Triple DES key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using solvelio;
using Xunit;

namespace Tool.Tests.Solvelio
{
    public class CertificateHelperTests
    {
        // Self-signed certificates for 127.0.0.1: valid.pfx (with its key, password "test") runs
        // 2020-2120, expired.cer ran 2000-2001.
        private static X509Certificate2 Certificate(string name)
        {
            // CodeBase gives the assembly location as a URI; LocalPath turns it into a file path
            // whose folder holds Solvelio\Data.
            string folder = Path.GetDirectoryName(new Uri(typeof(CertificateHelperTests).Assembly.CodeBase).LocalPath);
            return new X509Certificate2(File.ReadAllBytes(Path.Combine(folder, "Solvelio", "Data", name)), "test", X509KeyStorageFlags.Exportable);
        }

        private static string NewKey()
        {
            // Each call yields a new random key in Base64, so two calls give different keys.
            using (TripleDES tdes = TripleDES.Create())
            {
                tdes.GenerateKey();
                return Convert.ToBase64String(tdes.Key);
            }
        }

        [Fact]
        public void CertificateRoundTripsWithTheKeyFromTheSettingOnly()
        {
            X509Certificate2 certificate = Certificate("valid.pfx");
            TestRegistry.SetParameter("CertificateEncryptionKey", NewKey());

            string stored = CertificateHelper.SerializeCertificate(certificate);
            X509Certificate2 restored = CertificateHelper.DeserializeCertificate(stored);
            Assert.Equal(certificate.Thumbprint, restored.Thumbprint);
            // The private key has to survive the round trip, not just the public certificate.
            Assert.True(restored.HasPrivateKey);

            TestRegistry.SetParameter("CertificateEncryptionKey", NewKey());
            // Once the setting holds a different key, the stored string no longer deserializes.
            Assert.ThrowsAny<Exception>(() => CertificateHelper.DeserializeCertificate(stored));

            TestRegistry.SetParameter("CertificateEncryptionKey", null);
            // With no key set, serializing itself fails.
            Assert.ThrowsAny<Exception>(() => CertificateHelper.SerializeCertificate(certificate));
        }

        [Fact]
        public void RuntimeVerificationRefusesMissingAndExpiredCertificates()
        {
            Assert.Throws<RuntimeX509Exception>(() => CertificateHelper.PerformRuntimeX509Verification(null));

            X509Certificate2 expired = Certificate("expired.cer");
            Assert.Throws<RuntimeX509Exception>(() => CertificateHelper.PerformRuntimeX509Verification(expired));

            // The test passes for the valid certificate as long as the call returns without
            // throwing.
            CertificateHelper.PerformRuntimeX509Verification(Certificate("valid.pfx"));
        }
    }
}
