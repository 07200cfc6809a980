/*
 * Builds signed DocumentDB requests for one collection chosen by server index. Each public builder
 * picks a verb, the link to sign and the URL path, then hands off to BuildDocsRequest. That method
 * signs with the current time and sets the date, version and auth headers. Requests with a body go
 * through WriteBody last, so the caller gets a request whose body is already written and only
 * reads the response.
 */
using System;
using System.Net;
using System.Text;
using System.Globalization;

namespace FenmeRa
{
	/// <summary>
	/// 設定のデータベース・コレクション内のドキュメントを扱うリクエストを作る
	/// </summary>
	public class DDBUtilities
	{
		private readonly DDBRESTUtilities restUtilities;
		private readonly string EndPoint;
		private readonly string CollectionLink;

		public DDBUtilities(int serverIndex)
		{
			restUtilities = new DDBRESTUtilities(KeyPointLists.DDB.GetKey(serverIndex));
			EndPoint = KeyPointLists.DDB.GetEndPoint(serverIndex);
			// Example: database "game" and collection "saves" give "dbs/game/colls/saves", without
			// a leading slash.
			CollectionLink = string.Format("dbs/{0}/colls/{1}", KeyPointLists.DDB.GetDatabase(serverIndex), KeyPointLists.DDB.GetCollection(serverIndex));
		}

		/// <summary>
		/// クエリ({"query":..., "parameters":[...]})でドキュメントを探す
		/// </summary>
		public HttpWebRequest BuildQueryDocsRequest(string queryJson)
		{
			// Create and query sign the collection link but are sent to its /docs path.
			// Single-document calls sign and send the same document link.
			var httpRequest = BuildDocsRequest("POST", CollectionLink, CollectionLink + "/docs");
			// Added before WriteBody, because headers can no longer change once the request stream
			// is opened.
			httpRequest.Headers.Add("x-ms-documentdb-isquery", "True");
			WriteBody(httpRequest, "application/query+json", queryJson);
			return httpRequest;
		}

		/// <summary>
		/// _rid でドキュメントを読む
		/// </summary>
		public HttpWebRequest BuildGetDocRequest(string rid)
		{
			var link = CollectionLink + "/docs/" + rid;
			var httpRequest = BuildDocsRequest("GET", link, link);
			httpRequest.Headers.Add("x-ms-documentdb-partitionkey", "[{}]");
			return httpRequest;
		}

		public HttpWebRequest BuildCreateDocRequest(string json)
		{
			var httpRequest = BuildDocsRequest("POST", CollectionLink, CollectionLink + "/docs");
			WriteBody(httpRequest, "application/json", json);
			return httpRequest;
		}

		/// <summary>
		/// _rid のドキュメントを置き換える
		/// </summary>
		public HttpWebRequest BuildReplaceDocRequest(string rid, string json)
		{
			var link = CollectionLink + "/docs/" + rid;
			var httpRequest = BuildDocsRequest("PUT", link, link);
			httpRequest.Headers.Add("x-ms-documentdb-partitionkey", "[{}]");
			WriteBody(httpRequest, "application/json", json);
			return httpRequest;
		}

		private HttpWebRequest BuildDocsRequest(string method, string resourceLink, string path)
		{
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			var authHeader = restUtilities.CreateAuthorizationHeader(method, "docs", resourceLink, requestDateTime);

			// EndPoint is joined directly to a path with no leading slash, so it must end with
			// "/".
			var httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(EndPoint + path));
			httpRequest.Method = method;
			// x-ms-date carries the same text that was signed, in its original case.
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", DDBRESTUtilities.MSVersion);
			httpRequest.Headers.Add("authorization", authHeader);
			httpRequest.Accept = "application/json";

			return httpRequest;
		}

		private static void WriteBody(HttpWebRequest httpRequest, string contentType, string body)
		{
			var bytes = Encoding.UTF8.GetBytes(body);
			httpRequest.ContentType = contentType;
			httpRequest.ContentLength = bytes.Length;
			// Opening the stream starts the request. ContentType and ContentLength must be set
			// first, and network errors surface here.
			var requestStream = httpRequest.GetRequestStream();
			requestStream.Write(bytes, 0, bytes.Length);
			requestStream.Close();
		}
	}
}
