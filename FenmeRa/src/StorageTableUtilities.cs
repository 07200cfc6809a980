/*
 * Builds signed HttpWebRequest objects for table storage: listing tables, querying entities with
 * OData options, fetching one entity by its keys, and inserting one entity. Each method signs only
 * the resource path (the table name plus any parentheses) and never the query string. Signing goes
 * through a StorageRESTUtilities created with IsTableStorage true. Every request asks for JSON
 * with minimal metadata. The read requests are returned unsent. The insert request already has its
 * body written, so the caller only has to get the response.
 */
using System.Net;
using System.Text;
using System.Globalization;

namespace FenmeRa
{
	public class StorageTableUtilities
	{
		/// <summary>
		/// Because IsTableStorage is true, POST and PUT are signed with the content type
		/// "application/json", which must equal the ContentType actually sent.
		/// </summary>
		private readonly StorageRESTUtilities restUtilities;

		/// <summary>
		/// The constructors differ only in where the account data comes from; here it is looked up
		/// through KeyPointLists.Storage by serverIndex.
		/// </summary>
		public StorageTableUtilities(int serverIndex)
		{
			restUtilities = new StorageRESTUtilities(KeyPointLists.Storage.GetStorageAccountName(serverIndex),
				KeyPointLists.Storage.GetStorageKey(serverIndex),
				KeyPointLists.Storage.GetBlobEndPoint(serverIndex),
				KeyPointLists.Storage.GetTableEndPoint(serverIndex),
				KeyPointLists.Storage.GetQueueEndPoint(serverIndex), true);
		}

		public StorageTableUtilities(string storageAccountName, string storageKey, string blobEndPoint, string tableEndPoint, string queueEndPoint)
		{
			restUtilities = new StorageRESTUtilities (storageAccountName,
				storageKey, 
				blobEndPoint,
				tableEndPoint,
				queueEndPoint, true);
		}

		/// <summary>
		/// テーブル一覧取得
		/// </summary>
		/// <returns>The query tables request.</returns>
		public HttpWebRequest BuildQueryTablesRequest()
		{
			// Signed as "/account/Tables"; the URL concatenation needs TableEndPoint to end with
			// "/".
			var resource = string.Format(@"{0}", "Tables");
			var requestDateTime = System.DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			var authHeader = restUtilities.CreateAuthorizationHeader("GET", resource, requestDateTime);

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.TableEndPoint + resource));
			httpRequest.Method = "GET";
			httpRequest.ContentLength = 0;
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("Accept-Charset", "UTF-8");
			httpRequest.Accept = "application/json;odata=minimalmetadata";
			httpRequest.Headers.Add("DataServiceVersion", "3.0;NetFx");
			httpRequest.Headers.Add("MaxDataServiceVersion", "3.0;NetFx");

