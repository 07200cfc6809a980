/*
 * Signs DocumentDB REST requests with the master key and gives the shapes a query body is
 * serialized from. The lower-case property names of QueryData and ServeQueryData become the JSON
 * field names.
 */
using System;
using System.Collections.Generic;

namespace FenmeRa
{
	/// <summary>
	/// DocumentDB の master key 署名とクエリの形
	/// </summary>
	public class DDBRESTUtilities
	{
		public readonly string MasterKey="";
		// Constants.
		public const string MSVersion = "2015-08-06";

		public class QueryData
		{
			public string name { get; set; }
			public string value { get; set; }
		}
		public class ServeQueryData
		{
			public string query { get; set; }
			public List<QueryData> parameters { get; set; }
		}

		public DDBRESTUtilities(string masterKey)
		{
			this.MasterKey = masterKey;
		}

		/// <summary>
		/// verb, resourceType, resourceLink, date を改行で繋いで署名し、URLエンコードして返す
		/// </summary>
		/// <param name="resourceType">"docs" など</param>
		/// <param name="resourceLink">"dbs/db/colls/coll" など(先頭の / なし)</param>
		public string CreateAuthorizationHeader(string verb, string resourceType, string resourceLink, string dateInRfc1123Format)
		{
			// Verb, type and date are lowercased, but the link is kept exactly as given. The two
			// trailing newlines end the string with an empty field.
			var canonicalizedString = string.Format("{0}\n{1}\n{2}\n{3}\n\n",
				verb.ToLowerInvariant(),
				resourceType.ToLowerInvariant(),
				resourceLink,
				dateInRfc1123Format.ToLowerInvariant());

			// MasterKey must be valid Base64, or FormatException is thrown.
			var signature = StorageRESTUtilities.CreateHmacSignature(canonicalizedString, Convert.FromBase64String(MasterKey));
			// The whole token is escaped, so "=" and "&" go out as %3D and %26.
			return Uri.EscapeDataString("type=master&ver=1.0&sig=" + signature);
		}
	}
}
