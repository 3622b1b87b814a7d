/*
 * Encrypts and decrypts files and strings with Rijndael. Each call rebuilds the key and IV from
 * the password through GenerateKeyFromPassword. The salt and iteration count never change, so the
 * same password always yields the same key and IV, which is what lets DecryptFile and
 * DecryptString undo EncryptFile and EncryptString. Strings are carried as Base64 text, and
 * WriteEncodeTextToXml uses EncryptString for element values.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Mivolix.Action
{
	internal class EncryptUtility
	{
		/// <summary>
		/// The key and the IV come from consecutive GetBytes calls on one PBKDF2 stream, so the IV
		/// is the bytes that follow the key. With the RijndaelManaged defaults of a 256-bit key and
		/// a 128-bit block, this takes 32 bytes and then 16.
		/// </summary>
		private static void GenerateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
		{
			byte[] salt = Encoding.UTF8.GetBytes("ut1l@ncr1pt");
			var rfc = new Rfc2898DeriveBytes(password, salt);
			rfc.IterationCount = 1000;
			key = rfc.GetBytes(keySize / 8);
			iv = rfc.GetBytes(blockSize / 8);
		}

		public static void EncryptFile(string sourceFile, string destFile, string password)
		{
			using (var aesManaged = new RijndaelManaged())
			{
				byte[] key;
				byte[] iv;
				GenerateKeyFromPassword(password, aesManaged.KeySize, out key, aesManaged.BlockSize, out iv);
				aesManaged.Key = key;
				aesManaged.IV = iv;
				using (var fileStream = new FileStream(destFile, FileMode.Create, FileAccess.Write))
				{
					var encryptor = aesManaged.CreateEncryptor();
					// The crypto stream is disposed inside the file stream's using block, so its
					// final padded block is flushed before the file closes.
					using (var cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
					{
						using (var inputStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
						{
							var buffer = new byte[1024];
							int readCount;
							while ((readCount = inputStream.Read(buffer, 0, buffer.Length)) > 0)
							{
								cryptoStream.Write(buffer, 0, readCount);
							}
						}
					}
					encryptor.Dispose();
				}
			}
		}

		public static void DecryptFile(string sourceFile, string destFile, string password)
		{
			using (var aesManaged = new RijndaelManaged())
			{
				byte[] key;
				byte[] iv;
				GenerateKeyFromPassword(password, aesManaged.KeySize, out key, aesManaged.BlockSize, out iv);
				aesManaged.Key = key;
				aesManaged.IV = iv;
				using (var fileStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
				{
					var decryptor = aesManaged.CreateDecryptor();
					var cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);
					using (var outputStream = new FileStream(destFile, FileMode.Create, FileAccess.Write))
					{
						var buffer = new byte[1024];
						int readCount;
						while ((readCount = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							outputStream.Write(buffer, 0, readCount);
						}
						// Closing the crypto stream before the decryptor is disposed completes the
						// final block.
						cryptoStream.Close();
						decryptor.Dispose();
					}
				}
			}
		}

		internal static string DecryptString(string encryptedString, string password)
		{
			using (var aesManaged = new RijndaelManaged())
			{
				byte[] key;
				byte[] iv;
				GenerateKeyFromPassword(password, aesManaged.KeySize, out key, aesManaged.BlockSize, out iv);
				aesManaged.Key = key;
				aesManaged.IV = iv;
				// The input must be Base64 as produced by EncryptString; any other text makes
				// FromBase64String throw FormatException.
				using (var ms = new MemoryStream(Convert.FromBase64String(encryptedString)))
				{
					var decryptor = aesManaged.CreateDecryptor();
					using (var reader = new StreamReader(new CryptoStream(ms, decryptor, CryptoStreamMode.Read), Encoding.UTF8))
					{
						return reader.ReadToEnd();
					}
				}
			}
		}

		public static string EncryptString(string text, string password)
		{
			using (var aesManaged = new RijndaelManaged())
			{
				byte[] key;
				byte[] iv;
				GenerateKeyFromPassword(password, aesManaged.KeySize, out key, aesManaged.BlockSize, out iv);
				aesManaged.Key = key;
				aesManaged.IV = iv;
				using (var ms = new MemoryStream())
				{
					var encryptor = aesManaged.CreateEncryptor();
					using (var cryptostream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
					{
						using (var inputStream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
						{
							var buffer = new byte[1024];
							int readCount;
							while ((readCount = inputStream.Read(buffer, 0, buffer.Length)) > 0)
							{
								cryptostream.Write(buffer, 0, readCount);
							}
						}
					}
					encryptor.Dispose();
					// ToArray still works after the crypto stream has closed the memory stream,
					// and reading only now captures the padded final block. For example, 5 bytes
					// of UTF-8 text pad to one 16-byte block, which encodes to 24 Base64
					// characters.
					return Convert.ToBase64String(ms.ToArray());
				}
			}
		}

		public static void WriteEncodeTextToXml(XmlWriter writer, string elementName, string text, string keyword)
		{
			// Null or empty text becomes an empty element and is never encrypted.
			if (string.IsNullOrEmpty(text))
			{
				writer.WriteElementString(elementName, string.Empty);
			}
			else
			{
				try
				{
					string encoded = EncryptUtility.EncryptString(text, keyword);
					writer.WriteElementString(elementName, encoded);
				}
				catch (CryptographicException)
				{
					// If a CryptographicException is thrown, the plain text is written unchanged,
					// so this element may hold either form.
					writer.WriteElementString(elementName, text);
				}
			}
		}
	}
}
