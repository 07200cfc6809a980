/*
 * Builds ready-to-send HttpWebRequest objects for the REST resources LoginInfo, UserInfo,
 * UserMoney, Policy and UserLast. Each builder first asks the inherited BuildBaseRequest for a
 * request with the HTTP verb, resource name, an id and an optional parameter string, and returns
 * null when that yields null. The GET builders return right after adding a user-id header. The
 * POST and PUT builders serialize one of the nested data classes to JSON with Newtonsoft, write it
 * as UTF-8 into the request body and close the stream, so the caller only has to fetch the
 * response.
 */
using System;

using System.Net;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;

using System.IO;

namespace FenmeRa
{
	public class SqlUtilities:ApiUtilities
	{
		/// <summary>
		/// Both constructors only forward to the base class, which decides the endpoint and key
		/// from either a server index or an explicit pair.
		/// </summary>
		public SqlUtilities(int serverIndex):base(serverIndex){}
		public SqlUtilities(string hashKey, string endPoint):base(hashKey, endPoint){}
    
		public class LoginInfoData
		{
			public string LoginId { get; set; }
			public string LastId { get; set; }
			public string CommonId { get; set; }
			public string ContactId { get; set; }
    	}
    
    	public HttpWebRequest BuildGetLoginInfoRequest( string loginId )
    	{
    		// No body and an empty optional parameter string, so the request is whatever
    		// BuildBaseRequest produced.
    		return BuildBaseRequest("GET", "LoginInfo", loginId, "");
    	}
    
    	public HttpWebRequest BuildInsertLoginInfoRequest( string loginId )
		{
			HttpWebRequest req = BuildBaseRequest("POST", "LoginInfo", loginId, "");
			if( req == null ) return null;
			
			// Headers such as ContentType must be set before GetRequestStream, because
			// HttpWebRequest rejects header changes once the body stream has been obtained.
			req.ContentType = "application/json";

			// The other ids are sent as empty strings rather than null, so the JSON carries "" for
			// them.
			LoginInfoData data = new LoginInfoData() { LoginId = loginId, LastId = "", CommonId = "", ContactId = "" };
			string jsonInput = JsonConvert.SerializeObject(data);
			
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonInput);
			// Writing the body here means the returned request already holds its content and must
			// not be written again.
			Stream stream = req.GetRequestStream ();
			stream.Write(bytes, 0, bytes.Length);
			stream.Close();
			
			return req;
		}
    
		public class UserInfoData
		{
			public string Id { get; set; }
			public string NickName { get; set; }
			public string Money { get; set; }
			public bool Encrypted { get; set; }
			public bool Policy { get; set; }
    	}
    
    	public HttpWebRequest BuildGetUserInfoRequest( string commonId, string userID )
    	{
    		// The same userID goes both into the string given to BuildBaseRequest and into the
    		// header added below, so the two must stay identical.
    		string strOptPara = "x-taldevia-userid:" + userID;
    		HttpWebRequest req = BuildBaseRequest("GET", "UserInfo", commonId, strOptPara);
    		if( req == null ) return null;
    		
    		req.Headers.Add("x-taldevia-userid", userID);
    		return req;
    	}
		public HttpWebRequest BuildInsertUserInfoRequest( string commonId, string userID, string nickName )
		{
			HttpWebRequest req = BuildBaseRequest("POST", "UserInfo", commonId, "");
			if( req == null ) return null;
			
			req.ContentType = "application/json";

			// A new user starts with the encrypted text of "0" as money, Encrypted set to true and
			// Policy false.
			UserInfoData data = new UserInfoData() { Id = userID, NickName = nickName, Money = ApiRESTUtilities.Encrypt("0"), Policy = false, Encrypted = true };
			string jsonInput = JsonConvert.SerializeObject(data);
			
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonInput);
			Stream stream = req.GetRequestStream ();
			stream.Write(bytes, 0, bytes.Length);
			stream.Close();
			
			return req;
		}
		public class UserMoneyData
		{
			public string Id { get; set; }
			public string Money { get; set; }
			public string AddMoney { get; set; }
			public string Purpose { get; set; }
    	}
    	public HttpWebRequest BuildUpdateUserMoneyRequest( string commonId, string userID, int money, int addMoney, string purpose )
		{
			HttpWebRequest req = BuildBaseRequest("PUT", "UserMoney", commonId, "");
			if( req == null ) return null;
			
			req.ContentType = "application/json";

			// Both amounts are turned into decimal text before encryption, e.g. money 150 and
			// addMoney -20 become "150" and "-20", each encrypted separately.
			UserMoneyData data = new UserMoneyData() { Id = userID, Money = ApiRESTUtilities.Encrypt(money.ToString()), AddMoney = ApiRESTUtilities.Encrypt(addMoney.ToString()), Purpose = purpose };
			string jsonInput = JsonConvert.SerializeObject(data);

			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonInput);
			Stream stream = req.GetRequestStream ();
			stream.Write(bytes, 0, bytes.Length);
			stream.Close();
			
			return req;
		}
		public class UserPolicyData
		{
			public string Id { get; set; }
			public bool Policy { get; set; }
    	}

		public HttpWebRequest BuildUpdateUserPolicyRequest( string commonId, string userID, bool policy )
		{
			// The PUT targets the Policy resource, not UserInfo, even though the flag also exists
			// on UserInfoData.
			HttpWebRequest req = BuildBaseRequest("PUT", "Policy", commonId, "");
			if( req == null ) return null;
			
			req.ContentType = "application/json";

			UserPolicyData data = new UserPolicyData() { Id = userID, Policy = policy };
			string jsonInput = JsonConvert.SerializeObject(data);

			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonInput);
			Stream stream = req.GetRequestStream ();
			stream.Write(bytes, 0, bytes.Length);
			stream.Close();
			
			return req;
		}    
		public class UserLastData
		{
			public string Id { get; set; }
			public DateTime LastLogin { get; set; }
			public bool LoginDateup { get; set; }
    	}
    	
    	public HttpWebRequest BuildGetUserLastRequest( string commonId, string userID )
    	{
    		// Same pattern as the user-info GET: userID is passed to BuildBaseRequest and repeated
    		// as a header.
    		string strOptPara = "x-taldevia-userid:" + userID;
    		HttpWebRequest req = BuildBaseRequest("GET", "UserLast", commonId, strOptPara);
    		if( req == null ) return null;
    		
    		req.Headers.Add("x-taldevia-userid", userID);
    		return req;
    	}
  	}
}
