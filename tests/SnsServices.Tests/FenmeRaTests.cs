/*
 * Builds requests with the FenmeRa helper classes and sends them to the test server chosen by
 * ServerIndex, through the TestServers helpers Send, InsertEntity, PutBlob and NewId. The table
 * and blob tests create their own entities and blobs and check the service's reply to each built
 * request. The SharedKey test instead compares headers with Sign, an independent HMAC over the
 * expected string-to-sign. The game API test takes one account through login, user, money, policy
 * and last-login requests in order, each step using ids returned earlier.
 */
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using FenmeRa;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static SnsServices.Tests.TestServers;

namespace SnsServices.Tests
{
	public class FenmeRaTests
	{
		[Fact]
		public void TableRequestsCreateInsertQueryAndGetEntities()
		{
			var table = NewId("T");
			var tables = new StorageTableUtilities(ServerIndex);
			InsertEntity(table, new { PartitionKey = "p", RowKey = "1", Score = 100 });
			InsertEntity(table, new { PartitionKey = "p", RowKey = "2", Score = 300 });
			InsertEntity(table, new { PartitionKey = "p", RowKey = "3", Score = 200 });
			InsertEntity(table, new { PartitionKey = "p q", RowKey = "é 100%", Score = 400 });

			Assert.Contains(table, Send(tables.BuildQueryTablesRequest()).body);
			Assert.Equal(300, (int)JObject.Parse(Send(tables.BuildGetEntityRequest(table, "p", "2")).body)["Score"]);
			Assert.Equal(400, (int)JObject.Parse(Send(tables.BuildGetEntityRequest(table, "p q", "é 100%")).body)["Score"]);

			// Scores 300, 200 and 400 pass the filter, which is passed already percent-encoded. A
			// top of "1" keeps one row, expected to be p/2, the first by partition and row key.
			// Only RowKey is selected, so Score is absent.
			var rows = (JArray)JObject.Parse(Send(tables.BuildGetEntityFilterRequest(table, "Score%20gt%20150", "1", "RowKey")).body)["value"];
			Assert.Single(rows);
			Assert.Equal("2", (string)rows[0]["RowKey"]);
			Assert.Null(rows[0]["Score"]);
		}

