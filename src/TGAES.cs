using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES (256-bit key, CBC, PKCS7) of the HTTP payload: Encrypt turns the JSON text into Base64 text
/// that TGWWW posts, Decrypt turns the server's Base64 answer back into JSON text. Client and
/// server share the key and IV below.
/// </summary>
public class TGAES {

	static readonly byte[] Key = Encoding.ASCII.GetBytes("tgHttpPayloadKey2016tgHttpPayKey");
	static readonly byte[] IV = Encoding.ASCII.GetBytes("tgHttpPayloadIV1");

	public string Encrypt(string InPlain) {

		using (Aes aes = Create())
		using (ICryptoTransform encryptor = aes.CreateEncryptor()) {
			byte[] plain = Encoding.UTF8.GetBytes(InPlain);
			return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
		}
	}

	public string Decrypt(string InCipher) {

		using (Aes aes = Create())
		using (ICryptoTransform decryptor = aes.CreateDecryptor()) {
			byte[] cipher = Convert.FromBase64String(InCipher);
			return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
		}
	}

	static Aes Create() {

		Aes aes = Aes.Create();
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		aes.Key = Key;
		aes.IV = IV;
		return aes;
	}
}