			return httpRequest;
		}


		public HttpWebRequest BuildGetEntityFilterRequest(string tableName,
			string filterText,
			string topText,
			string selectText)
		{
			// The "()" suffix addresses the table's entity set; for example, "Users" is signed as
			// "/account/Users()".
			var resource = string.Format(@"{0}()", tableName);

			var finalRequestString = string.Format(@"{0}?", resource);

			if (!string.IsNullOrEmpty (filterText)) 
			{
				// filterText is inserted as given, with no escaping, for example "PartitionKey eq
				// 'a'".
				finalRequestString += string.Format (@"$filter={0}", filterText);
			}

			if (!string.IsNullOrEmpty (topText)) 
			{
				// A "&" is added only when something already follows the "?". For example, an
				// empty filter, top "5" and select "Name" give "Users()?$top=5&$select=Name". With
				// all three empty, a bare trailing "?" is left.
				if (finalRequestString.LastIndexOf ('?') != finalRequestString.Length - 1) 
				{
					finalRequestString += "&";
				}

				finalRequestString += string.Format (@"$top={0}", topText);
			}


			if (!string.IsNullOrEmpty (selectText)) 
			{
				if (finalRequestString.LastIndexOf ('?') != finalRequestString.Length - 1) 
				{
					finalRequestString += "&";
				}

				finalRequestString += string.Format (@"$select={0}", selectText);
			}


			var requestDateTime = System.DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			// Only resource is signed; the query options after "?" are not part of the signature.
			var authHeader = restUtilities.CreateAuthorizationHeader("GET", resource, requestDateTime);

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.TableEndPoint + finalRequestString));
			httpRequest.Method = "GET";
			httpRequest.ContentLength = 0;
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("Accept-Charset", "UTF-8");
			httpRequest.Accept = "application/json;odata=minimalmetadata";
			httpRequest.Headers.Add("DataServiceVersion", "3.0;NetFx");
			httpRequest.Headers.Add("MaxDataServiceVersion", "3.0;NetFx");

			return httpRequest;
		}

		public HttpWebRequest BuildGetEntityRequest(string tableName,
													string partitionKey,
													string rowKey)
		{
			// Key values are escaped and placed between single quotes; the same text is both signed
			// and requested, so the two always agree.
			var resource = string.Format(@"{0}(PartitionKey='{1}',RowKey='{2}')", tableName, System.Uri.EscapeDataString(partitionKey), System.Uri.EscapeDataString(rowKey));
			// Example: table "Users" with keys "p1" and "r 1" gives
			// "Users(PartitionKey='p1',RowKey='r%201')". A null key makes EscapeDataString throw
			// before anything is signed.
			var requestDateTime = System.DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			var authHeader = restUtilities.CreateAuthorizationHeader("GET", resource, requestDateTime);

			var httpRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(restUtilities.TableEndPoint + resource));
			httpRequest.Method = "GET";
			httpRequest.ContentLength = 0;
			httpRequest.Headers.Add("x-ms-date", requestDateTime);
			httpRequest.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("Accept-Charset", "UTF-8");
			httpRequest.Accept = "application/json;odata=minimalmetadata";
			httpRequest.Headers.Add("DataServiceVersion", "3.0;NetFx");
			httpRequest.Headers.Add("MaxDataServiceVersion", "3.0;NetFx");

			return httpRequest;
		}

		public HttpWebRequest BuildInsertEntityRequest(string tableName,
													   string serializedObject)
		{
			var resource = string.Format(@"{0}", tableName);
			var requestDateTime = System.DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);

			// tableName is signed while resource is requested. They are the same text here,
			// because resource is formatted from tableName alone.
			var authHeader = restUtilities.CreateAuthorizationHeader("POST", tableName, requestDateTime);

			var httpRequest = (HttpWebRequest)WebRequest.Create (new System.Uri (restUtilities.TableEndPoint + resource));
			httpRequest.Method = "POST";
			// This 0 is replaced by the real byte count before the stream is opened.
			httpRequest.ContentLength = 0;
			httpRequest.Headers.Add ("x-ms-date", requestDateTime);
			httpRequest.Headers.Add ("x-ms-version", StorageRESTUtilities.MSVersion);
			httpRequest.Headers.Add("Authorization", authHeader);
			httpRequest.Headers.Add("Accept-Charset", "UTF-8");
			httpRequest.Accept = "application/json;odata=minimalmetadata";
			httpRequest.Headers.Add("DataServiceVersion", "3.0;NetFx");
			httpRequest.Headers.Add("MaxDataServiceVersion", "3.0;NetFx");

			// ContentLength counts UTF-8 bytes, not characters; for example, {"k":"é"} is 9
			// characters but 10 bytes.
			var bytes = Encoding.UTF8.GetBytes(serializedObject);
			httpRequest.ContentType = "application/json";
			httpRequest.ContentLength = bytes.Length;

			// The body is written here, so every property and header must already be set. After
			// GetRequestStream, HttpWebRequest rejects further changes, and the caller's next step
			// is GetResponse.
			using (var requestStream = httpRequest.GetRequestStream())
			{
				requestStream.Write(bytes, 0, bytes.Length);
			}

			return httpRequest;
		}
	}
}
