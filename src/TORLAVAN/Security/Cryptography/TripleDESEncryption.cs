/*
 * Encrypts and decrypts strings with Triple DES. The key is computed once in the static
 * constructor as the MD5 hash of a fixed string. Text is UTF-8 encoded, encrypted in ECB mode with
 * PKCS7 padding and returned as Base64. Decrypt reverses these steps, so its input must be Base64
 * text produced with the same key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TORLAVAN.Security.Cryptography
{
	public static class TripleDESEncryption
	{
		private const string SecurityKey = "REPLACE_WITH_SECURITY_KEY";
		private static readonly TripleDESCryptoServiceProvider TripleDesCryptoService;
		private static readonly ICryptoTransform Encryptor;
		private static readonly ICryptoTransform Decryptor;


		static TripleDESEncryption()
		{
			var hashMd5Provider = new MD5CryptoServiceProvider();
			// The 16-byte MD5 digest serves as a two-part Triple DES key.
			var key = hashMd5Provider.ComputeHash(Encoding.UTF8.GetBytes(SecurityKey));
			hashMd5Provider.Clear();
			TripleDesCryptoService = new TripleDESCryptoServiceProvider
			{
				Key = key,
				Mode = CipherMode.ECB,
				Padding = PaddingMode.PKCS7
			};
			Encryptor = TripleDesCryptoService.CreateEncryptor();
			Decryptor = TripleDesCryptoService.CreateDecryptor();
		}

		public static string Encrypt(string textToEncrypt)
		{
			var data = Encoding.UTF8.GetBytes(textToEncrypt);
			var result = Encryptor.TransformFinalBlock(data, 0, data.Length);
			TripleDesCryptoService.Clear();
			return Convert.ToBase64String(result, 0, result.Length);
		}

		public static string Decrypt(string textToDecrypt)
		{
			var data = Convert.FromBase64String(textToDecrypt);
			var result = Decryptor.TransformFinalBlock(data, 0, data.Length);
			TripleDesCryptoService.Clear();
			return Encoding.UTF8.GetString(result);
		}
	}
}
