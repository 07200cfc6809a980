/*
 * Signs requests for the game API and encrypts values sent to it. CreateAuthorizationHeader builds
 * a newline-joined string, has StorageRESTUtilities sign it with the UTF-8 bytes of HashKey and
 * prefixes the "SharedKey" scheme. ApiUtilities wraps it to build requests. Encrypt is static and
 * takes its key from KeyPointLists, not from any instance field.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

namespace FenmeRa
{
	/// <summary>
	/// ゲームAPIサーバー用の署名と金額の暗号化
	/// </summary>
	public class ApiRESTUtilities
	{
		public readonly string HashKey="";
		public readonly string EndPoint="";
		// Constants.
		public const string ApiScheme = "SharedKey";

		public ApiRESTUtilities(string hashKey, string endPoint)
		{
			this.HashKey = hashKey;
			this.EndPoint = endPoint;
		}

		/// <summary>
		/// "method\npath\ndate" に、指定があれば "\nname:value" を足して署名する。
		/// optPara は呼び出し側が同じ内容でヘッダーとしても送る。
		/// </summary>
		public string CreateAuthorizationHeader(
			string requestMethod,
			string appPath,
			string dateInRfc1123Format,
			string optPara = "")
		{
			// Example: GET, "/api/news/5", date D and optPara "x-id:7" give
			// "GET\n/api/news/5\nD\nx-id:7". With an empty optPara the last line is left off.
			var canonicalizedString = string.Format("{0}\n{1}\n{2}", requestMethod, appPath, dateInRfc1123Format);
			if (!string.IsNullOrEmpty(optPara))
			{
				canonicalizedString += "\n" + optPara;
			}

			var signature = StorageRESTUtilities.CreateHmacSignature(canonicalizedString, Encoding.UTF8.GetBytes(HashKey));
			return string.Format(CultureInfo.InvariantCulture, "{0} {1}", ApiRESTUtilities.ApiScheme, signature);
		}

		/// <summary>
		/// 設定の鍵でAES暗号化し、IV+暗号文をBase64で返す
		/// </summary>
		public static string Encrypt(string plainText)
		{
			using (var aes = Aes.Create())
			{
				// The configured value must decode to 16, 24 or 32 bytes, or the Key setter
				// throws.
				aes.Key = Convert.FromBase64String(KeyPointLists.GetEncryptKey());
				aes.GenerateIV();
				using (var output = new MemoryStream())
				{
					output.Write(aes.IV, 0, aes.IV.Length);
					using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						var bytes = Encoding.UTF8.GetBytes(plainText);
						crypto.Write(bytes, 0, bytes.Length);
					}
					// Read only after the CryptoStream is disposed, since disposing writes the
					// final padded block. The bytes are the fresh IV followed by the ciphertext.
					return Convert.ToBase64String(output.ToArray());
				}
			}
		}
	}
}
