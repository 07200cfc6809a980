/*
 * Builds unsent, signed HttpWebRequest objects for blob storage: listing containers and blobs,
 * reading, writing, leasing, setting metadata, snapshotting and deleting blobs. Each Build method
 * assembles two strings from the same inputs. One is the URL, made of the blob endpoint, a path
 * and a query. The other is a canonical resource: the path, followed by each query parameter as
 * "\nname:value" in key order. StorageRESTUtilities turns the canonical resource into a Shared Key
 * Authorization header. The same UTC timestamp is signed and sent as x-ms-date, so the two can
 * never disagree.
 */
using System;
using System.Net;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.IO;

namespace FenmeRa
{
	public class StorageBlobUtilities
	{
		/// <summary>
		/// Created with IsTableStorage false, so every header signed here uses the blob
		/// string-to-sign layout rather than the table one.
		/// </summary>
		private readonly StorageRESTUtilities restUtilities;

		/// <summary>
		/// The two constructors differ only in where the account name, key and endpoints come from;
		/// here they are looked up through KeyPointLists.Storage by serverIndex.
		/// </summary>
		public StorageBlobUtilities(int serverIndex)
		{
			restUtilities = new StorageRESTUtilities(KeyPointLists.Storage.GetStorageAccountName(serverIndex),
				KeyPointLists.Storage.GetStorageKey(serverIndex),
				KeyPointLists.Storage.GetBlobEndPoint(serverIndex),
				KeyPointLists.Storage.GetTableEndPoint(serverIndex),
				KeyPointLists.Storage.GetQueueEndPoint(serverIndex), false);
		}

		public StorageBlobUtilities(string storageAccountName, string storageKey, string blobEndPoint, string tableEndPoint, string queueEndPoint)
		{
			restUtilities = new StorageRESTUtilities (storageAccountName,
				storageKey, 
				blobEndPoint,
				tableEndPoint,
				queueEndPoint,false);
		}

		/// <summary>
		/// コンテナ一覧リスト
		/// </summary>
		/// <returns>The list containers request.</returns>
		public HttpWebRequest BuildListContainersRequest()
		{
			// The canonical string gets no path here, so the signed resource becomes
			// "/account/\ncomp:list", which is the form Shared Key uses for account-level
			// operations.
			var finalRequestString = @"?comp=list";

			var requestURIParameters = new SortedDictionary<string, string> {
				{ "comp", "list" }
			};

			var sb = new StringBuilder();
			// SortedDictionary yields its keys in ascending order, and the signed parameter lines
			// must appear in that order.
			foreach (var kv in requestURIParameters) {
				sb.Append("\n");
				sb.Append (string.Format("{0}:{1}", kv.Key, kv.Value));
			}

			var canonicalizedString = sb.ToString();
			// The "R" format gives the RFC 1123 form; this one string is used for both the
			// signature and x-ms-date.
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			var authHeader = restUtilities.CreateAuthorizationHeader("GET", canonicalizedString, requestDateTime);

			// The endpoint and path are joined by plain concatenation, so BlobEndPoint needs a
			// trailing "/" for paths to land below it.
			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.BlobEndPoint + finalRequestString));
			httpRequest.Method = "GET";
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("Accept-Charset", "UTF-8");
			httpRequest.Accept = "application/atom+xml,application/xml";

