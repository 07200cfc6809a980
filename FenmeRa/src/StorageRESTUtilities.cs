/*
 * Holds one storage account's name, base64 key and endpoints, and turns request details into
 * Shared Key Authorization header values. CreateAuthorizationHeader lays out the string to sign in
 * either the table or the blob format, chosen by IsTableStorage, which is fixed at construction.
 * SignAuthorizationHeader then computes an HMAC-SHA256 of that string with the decoded key and
 * returns "SharedKey account:signature". The blob and table builders call it once per request,
 * passing the timestamp they also send.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

namespace FenmeRa
{
	public class StorageRESTUtilities
	{
		// Storage account credentials.
		public readonly string StorageAccountName="";
		public readonly string StorageKey="";

		// Storage account constants.
		public readonly bool IsTableStorage;
		public readonly string BlobEndPoint="";
		public readonly string TableEndPoint="";
		public readonly string QueueEndPoint="";
		// Constants.
		public const string StorageScheme = "SharedKey";
		/// <summary>
		/// Sent as x-ms-version and also embedded in the default signed header block, so both
		/// always carry the same value.
		/// </summary>
		public const string MSVersion = "2014-02-14";

		public StorageRESTUtilities(string storageAccountName,
									string storageKey,
			                        string blobEndPoint, 
			                        string tableEndPoint,
			                        string queueEndPoint, bool isTableStrage)
		{
			//テーブルストレージかブロブストレージか
			this.StorageAccountName = storageAccountName;
			this.StorageKey = storageKey;

			this.BlobEndPoint = blobEndPoint;
			this.TableEndPoint = tableEndPoint;
			this.QueueEndPoint = queueEndPoint;

			this.IsTableStorage = isTableStrage;
		}

		public string CreateAuthorizationHeader(
			string requestMethod,
			string appPath,
			string dateInRfc1123Format,
			string overrideCanonicalized="",
			string contentLength = "",//must for 'PUT'or 'POST' otherwise don't include it in the Request parameters.
			string ifMatch = "",
			string md5 = "")
		{
			string canonicalizedString = "";
			// appPath may carry "\nname:value" parameter lines after the path, and they become
			// part of the signed resource, for example "/acct/photos\ncomp:list".
			var canonicalizedResource = string.Format("/{0}/{1}", StorageAccountName, appPath);

			//https://msdn.microsoft.com/en-us/library/azure/dd179428.aspx
			//https://msdn.microsoft.com/ja-jp/library/azure/dd179447.aspx

			//テーブルストアとそれ以外
			if (IsTableStorage) 
			{
				var contentType = "";//"content type" must be empty for GET or HEAD requests

				if (requestMethod == "POST"
					|| requestMethod == "PUT") 
				{
					contentType = "application/json";
				}

				// The table layout has five lines: method, empty MD5, content type, date and
				// resource. For example, a GET on "Tables" signs "GET\n\n\n<date>\n/acct/Tables".
				// overrideCanonicalized, contentLength, ifMatch and md5 are not used in this
				// branch.
				canonicalizedString = string.Format("{0}\n\n{1}\n{2}\n{3}",
					requestMethod,
					contentType,
					dateInRfc1123Format,
					canonicalizedResource);
			} 
			else 
			{
				//must null
				if (requestMethod == "GET"
				   || requestMethod == "HEAD") 
				{
					// GET and HEAD always sign an empty Content-Length, whatever the caller
					// passed.
					contentLength = "";
				}

				//add header
				//https://msdn.microsoft.com/en-US/library/azure/dd179428.aspx
				//https://msdn.microsoft.com/ja-jp/library/azure/dd179428.aspx

				//UTCとかのみなのでスクリプト上は都度生成
				var date_Version_HeaderString = string.Format("x-ms-date:{0}\nx-ms-version:{1}", dateInRfc1123Format, StorageRESTUtilities.MSVersion);

				if (!string.IsNullOrEmpty(overrideCanonicalized))
				{
					// A non-empty override replaces the whole date/version block, so it must
					// contain x-ms-date and x-ms-version itself.
					date_Version_HeaderString = overrideCanonicalized;
				}

				// The slots, in order, are: method, encoding, language, length, MD5, type, date,
				// If-Modified-Since, If-Match, If-None-Match, If-Unmodified-Since, Range, headers,
				// resource. The Date slot stays empty because the time goes in x-ms-date. A
				// snapshot PUT yields "PUT", two empty lines, "0", eight empty lines, then the
				// headers and the resource.
				canonicalizedString = string.Format("{0}\n\n\n{3}\n{4}\n\n\n\n{5}\n\n\n\n{1}\n{2}",
					requestMethod,
					date_Version_HeaderString,
					canonicalizedResource,
					contentLength,
					md5,
					ifMatch);
			}

			return SignAuthorizationHeader(canonicalizedString);
		}

		public string SignAuthorizationHeader(string canonicalizedString)
		{
			// Empty input throws before the key is decoded.
			if (string.IsNullOrEmpty(canonicalizedString))
			{
				throw new ArgumentNullException("canonicalizedString");
			}
			
			//生成した文字列を署名します
			var signature = CreateHmacSignature(canonicalizedString, Convert.FromBase64String(StorageKey));
			return string.Format(CultureInfo.InvariantCulture, "{0} {1}:{2}", StorageRESTUtilities.StorageScheme, StorageAccountName, signature);
		}

		//署名
		internal static string CreateHmacSignature(string unsignedString, byte[] key)
		{
			if (string.IsNullOrEmpty(unsignedString))
			{
				throw new ArgumentNullException("unsignedString");
			}

			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			
			//SHA256による署名
			//https://msdn.microsoft.com/ja-jp/library/system.security.cryptography.hmacsha256(v=vs.110).aspx
			
			var utf8encoded = Encoding.UTF8.GetBytes(unsignedString);
			
			// The string to sign is hashed as its UTF-8 bytes.
			using (var hmac = new HMACSHA256(key))
			{
				// HMAC-SHA256 yields 32 bytes, which Base64 encodes as 44 characters ending in
				// "=".
				var mac256Data = hmac.ComputeHash(utf8encoded);
				return Convert.ToBase64String(mac256Data);
			}
		}
	}
}