		[Fact]
		public void BlobRequestsPutListSnapshotLeaseAndDelete()
		{
			var blobs = new StorageBlobUtilities(ServerIndex);
			var name = "gamedata/" + NewId("blob") + ".txt";
			PutBlob(name, "first");
			Assert.Contains("<Name>gamedata</Name>", Send(blobs.BuildListContainersRequest()).body);

			Assert.Equal(HttpStatusCode.OK, Send(blobs.BuildSetBlobMetadataRequest(name, "owner", "tests")).status);
			var snapshotResponse = Send(blobs.BuildSnapshotBlobRequest(name));
			Assert.Equal(HttpStatusCode.Created, snapshotResponse.status);
			// RoundtripKind keeps the header's time as UTC, so it can be passed back to select the
			// snapshot, whose content is still "first".
			var snapshot = DateTime.Parse(snapshotResponse.headers["x-ms-snapshot"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			PutBlob(name, "second");

			Assert.Equal("second", Send(blobs.BuildGetBlobRequest(name)).body);
			Assert.Equal("first", Send(blobs.BuildGetBlobRequest(name, snapshot)).body);
			var listed = Send(blobs.BuildListBlobRequest("gamedata", "", "snapshots,metadata")).body;
			Assert.Contains("<Snapshot>", listed);
			Assert.Contains("<owner>tests</owner>", listed);
			// Substring(9) drops "gamedata/"; the listing with this value must succeed and leave
			// the blob's own name out.
			var page = Send(blobs.BuildListBlobRequest("gamedata", name.Substring(9) + "+~"));
			Assert.Equal(HttpStatusCode.OK, page.status);
			Assert.DoesNotContain("<Name>" + name.Substring(9) + "</Name>", page.body);

			// The snapshot is deleted before the base blob; both give 202 Accepted, and the blob
			// is then gone.
			Assert.Equal(HttpStatusCode.Accepted, Send(blobs.BuildDeleteBlobRequest(name, snapshot)).status);
			Assert.Equal(HttpStatusCode.Accepted, Send(blobs.BuildDeleteBlobRequest(name)).status);
			Assert.Equal(HttpStatusCode.NotFound, Send(blobs.BuildGetBlobRequest(name)).status);

			var leased = "gamedata/" + NewId("lease") + ".txt";
			PutBlob(leased, "leased");
			var leaseId = Guid.NewGuid().ToString();
			Assert.Equal(HttpStatusCode.Created, Send(blobs.BuildLeaseBlobRequest(leased, leaseId)).status);
			PutBlob(leased, "written under the lease", leaseId);
			Assert.Equal("written under the lease", Send(blobs.BuildGetBlobRequest(leased)).body);
			// The write carrying the lease id succeeded, while a delete without it gets 412.
			Assert.Equal(HttpStatusCode.PreconditionFailed, Send(blobs.BuildDeleteBlobRequest(leased)).status);
		}

		/// <summary>
		/// HMAC-SHA256 keyed with the base64-decoded storage key over the UTF-8 text, formatted as
		/// "SharedKey account:signature".
		/// </summary>
		private static string Sign(string text)
		{
			using (var hmac = new HMACSHA256(Convert.FromBase64String(KeyPointLists.Storage.GetStorageKey(ServerIndex))))
			{
				return "SharedKey devstoreaccount1:" + Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}

		[Fact]
		public void SharedKeySignsTheTableAndBlobLayouts()
		{
			const string date = "Sun, 13 Dec 2026 10:00:00 GMT";
			var key = KeyPointLists.Storage.GetStorageKey(ServerIndex);
			// The last argument picks the layout: true gives the table string-to-sign, false gives
			// the blob one.
			var table = new StorageRESTUtilities("devstoreaccount1", key, "", "", "", true);
			var blob = new StorageRESTUtilities("devstoreaccount1", key, "", "", "", false);

			Assert.Equal(Sign("POST\n\napplication/json\n" + date + "\n/devstoreaccount1/Tables"), table.CreateAuthorizationHeader("POST", "Tables", date));
			Assert.Equal(Sign("GET\n\n\n" + date + "\n/devstoreaccount1/T()"), table.CreateAuthorizationHeader("GET", "T()", date));
			// Blob layout: the verb, then eleven standard header slots with content length "0" in
			// the third. Then come x-ms-date and x-ms-version 2014-02-14, filled in because the
			// headers argument is empty, followed by the account path and the comp:snapshot line
			// from the resource.
			Assert.Equal(Sign("PUT\n\n\n0\n\n\n\n\n\n\n\n\nx-ms-date:" + date + "\nx-ms-version:2014-02-14\n/devstoreaccount1/c/b\ncomp:snapshot"),
				blob.CreateAuthorizationHeader("PUT", "c/b\ncomp:snapshot", date, "", "0"));
			// Headers that are given replace the date and version lines, and this GET's length "5"
			// leaves its slot empty.
			Assert.Equal(Sign("GET\n\n\n\n\n\n\n\n\n\n\n\nx-ms-a:1\n/devstoreaccount1/c/b"),
				blob.CreateAuthorizationHeader("GET", "c/b", date, "x-ms-a:1", "5"));
			Assert.Throws<ArgumentNullException>(() => blob.SignAuthorizationHeader(""));
		}

		private static string Write(HttpWebRequest request)
		{
			var response = Send(request);
			Assert.True((int)response.status < 300, response.status + " " + response.body);
			return response.body;
		}

		[Fact]
		public void GameApiRequestsKeepLoginUserMoneyPolicyAndLastLogin()
		{
			var sql = new SqlUtilities(ServerIndex);
			var loginId = NewId("sql");
			// Expects 404 before the insert and 409 on a repeated insert of the same id.
			Assert.Equal(HttpStatusCode.NotFound, Send(sql.BuildGetLoginInfoRequest(loginId)).status);
			var inserted = JsonConvert.DeserializeObject<SqlUtilities.LoginInfoData>(Write(sql.BuildInsertLoginInfoRequest(loginId)));
			Assert.Equal(HttpStatusCode.Conflict, Send(sql.BuildInsertLoginInfoRequest(loginId)).status);
			var login = JsonConvert.DeserializeObject<SqlUtilities.LoginInfoData>(Write(sql.BuildGetLoginInfoRequest(loginId)));
			Assert.Equal(inserted.CommonId, login.CommonId);

			Write(sql.BuildInsertUserInfoRequest(login.CommonId, login.LastId, "nick"));
			// A LastId that does not match gives 404.
			Assert.Equal(HttpStatusCode.NotFound, Send(sql.BuildGetUserInfoRequest(login.CommonId, "someone-else")).status);
			var money = JsonConvert.DeserializeObject<SqlUtilities.UserMoneyData>(Write(sql.BuildUpdateUserMoneyRequest(login.CommonId, login.LastId, 150, 50, "test")));
			Write(sql.BuildUpdateUserPolicyRequest(login.CommonId, login.LastId, true));
			var user = JsonConvert.DeserializeObject<SqlUtilities.UserInfoData>(Write(sql.BuildGetUserInfoRequest(login.CommonId, login.LastId)));
			Assert.Equal("nick", user.NickName);
			Assert.True(user.Policy && user.Encrypted);
			Assert.Equal(money.Money, user.Money);
			Assert.NotEqual("150", user.Money);
			// Two Encrypt calls on the same text differ, so the stored money is checked against
			// what the update returned, not a fresh Encrypt.
			Assert.NotEqual(ApiRESTUtilities.Encrypt("150"), ApiRESTUtilities.Encrypt("150"));
			var last = JsonConvert.DeserializeObject<SqlUtilities.UserLastData>(Write(sql.BuildGetUserLastRequest(login.CommonId, login.LastId)));
			Assert.Equal(login.LastId, last.Id);

			var wrongKey = new SqlUtilities("not-the-hash-key", KeyPointLists.Api.GetEndPoint(ServerIndex));
			Assert.Equal(HttpStatusCode.Forbidden, Send(wrongKey.BuildGetLoginInfoRequest(loginId)).status);
			// A malformed endpoint makes the builder return null rather than throw.
			Assert.Null(new SqlUtilities("key", "not a uri").BuildGetLoginInfoRequest(loginId));
		}
	}
}
