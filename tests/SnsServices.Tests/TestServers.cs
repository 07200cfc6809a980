/*
 * Test helpers that build storage requests through the project's utility classes, send them to
 * server index 0, and assert on the returned status codes; the assembly attribute makes the tests
 * run one at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using FenmeRa;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SnsServices.Tests
{
	/// <summary>
	/// Sends the project's own requests to the stand-in servers that the README test command starts.
	/// </summary>
	public static class TestServers
	{
		public const int ServerIndex = 0;

		public static string NewId(string prefix)
		{
			// Appends the first 12 hex digits of a dash-free GUID to the prefix, giving names such
			// as prefix plus 12 characters.
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		public static (HttpStatusCode status, string body, WebHeaderCollection headers) Send(HttpWebRequest request)
		{
			try
			{
				using (var response = (HttpWebResponse)request.GetResponse())
				{
					return (response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd(), response.Headers);
				}
			}
			catch (WebException e) when (e.Response is HttpWebResponse response)
			{
				// Error statuses arrive as a WebException, so the response is read here and
				// callers can assert on them; failures without an HTTP response still throw.
				return (response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd(), response.Headers);
			}
		}

		public static void InsertEntity(string table, object entity)
		{
			var tables = new StorageTableUtilities(ServerIndex);
			if (table != "Tables")
			{
				var created = Send(tables.BuildInsertEntityRequest("Tables", JsonConvert.SerializeObject(new { TableName = table }))).status;
				// Conflict is accepted because the table may already exist from an earlier insert.
				Assert.True(created == HttpStatusCode.Created || created == HttpStatusCode.Conflict, created.ToString());
			}
			Assert.Equal(HttpStatusCode.Created, Send(tables.BuildInsertEntityRequest(table, JsonConvert.SerializeObject(entity))).status);
		}

		public static void PutBlob(string path, string text, string leaseID = "")
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			// The length passed is the UTF-8 byte count, not the character count.
			var request = new StorageBlobUtilities(ServerIndex).BuilPutBlobRequest(path, "text/plain", bytes.Length, leaseID);
			using (var stream = request.GetRequestStream())
			{
				// The body must be written before Send calls GetResponse.
				stream.Write(bytes, 0, bytes.Length);
			}
			Assert.Equal(HttpStatusCode.Created, Send(request).status);
		}
	}
}
