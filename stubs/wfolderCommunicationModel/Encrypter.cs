// Stand-in for the document server client library (wfolderCommunicationModel): Encrypter, which keeps
// the stored user name and password unreadable. AES with a key bound to the local user and machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace wfolderCommunicationModel
{
	/// <summary>
	/// Reversible encryption of a string for the current user on this machine.
	/// </summary>
	public static class Encrypter
	{
		private static readonly byte[] Salt = Encoding.UTF8.GetBytes("wfolderCommunicationModel.Encrypter");

		private static Aes CreateAes()
		{
			Aes aes = Aes.Create();
			using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(Environment.UserName + "@" + Environment.MachineName, Salt, 1000))
			{
				aes.Key = derive.GetBytes(32);
			}
			return aes;
		}

		/// <summary>
		/// Encrypts a string: Base64 of IV and cipher text.
		/// </summary>
		public static string Encrypt(string decryptString)
		{
			using (Aes aes = CreateAes())
			{
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(decryptString ?? string.Empty);
				byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
				byte[] all = new byte[aes.IV.Length + cipher.Length];
				Buffer.BlockCopy(aes.IV, 0, all, 0, aes.IV.Length);
				Buffer.BlockCopy(cipher, 0, all, aes.IV.Length, cipher.Length);
				return Convert.ToBase64String(all);
			}
		}

		/// <summary>
		/// Decrypts a string made by Encrypt.
		/// </summary>
		public static string Decrypt(string encryptString)
		{
			byte[] all = Convert.FromBase64String(encryptString);
			using (Aes aes = CreateAes())
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				Buffer.BlockCopy(all, 0, iv, 0, iv.Length);
				aes.IV = iv;
				byte[] plain = aes.CreateDecryptor().TransformFinalBlock(all, iv.Length, all.Length - iv.Length);
				return Encoding.UTF8.GetString(plain);
			}
		}
	}
}