			return httpRequest;
		}


		/// <summary>
		/// コンテナ内のリストアイテム取得リクエスト
		/// </summary>
		/// <returns>The list blob request.</returns>
		/// <param name="container">コンテナパス</param>
		/// <param name="marker">次の列挙ポインタ</param>
		/// <param name="include">取得内容</param>
		public HttpWebRequest BuildListBlobRequest(string container, 
												   string marker = "", 
												   string include = "")
		{			
			// container is the path below the endpoint, for example "photos" or "photos/a.png",
			// and it is used as given in both the URL and the signed resource.
			var finalRequestString = container + "?restype=container&comp=list";

			var requestURIParameters = new SortedDictionary<string, string> {
				{ "restype", "container" },
				{ "comp", "list" }
			};

			if (marker.Length != 0) 
			{
				// The marker is escaped in the URL and signed as is, the value the service decodes.
				finalRequestString += "&marker=" + System.Uri.EscapeDataString(marker);
				requestURIParameters.Add ("marker", marker);
			}

			if (include.Length != 0) 
			{
				// include is appended and signed as the same text, with no escaping, for example
				// "metadata".
				finalRequestString += "&include=" + include;
				requestURIParameters.Add ("include", include);
			}

			var sb = new StringBuilder ();
			// Example: container "photos" with marker "m1" signs
			// "photos\ncomp:list\nmarker:m1\nrestype:container", because the keys sort as comp,
			// marker, restype.
			sb.AppendFormat ("{0}", container);

			foreach (var kv in requestURIParameters) {
				sb.Append ("\n");
				sb.Append (string.Format ("{0}:{1}", kv.Key, kv.Value));
			}

			var canonicalizedString = sb.ToString();
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			var authHeader = restUtilities.CreateAuthorizationHeader("GET", canonicalizedString, requestDateTime);

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.BlobEndPoint + finalRequestString));
			httpRequest.Method = "GET";
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("Accept-Charset", "UTF-8");
			httpRequest.Accept = "application/atom+xml,application/xml";

			return httpRequest;
		}


		/// <summary>
		/// コンテナ内のアイテムを取得リクエスト
		/// </summary>
		/// <returns>The get blob request.</returns>
		/// <param name="container">コンテナパス</param>
		/// <param name="snapshot">パブリックURLだと404</param>
		public HttpWebRequest BuildGetBlobRequest(string container, 
												  System.DateTime? snapshot = null)
		{
			// A null container makes the URL the bare endpoint; AppendFormat below also turns null
			// into an empty path.
			var finalRequestString = container ?? "";
			var requestURIParameters = new SortedDictionary<string, string> ();
			
			if (snapshot != null) 
			{
				// The "O" value is produced identically for the URL and for the signed parameter.
				// The Kind of the DateTime decides the suffix: Utc gives a trailing "Z", Local
				// gives an offset and Unspecified gives none.
				finalRequestString += "?snapshot=" + snapshot.Value.ToString ("O", CultureInfo.InvariantCulture);
				requestURIParameters.Add ("snapshot", snapshot.Value.ToString ("O", CultureInfo.InvariantCulture));
			}

			var sb = new StringBuilder ();
			sb.AppendFormat ("{0}", container);

			foreach (var kv in requestURIParameters) {
				sb.Append ("\n");
				sb.Append (string.Format ("{0}:{1}", kv.Key, kv.Value));
			}

			var canonicalizedString = sb.ToString();
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			var authHeader = restUtilities.CreateAuthorizationHeader("GET", canonicalizedString, requestDateTime);

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.BlobEndPoint + finalRequestString));
			httpRequest.Method = "GET";
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("Accept-Charset", "UTF-8");
			httpRequest.Accept = "application/atom+xml,application/xml";

			return httpRequest;
		}

		//https://msdn.microsoft.com/ja-jp/library/azure/dd179451.aspx

		/// <summary>
		/// 書き込み用リクエストビルダー
		/// </summary>
		/// <returns>リクエスト</returns>
		/// <param name="container">URL+ファイル名</param>
		/// <param name="contentType">コンテントタイプ</param>
		/// <param name="contentLength">コンテントレングス</param>
		public HttpWebRequest BuilPutBlobRequest(string container, 
												 string contentType,
												 long contentLength,
												 string leaseID)
		{
			// The blob type is sent as a header and also listed in the signed header block, so
			// both uses read this one variable.
			var appPath = "BlockBlob";//blob type
			var finalRequestString = container ?? "";//コンテナパス

			var sb = new StringBuilder ();
			// Put Blob takes no query parameters, so the canonical resource is just the path.
			sb.AppendFormat ("{0}", container);

			var canonicalizedString = sb.ToString();
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);

			//署名用ヘッダの生成
			//https://msdn.microsoft.com/ja-jp/library/azure/dd179451.aspx
			var authHeaderString = string.Format ("x-ms-blob-content-type:{2}\nx-ms-blob-type:{3}\nx-ms-date:{0}{4}\nx-ms-version:{1}", 
				requestDateTime,
				StorageRESTUtilities.MSVersion,
				contentType,
				appPath,
				string.IsNullOrEmpty(leaseID) ? "" : "\nx-ms-lease-id:" + leaseID);

			// The header block built above replaces the default date/version block. It must
			// therefore list every x-ms- header sent below, in ascending name order:
			// blob-content-type, blob-type, date, lease-id (only when given), then version. A
			// header added to the request but not to this block makes the signature fail.
			// contentLength fills the signed Content-Length slot; for example, 1024 bytes signs
			// "1024".
			var authHeader = restUtilities.CreateAuthorizationHeader("PUT", canonicalizedString, requestDateTime, authHeaderString, contentLength.ToString());

			//通信用ヘッダの生成
			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.BlobEndPoint + finalRequestString));
			httpRequest.Method = "PUT";
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			// No body is written here. The caller must write exactly contentLength bytes to
			// GetRequestStream before calling GetResponse.
			httpRequest.ContentLength = contentLength;
			httpRequest.Headers.Add("x-ms-blob-type", appPath);
			// The content type travels in x-ms-blob-content-type rather than Content-Type, which
			// keeps the signed Content-Type slot empty as CreateAuthorizationHeader lays it out.
			httpRequest.Headers.Add("x-ms-blob-content-type", contentType);
			if (!string.IsNullOrEmpty(leaseID))
			{
				// The lease header is added under the same condition as its line in the signed
				// block, so the two stay in step.
				httpRequest.Headers.Add("x-ms-lease-id", leaseID);
			}

			return httpRequest;
		}

		///<summary>
		///基本的に使ってはダメ
		/// v201402:基本BOTH認証
		///</summary>
		public HttpWebRequest UploadBlob()
		{
			//template
			var appPath = "BlockBlob";//blob type

			var requestDateTime = System.DateTime.UtcNow.ToString("R");
			var msVersion = StorageRESTUtilities.MSVersion;
			var contentType = "text/plain";

			var canonicalizedHeaders = string.Format("x-ms-blob-content-type:{0}\nx-ms-blob-type:{1}\nx-ms-date:{2}\nx-ms-version:{3}", contentType, appPath, requestDateTime, msVersion);
			var resourceName = "testpublicblob/testtext2.txt";
			var canonicalizedResource = string.Format("/{0}/{1}", restUtilities.StorageAccountName, resourceName);
			var httpMethod = "PUT";

			var filePath = "x:\\download.png";
			// Only the file's byte count is used; the file's contents are not attached to the
			// request.
			var contentLength = System.IO.File.ReadAllBytes(filePath).Length;

			// The string to sign is assembled here rather than through CreateAuthorizationHeader.
			// It has the method, two empty slots (encoding, language), the length, eight empty
			// slots (MD5 through Range), the headers, and then "/account/resource".
			var signatureString = string.Format("{0}\n\n\n{1}\n\n\n\n\n\n\n\n\n{2}\n{3}", httpMethod,
				contentLength,
				canonicalizedHeaders,
				canonicalizedResource);

			var authHeader = restUtilities.SignAuthorizationHeader (signatureString);

			//https://msdn.microsoft.com/ja-jp/library/azure/dd179428.aspx
			//https://msdn.microsoft.com/en-us/library/azure/dd179428.aspx
			var httpRequest = (HttpWebRequest)WebRequest.Create(restUtilities.BlobEndPoint + resourceName);
			httpRequest.Method = httpMethod;
			httpRequest.Headers["x-ms-blob-content-type"] = contentType;
			httpRequest.Headers["x-ms-blob-type"] = appPath;
			httpRequest.Headers["x-ms-date"] = requestDateTime;
			httpRequest.Headers["x-ms-version"] = msVersion;
			httpRequest.Headers["Authorization"] = authHeader;

			httpRequest.ContentLength = contentLength;

			return httpRequest;
		}


		/// <summary>
		/// Getting a lease
		/// </summary>
		/// <returns>The lease blob request.</returns>
		public HttpWebRequest BuildLeaseBlobRequest(
			string container,
			string newLeaseID)
		{
			// Acquires a lease: the request is a PUT with "?comp=lease", and the lease settings
			// are sent only as headers.
			var finalRequestString = container + "?comp=lease";

			var requestURIParameters = new SortedDictionary<string, string> {
				{ "comp", "lease" }
			};

			var sb = new StringBuilder ();
			sb.AppendFormat ("{0}", container);

			foreach (var kv in requestURIParameters) {
				sb.Append ("\n");
				sb.Append (string.Format ("{0}:{1}", kv.Key, kv.Value));
			}

			var canonicalizedString = sb.ToString();
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);

			// The header names are in ascending order. "acquire" and "15" (seconds) appear here
			// and again in the headers added below, so both places must change together.
			// newLeaseID is the id the caller proposes for the lease.
			var authHeaderString = string.Format("x-ms-date:{0}" + 
				"\nx-ms-lease-action:{2}" +
				"\nx-ms-lease-duration:{3}" +
				"\nx-ms-proposed-lease-id:{4}" +
				"\nx-ms-version:{1}",
				requestDateTime,
				StorageRESTUtilities.MSVersion,
				"acquire",
				"15",//15 to 60
				newLeaseID);

			// "0" signs the Content-Length of the empty body, matching ContentLength = 0 below.
			var authHeader = restUtilities.CreateAuthorizationHeader("PUT", canonicalizedString, requestDateTime, authHeaderString, "0");

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.BlobEndPoint + finalRequestString));
			httpRequest.Method = "PUT";
			httpRequest.ContentLength = 0;//empty body
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("x-ms-lease-action", "acquire");
			httpRequest.Headers.Add("x-ms-lease-duration", "15");
			httpRequest.Headers.Add("x-ms-proposed-lease-id", newLeaseID);

			return httpRequest;
		}

		/// <summary>
		/// リースしている奴でないとエラー
		/// </summary>
		/// <returns>The set blob metadata request.</returns>
		public HttpWebRequest BuildSetBlobMetadataRequest(
			string container,
			string metaName,
			string metaValue)
		{
			var finalRequestString = container + "?comp=metadata";

			var requestURIParameters = new SortedDictionary<string, string> {
				{ "comp", "metadata" }
			};

			var sb = new StringBuilder ();
			sb.AppendFormat ("{0}", container);

			foreach (var kv in requestURIParameters) {
				sb.Append ("\n");
				sb.Append (string.Format ("{0}:{1}", kv.Key, kv.Value));
			}

			var canonicalizedString = sb.ToString();
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);

			// The metadata pair is signed as "x-ms-meta-name:value" between date and version. That
			// order holds because "meta" sorts after "date" and before "version". metaName is used
			// unchanged in both places, so the signed name and the sent name are the same text.
			var authHeaderString = string.Format("x-ms-date:{0}" + 
				"\nx-ms-meta-{2}:{3}" +
				"\nx-ms-version:{1}",
				requestDateTime,
				StorageRESTUtilities.MSVersion,
				metaName,
				metaValue);

			var authHeader = restUtilities.CreateAuthorizationHeader("PUT", canonicalizedString, requestDateTime, authHeaderString, "0");

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.BlobEndPoint + finalRequestString));
			httpRequest.Method = "PUT";
			httpRequest.ContentLength = 0;//empty body
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);

			// One call sends one metadata pair. Set Blob Metadata replaces the blob's whole
			// metadata set with the pairs sent, so any other existing pairs are dropped.
			httpRequest.Headers.Add("x-ms-meta-" + metaName, metaValue);

			return httpRequest;
		}

		/// <summary>
		/// スナップショット作成
		/// </summary>
		/// <returns>The blob snapshot request.</returns>
		/// <param name="container">Container.</param>
		public HttpWebRequest BuildSnapshotBlobRequest(
			string container)
		{
			var finalRequestString = container + "?comp=snapshot";

			var requestURIParameters = new SortedDictionary<string, string> {
				{ "comp", "snapshot" }
			};

			var sb = new StringBuilder ();
			sb.AppendFormat ("{0}", container);

			foreach (var kv in requestURIParameters) {
				sb.Append ("\n");
				sb.Append (string.Format ("{0}:{1}", kv.Key, kv.Value));
			}

			var canonicalizedString = sb.ToString();
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			// An empty override keeps the default x-ms-date/x-ms-version block, since no other
			// x-ms- headers are sent. "0" is the empty body length.
			var authHeader = restUtilities.CreateAuthorizationHeader("PUT", canonicalizedString, requestDateTime, "", "0");

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.BlobEndPoint + finalRequestString));
			httpRequest.Method = "PUT";
			httpRequest.ContentLength = 0;//empty body
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);

			return httpRequest;
		}

		/// <summary>
		/// The delete blob request.
		/// </summary>
		/// <returns>The delete blob request.</returns>
		/// <param name="container">Container.</param>
		/// <param name="snapshot">If set, casts the delete to the given snapshot.</param>
		public HttpWebRequest BuildDeleteBlobRequest(
			string container,
			System.DateTime? snapshot = null)
		{
			var finalRequestString = container ?? "";
			var requestURIParameters = new SortedDictionary<string, string> ();

			if (snapshot != null) 
			{
				finalRequestString += "?snapshot=" + snapshot.Value.ToString ("O", CultureInfo.InvariantCulture);
				// With a snapshot value, only that snapshot is addressed, and it is signed as
				// "snapshot:value" after the path. Without one, the base blob is addressed.
				requestURIParameters.Add ("snapshot", snapshot.Value.ToString ("O", CultureInfo.InvariantCulture));
			}

			var sb = new StringBuilder ();
			sb.AppendFormat ("{0}", container);

			foreach (var kv in requestURIParameters) {
				sb.Append ("\n");
				sb.Append (string.Format ("{0}:{1}", kv.Key, kv.Value));
			}

			var canonicalizedString = sb.ToString();
			var requestDateTime = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			// No content length is passed, so the signed Content-Length slot stays empty for this
			// request, which has no body.
			var authHeader = restUtilities.CreateAuthorizationHeader("DELETE", canonicalizedString, requestDateTime);

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.BlobEndPoint + finalRequestString));
			httpRequest.Method = "DELETE";
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("Accept-Charset", "UTF-8");
			httpRequest.Accept = "application/atom+xml,application/xml";

			return httpRequest;
		}
	}
}
