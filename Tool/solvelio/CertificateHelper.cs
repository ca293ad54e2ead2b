/*
 * Turns client certificates into an encrypted Base64 string and back, and checks them before use.
 * SerializeCertificate exports a certificate as PKCS#12 with an empty password, encrypts it with
 * TripleDES under a key read from the registry, and Base64-encodes the result.
 * DeserializeCertificate reverses these steps and returns the first certificate it imports. Both
 * methods use the same registry key and a fixed IV, so a string can be read back only while that
 * registry value is unchanged. The other helpers test files and passwords, reject missing or
 * expired certificates, and reset a collection.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Tool;

namespace solvelio
{
	public class CertificateHelper
	{
		private const string RegParamsPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";
		private static byte[] getDecodedKey()
		{
			// If the registry value is missing, the cast gives null and FromBase64String throws.
			return Convert.FromBase64String((string)Registry.GetValue(RegParamsPath, "CertificateEncryptionKey", null));
		}

		public static string SerializeCertificate(X509Certificate2 certificate)
		{
			byte[] certificateRawBuffer = certificate.Export(X509ContentType.Pkcs12, string.Empty);
			TripleDES tdes = TripleDES.Create();
			tdes.Key = getDecodedKey();
			// TripleDES has a 64-bit block, so the IV is 8 bytes.
			tdes.IV = new byte[tdes.BlockSize / 8];
			using (ICryptoTransform kernel = tdes.CreateEncryptor())
			{
				return Convert.ToBase64String(kernel.TransformFinalBlock(certificateRawBuffer, 0, certificateRawBuffer.Length));
			}
		}

		public static X509Certificate2 DeserializeCertificate(string certificateData)
		{
			byte[] certificateRawBuffer = Convert.FromBase64String(certificateData);
			TripleDES tdes = TripleDES.Create();
			tdes.Key = getDecodedKey();
			tdes.IV = new byte[tdes.BlockSize / 8];
			using (ICryptoTransform kernel = tdes.CreateDecryptor())
			{
				byte[] decryptedData = kernel.TransformFinalBlock(certificateRawBuffer, 0, certificateRawBuffer.Length);
				X509Certificate2Collection collection = new X509Certificate2Collection();
				collection.Import(decryptedData);
				if (collection.Count > 0)
					return collection[0];
				// Decrypted data that holds no certificates gives null.
				return null;
			}
		}

		public static void PerformRuntimeX509Verification(X509Certificate2 certificate)
		{
			if (certificate == null)
				throw new RuntimeX509Exception(Language.Text(LanguageConstants.IDS_WST_SHARED_NO_CLIENT_CERTIFICATE_IMPORTED));
			if (certificate.NotAfter != null)
			{
				DateTime expirationDate = certificate.NotAfter;
				// NotAfter is in local time, so it is compared with DateTime.Now.
				if (expirationDate < DateTime.Now)
					throw new RuntimeX509Exception(Language.Text(LanguageConstants.IDS_WST_SHARED_CERTIFICATE_EXPIRED));
			}
		}

		public static bool IsCertificateFileValid(string path)
		{
			X509Certificate2Collection collection = new X509Certificate2Collection();
			try
			{
				collection.Import(path);
				return collection.Count > 0;
			}
			catch (Exception)
			{
			}
			return false;
		}

		public static bool IsPasswordValid(string password, string certPath)
		{
			X509Certificate2Collection collection = new X509Certificate2Collection();
			try
			{
				// Any failure, such as a wrong password, makes the check fail.
				collection.Import(certPath, password, X509KeyStorageFlags.Exportable);
			}
			catch
			{
				return false;
			}
			return true;
		}

		public static void SetCertificate(X509Certificate2 certificate, X509CertificateCollection collection)
		{
			// Clearing first means a null certificate leaves the collection empty.
			collection.Clear();
			if (certificate != null)
			{
				collection.Add(certificate);
			}
		}
	}
}
