/*
 * Wraps remote calls in four client classes, for login and registration, maintenance and version
 * information, news with per-user read flags, and a saved-data document. Each blocking method
 * sends a request, reads the response body as JSON and stores the result in public fields or
 * properties of the instance. Any failure is rethrown as SnsException, whose Status tells the
 * caller what kind of step failed. Each class also offers Start variants that run one operation on
 * a new background thread. Those variants refuse to start while an earlier operation is still
 * running, and the worker catches any error into the exception field instead of letting it escape.
 * Callers poll IsRunning until it is false, then check IsSuccess or IsFailed and read the stored
 * results.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using FenmeRa;

namespace SnsUtilities {
	/// <summary>
	/// Carries a Status category next to the message, so callers can branch on the kind of failure
	/// and not on the message text.
	/// </summary>
	public class SnsException : Exception {
		public enum Status {
			Nothing,
			ArgException,
			UploadException,
			DownloadException,
			NetworkException,
			EmptyException,
			ProccessException,
			LocalAccessException,
			TimeoutException,
			MaintenanceException,
			InitializeException,
			ConflictException,
			StartError,
		}
		/// <summary>
		/// Stays Nothing when one of the constructors without a Status argument is used.
		/// </summary>
		public Status status = Status.Nothing;


		public SnsException() : base() {
		}
		public SnsException(string message) : base(message){
		}
		public SnsException(string message, Exception inner) : base(message){
		}
		public SnsException(Status requestType) : base(){
			status = requestType;
		}
		public SnsException(Status requestType, string message) : base(message){
			status = requestType;
		}
		public SnsException(Status requestType, string message, Exception inner) : base(message){
			status = requestType;
		}
	}

	public class LoginUtilities {
		public string CommonId {get; set;}
		public string ContactId {get; set;}
		public string UserId {get; set;}
		/// <summary>
		/// The only key sent by both the login lookup and the registration insert.
		/// </summary>
		private readonly string LoginId = "";
		private readonly int ServerIndex;

		private readonly SqlUtilities sqlUtilities;


		private Thread currentThread;
		public Exception exception;
		private bool RunningFlag {get; set;}

		/// <summary>
		/// A thread in any state other than Stopped counts as running, including Unstarted or
		/// blocked. RunningFlag can also keep the result true after the thread has stopped.
		/// </summary>
		public bool IsRunning { get {
				if( currentThread == null ) {
					return false;
				}
				if( currentThread.ThreadState != ThreadState.Stopped ) {
					return true;
				} else if( RunningFlag ) {
					return true;
				}
				return false;
			} 
		}
		/// <summary>
		/// Also true before any operation has run, because exception starts out null. The worker
		/// clears it only once it begins, so check IsRunning first.
		/// </summary>
		public bool IsSuccess { get { return (exception == null); } }
		public bool IsFailed { get { return (exception != null); } }

		/// <summary>
		/// Any failure while creating the request helper surfaces as ProccessException, carrying
		/// only the original message.
		/// </summary>
		public LoginUtilities(int targetServerIndex, string targetLoginId) {
			try {
				ServerIndex = targetServerIndex;
				LoginId = targetLoginId;
				sqlUtilities = new SqlUtilities(ServerIndex);

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}
		}


		/// <summary>
		/// Returns false without doing anything if an earlier operation on this instance is still
		/// running. Otherwise it returns true at once, and UserId, CommonId and ContactId are
		/// filled in when IsRunning turns false.
		/// </summary>
		public bool LoginStart (){
			if( IsRunning ) {
				return false;
			}
			RunningFlag = false;

			currentThread = new Thread(LoginSync);
			if(currentThread == null) {
				return false;
			}
			currentThread.Start();

			return true;
		}
		public bool RegisterStart (){
			if( IsRunning ) {
				return false;
			}
			RunningFlag = false;

			currentThread = new Thread(RegisterSync);
			if(currentThread == null) {
				return false;
			}
			currentThread.Start();

			return true;
		}

		/// <summary>
		/// Runs on the worker thread. The old exception is cleared first so a previous failure does
		/// not linger. Catching here matters because an unhandled exception on a thread would end
		/// the process.
		/// </summary>
		private void LoginSync() {
			exception = null;
			try {
				Login ();
			} catch (Exception ex) {
				exception = ex;
			}
			RunningFlag = false;
		}
		private void RegisterSync() {
			exception = null;
			try {
				Register ();
			} catch (Exception ex) {
				exception = ex;
			}
			RunningFlag = false;
		}

		/// <summary>
		/// Blocking lookup of the record for LoginId. The JSON body is read as LoginInfoData and
		/// its three ids are copied onto this instance. A 404 reply becomes EmptyException. Every
		/// other failure, including unreadable JSON, becomes NetworkException.
		/// </summary>
		public void Login ()
		{
			try {
				using var response = sqlUtilities.BuildGetLoginInfoRequest (LoginId).GetResponse();
				var jsonData = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				var exLoginInfo = JsonConvert.DeserializeObject<SqlUtilities.LoginInfoData>(jsonData);
				// UserId is taken from the LastId field of the reply.
				UserId = exLoginInfo.LastId;
				CommonId = exLoginInfo.CommonId;
				ContactId = exLoginInfo.ContactId;

			} catch (WebException ex) {
				// Response is null when no HTTP reply arrived at all, such as a name-resolution
				// failure or a timeout, so those cases fall through to NetworkException.
				var res = ex.Response as System.Net.HttpWebResponse;
				if (res != null && res.StatusCode == HttpStatusCode.NotFound) {
					throw new SnsException(SnsException.Status.EmptyException, ex.Message);
				}
				throw new SnsException (SnsException.Status.NetworkException, ex.Message);
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.NetworkException, ex.Message);
			}
		}

		/// <summary>
		/// Blocking insert of a record for LoginId. It succeeds only on 201 Created and then fills
		/// the same three ids from the reply body. A 409 Conflict reply becomes ConflictException,
		/// and anything else becomes NetworkException.
		/// </summary>
		public void Register ()
		{
			try {
				// The cast to HttpWebResponse is what exposes StatusCode for the Created check
				// below.
				using var response = (System.Net.HttpWebResponse)sqlUtilities.BuildInsertLoginInfoRequest (LoginId).GetResponse();
				if (response.StatusCode != HttpStatusCode.Created) {
					// This exception is thrown inside the try, so the general catch below catches
					// it and wraps it again, still with NetworkException status.
					throw new SnsException (SnsException.Status.NetworkException);
				}
				var jsonData = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				var exLoginInfo = JsonConvert.DeserializeObject<SqlUtilities.LoginInfoData>(jsonData);
				UserId = exLoginInfo.LastId;
				CommonId = exLoginInfo.CommonId;
				ContactId = exLoginInfo.ContactId;

			} catch (WebException ex) {
				var res = ex.Response as System.Net.HttpWebResponse;
				if (res != null && res.StatusCode == HttpStatusCode.Conflict) {
					throw new SnsException(SnsException.Status.ConflictException, ex.Message);
				}
				throw new SnsException (SnsException.Status.NetworkException, ex.Message);
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.NetworkException, ex.Message);
			}
		}
	}

	public class MaintenanceUtilities {
		private const string TableName = "Maintenance";
		private readonly int ServerIndex;
		private readonly StorageTableUtilities tableUtilities;
		private readonly ApiUtilities apiUtilities;
		/// <summary>
		/// Filled only by GetServerDate and always converted to UTC there.
		/// </summary>
		public DateTime serverDateTime;

		private Thread currentThread;
		public Exception exception;
		private bool RunningFlag {get; set;}

		public List<MaintenanceInfo> MaintenanceList {get; set;}
		public VersionInfo CurrentVersion {get; set;}

		public bool IsRunning { get {
				if( currentThread == null ) {
					return false;
				}
				if( currentThread.ThreadState != ThreadState.Stopped ) {
					return true;
				} else if( RunningFlag ) {
					return true;
				}
				return false;
			} 
		}
		public bool IsSuccess { get { return (exception == null); } }
		public bool IsFailed { get { return (exception != null); } }

		public MaintenanceUtilities(int targetServerIndex) {
			try {
				ServerIndex = targetServerIndex;
				tableUtilities = new StorageTableUtilities(ServerIndex);
				apiUtilities = new ApiUtilities(ServerIndex);

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}
		}

		/// <summary>
		/// Blocking GET of the server's current time, whose body is a JSON date. ToUniversalTime
		/// leaves a Utc value unchanged. It treats a Local or Unspecified value as local time and
		/// shifts it by this machine's offset. Every failure becomes NetworkException.
		/// </summary>
		public void GetServerDate (){
			try {
				using var response = apiUtilities.BuildBaseRequest ("GET", "Date", "datetimerequester", "").GetResponse();
				var jsonData = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				serverDateTime = JsonConvert.DeserializeObject<DateTime> (jsonData);
				serverDateTime = serverDateTime.ToUniversalTime ();

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.NetworkException, ex.Message);
			}
		}

		/// <summary>
		/// Downloads every row of the Maintenance table, since the filter is empty, and converts
		/// each window's start and end to UTC. Request failures become DownloadException, and
		/// parsing failures become ProccessException.
		/// </summary>
		public void GetMaintenanceList(DateTime? targetDateTime = null) {
			string jsonResult;
			try {
				var query = "";
				using (var response = tableUtilities.BuildGetEntityFilterRequest (TableName, query, "", "").GetResponse ()) {
					jsonResult = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				}
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.DownloadException, ex.Message);
			}

			try {
				RecivieMaintenanceInfo exMaintenanceInfo = JsonConvert.DeserializeObject<RecivieMaintenanceInfo> (jsonResult);
				MaintenanceList = exMaintenanceInfo.Value;
				// If the reply has no value array, MaintenanceList is null and this loop throws.
				// That error surfaces as ProccessException.
				foreach (MaintenanceInfo item in MaintenanceList) {
					item.StartDate = item.StartDate.ToUniversalTime ();
					item.EndDate = item.EndDate.ToUniversalTime ();
				}
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}
		}

		/// <summary>
		/// Stores the newest version of the given release partition in CurrentVersion. Errors from
		/// GetLastVersionInfo propagate unchanged.
		/// </summary>
		public void DownloadCurrentVersionInfo (string releaseMode = "Public"){
			CurrentVersion = GetLastVersionInfo (ServerIndex, releaseMode);
		}

		public class MaintenanceInfo {
			public string PartitionKey {get; set;}
			public string RowKey {get; set;}
			public string Id {get; set;}
			public DateTime StartDate {get; set;}
			public DateTime EndDate {get; set;}
			public string Message {get; set;}
		}
		/// <summary>
		/// Envelope of a table query reply. Json.NET matches the reply's "value" key to Value
		/// because its property matching ignores case.
		/// </summary>
		public class RecivieMaintenanceInfo {
			[Newtonsoft.Json.JsonProperty(@"odata.metadata")]
			public string Metadata {get; set;}
			public List<MaintenanceInfo> Value {get; set;}
		}

		public class VersionInfo {
			public string PartitionKey {get; set;}
			public string RowKey {get; set;}
			public string Versioning {get; set;}
			public DateTime ReleaseDate {get; set;}
		}
		public class RecivieVersionInfo {
			[Newtonsoft.Json.JsonProperty(@"odata.metadata")]
			public string Metadata {get; set;}
			public List<VersionInfo> Value {get; set;}
		}

		/// <summary>
		/// Fetches the Version table, optionally filtered by partition, and returns the entry with
		/// the latest ReleaseDate. For example, "Public" becomes PartitionKey%20eq%20'Public'. A
		/// quote is doubled as OData literal syntax requires, so a'b becomes 'a''b'. A null or
		/// empty mode sends no filter and searches every partition.
		/// </summary>
		private static VersionInfo GetLastVersionInfo(int serverIndex, string releaseMode) {
			string jsonResult;
			try {
				if (!string.IsNullOrEmpty(releaseMode)) {
					releaseMode = "PartitionKey%20eq%20'" + releaseMode.Replace("'", "''") + "'";
				} else {
					releaseMode = "";
				}

				using (var response = new StorageTableUtilities (serverIndex).BuildGetEntityFilterRequest ("Version", releaseMode, "", "").GetResponse ()) {
					jsonResult = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				}
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.DownloadException, ex.Message);
			}

			try {
				RecivieVersionInfo exVersionInfo = JsonConvert.DeserializeObject<RecivieVersionInfo> (jsonResult);
				// This EmptyException is raised inside the try, so the catch below rewraps it.
				// Callers therefore see ProccessException carrying its message, and the same
				// happens when Value is null.
				if (exVersionInfo.Value.Count <= 0) {
					throw new SnsException (SnsException.Status.EmptyException);
				}

				// Newest first: the comparer returns 1 when version2 is later, so dates 2020-01-01 and
				// 2021-06-01 sort as 2021-06-01, 2020-01-01 and element 0 is the latest release.
				exVersionInfo.Value.Sort(delegate(VersionInfo version1, VersionInfo version2) {
					// The tick difference cannot overflow, because both values lie between 0 and
					// DateTime.MaxValue.Ticks, about 3.2e18, which fits in a long.
					if( (version2.ReleaseDate.Ticks - version1.ReleaseDate.Ticks) == 0 ) {
						return 0;
					} else if( (version2.ReleaseDate.Ticks - version1.ReleaseDate.Ticks) > 0 ) {
						return 1;
					}
					return -1;
				});

				return exVersionInfo.Value [0];
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}
		}

		public bool GetServerDateStart (){
			if( IsRunning ) {
				return false;
			}
			RunningFlag = false;

			currentThread = new Thread(GetServerDateSync);
			if(currentThread == null) {
				return false;
			}
			currentThread.Start();

			return true;
		}
		/// <summary>
		/// Despite its name, the worker this starts runs three downloads in a row.
		/// </summary>
		public bool GetMaintenanceListStart (){
			if( IsRunning ) {
				return false;
			}
			RunningFlag = false;

			currentThread = new Thread(GetMaintenanceListSync);
			if(currentThread == null) {
				return false;
			}
			currentThread.Start();

			return true;
		}
		public bool DownloadCurrentVersionInfoStart (string releaseMode = "Public"){
			if( IsRunning ) {
				return false;
			}
			RunningFlag = false;

			currentThread = new Thread(DownloadCurrentVersionInfoSync);
			if(currentThread == null) {
				return false;
			}
			// releaseMode travels to the worker as the thread's start object.
			currentThread.Start(releaseMode);

			return true;
		}
		private void GetServerDateSync() {
			exception = null;
			try {
				GetServerDate ();

			} catch (Exception ex) {
				exception = ex;
			}
			RunningFlag = false;
		}
		/// <summary>
		/// The order is version, then server date, then maintenance list. The first failure skips
		/// the remaining steps. Results from earlier steps stay set, and later ones keep their
		/// previous values.
		/// </summary>
		private void GetMaintenanceListSync() {
			exception = null;
			try {
				DownloadCurrentVersionInfo ();
				GetServerDate ();
				GetMaintenanceList ();

			} catch (Exception ex) {
				exception = ex;
			}
			RunningFlag = false;
		}
		/// <summary>
		/// Takes object to match a parameterized thread start. A non-string argument becomes null
		/// through as, which then means no filter, so every partition is searched.
		/// </summary>
		public void DownloadCurrentVersionInfoSync(object releaseMode) {
			exception = null;
			try {
				DownloadCurrentVersionInfo (releaseMode as string);
			} catch (Exception ex) {
				exception = ex;
			}
			RunningFlag = false;
		}

	}

	public class NewsUtilities {
		private const string TableName = "News";
		private const string ReadFlagTableName = "NewsReadFlag";
		private readonly int ServerIndex;
		private readonly StorageTableUtilities tableUtilities;

		/// <summary>
		/// Disclosed news from the last GetLatest call, sorted newest ModifiedDate first.
		/// </summary>
		public List<NewsInfo> latestNews;
		/// <summary>
		/// Local cache of this user's read flags. GetReadFlags replaces it, and SetReadFlag checks
		/// it before inserting and appends to it after.
		/// </summary>
		public List<NewsReadFlag> newsReadFlag;

		private Thread currentThread;
		public Exception exception;
		private bool RunningFlag {get; set;}

		public bool IsRunning { get {
				if( currentThread == null ) {
					return false;
				}
				if( currentThread.ThreadState != ThreadState.Stopped ) {
					return true;
				} else if( RunningFlag ) {
					return true;
				}
				return false;
			} 
		}
		public bool IsSuccess { get { return (exception == null); } }
		public bool IsFailed { get { return (exception != null); } }

		/// <summary>
		/// Used as the partition key for every read flag this instance reads or writes.
		/// </summary>
		private readonly string CommonId = "";
		public NewsUtilities(int targetServerIndex, string targetCommonId) {
			try {
				ServerIndex = targetServerIndex;
				tableUtilities = new StorageTableUtilities(ServerIndex);
				CommonId = targetCommonId;

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}
		}

		public class NewsInfo {
			public string PartitionKey {get; set;}
			public string RowKey {get; set;}
			public string Id {get; set;}
			public DateTime ModifiedDate {get; set;}
			public DateTime ReleaseDate {get; set;}
			public bool Disclosure {get; set;}
			public string Subject {get; set;}
			public string Body {get; set;}
		}
		public class RecivieNewsInfo {
			[Newtonsoft.Json.JsonProperty(@"odata.metadata")]
			public string Metadata {get; set;}
			public List<NewsInfo> Value {get; set;}
		}
		public class NewsReadFlag {
			public string PartitionKey {get; set;}
			public string RowKey {get; set;}
			public string NewsId {get; set;}
			public NewsReadFlag() {
			}
		}
		public class RecivieNewsReadedFlag {
			[Newtonsoft.Json.JsonProperty(@"odata.metadata")]
			public string Metadata {get; set;}
			public List<NewsReadFlag> Value {get; set;}
		}
		public enum NewsType {
			Announcements,
			Events,
			Maintenance
		}

		/// <summary>
		/// Fetches news marked Disclosure true, optionally narrowed by a date clause, and stores it
		/// sorted newest first. Request failures become DownloadException. Parse failures,
		/// including a missing value array, become ProccessException.
		/// </summary>
		public void GetLatest(DateTime? targetDateTime = null) {
			string jsonResult;
			try {
				var query = "(Disclosure%20eq%20true)";
				if (targetDateTime != null) {
					// The "O" round-trip format with the invariant culture keeps the timestamp
					// text identical on every machine; it is sent escaped as a datetime literal. The
					// clause narrows the disclosed items to those modified at or after the given time.
					query = query + "%20and%20(ModifiedDate%20ge%20datetime'" + Uri.EscapeDataString(((DateTime)targetDateTime).ToString("O", System.Globalization.CultureInfo.InvariantCulture)) + "')";
				}

				using (var response = tableUtilities.BuildGetEntityFilterRequest (TableName, query, "", "").GetResponse ()) {
					jsonResult = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				}
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.DownloadException, ex.Message);
			}

			try {
				RecivieNewsInfo exNews = JsonConvert.DeserializeObject<RecivieNewsInfo> (jsonResult);
				// Same descending comparison as the version sort. List.Sort is not stable, so
				// items with equal ModifiedDate may come out in any order.
				exNews.Value.Sort(delegate(NewsInfo news1, NewsInfo news2) {
					if( (news2.ModifiedDate.Ticks - news1.ModifiedDate.Ticks) == 0 ) {
						return 0;
					} else if( (news2.ModifiedDate.Ticks - news1.ModifiedDate.Ticks) > 0 ) {
						return 1;
					}
					return -1;
				});

				latestNews = exNews.Value;

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}
		}
		/// <summary>
		/// Fetches the flags in this user's partition and replaces the cache with them. The
		/// CommonId is quoted with embedded quotes doubled, and a null id is sent as the empty
		/// literal ''.
		/// </summary>
		public void GetReadFlags() {
			string jsonResult;
			try {
				var query = "'" + (CommonId ?? "").Replace("'", "''") + "'";
				using (var response = tableUtilities.BuildGetEntityFilterRequest (ReadFlagTableName, "PartitionKey%20eq%20" + query, "", "").GetResponse ()) {
					jsonResult = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				}
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.DownloadException, ex.Message);
			}

			try {
				RecivieNewsReadedFlag exNewsReadFlag = JsonConvert.DeserializeObject<RecivieNewsReadedFlag> (jsonResult);
				newsReadFlag = exNewsReadFlag.Value;

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}
		}
		/// <summary>
		/// Records that newsId was read, unless the cache already holds it. Run GetReadFlags first,
		/// so that the duplicate check also sees flags stored in earlier sessions. An empty id
		/// throws ArgException, and a duplicate returns without a request.
		/// </summary>
		public void SetReadFlag(string newsId) {
			if (string.IsNullOrEmpty (newsId)) {
				throw new SnsException (SnsException.Status.ArgException);
			}
			if (newsReadFlag == null) {
				newsReadFlag = new List<NewsReadFlag> ();
			}
            
			try {
				if (newsReadFlag.Find (value => value.NewsId == newsId) != null) {
					return;
				}
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}

			try {
				// Each flag gets a fresh GUID as RowKey. The table therefore accepts repeated
				// inserts for one news item, and only the cache check above prevents them.
				var item = new NewsReadFlag {
					RowKey = System.Guid.NewGuid().ToString(),
					PartitionKey = CommonId,
					NewsId = newsId
				};
				string jsonData = JsonConvert.SerializeObject (item);

				using (var response = (System.Net.HttpWebResponse)tableUtilities.BuildInsertEntityRequest (ReadFlagTableName, jsonData).GetResponse ()) {
					if (response.StatusCode != System.Net.HttpStatusCode.Created) {
						// Raised inside the try, so the catch below rewraps it as UploadException
						// with the status description as its message.
						throw new SnsException (SnsException.Status.UploadException, response.StatusDescription);
					}
				}
				// Appended only after the server confirmed the creation, so a failed insert leaves
				// the cache unchanged.
				newsReadFlag.Add (item);

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.UploadException, ex.Message);
			}
		}

		public bool GetLatestStart (){
			if( IsRunning ) {
				return false;
			}
			RunningFlag = false;

			currentThread = new Thread(GetLatestSync);
			if(currentThread == null) {
				return false;
			}
			currentThread.Start();

			return true;
		}
		public bool GetReadFlagsStart (){
			if( IsRunning ) {
				return false;
			}
			RunningFlag = false;

			currentThread = new Thread(GetReadFlagsSync);
			if(currentThread == null) {
				return false;
			}
			currentThread.Start();

			return true;
		}
		public bool SetReadFlagStart (string newsId){
			if( IsRunning ) {
				return false;
			}
			RunningFlag = false;

			currentThread = new Thread(SetReadFlagSync);
			if(currentThread == null) {
				return false;
			}
			// newsId travels to the worker as the start object. A null or empty id makes the
			// worker record ArgException.
			currentThread.Start(newsId);

			return true;
		}
		private void GetLatestSync() {
			exception = null;
			try {
				GetLatest ();
			} catch (Exception ex) {
				exception = ex;
			}
			RunningFlag = false;
		}
		private void GetReadFlagsSync() {
			exception = null;
			try {
				GetReadFlags ();
			} catch (Exception ex) {
				exception = ex;
			}
			RunningFlag = false;
		}
		private void SetReadFlagSync(object newsIdObject) {
			exception = null;
			try {
				SetReadFlag (newsIdObject as string);
			} catch (Exception ex) {
				exception = ex;
			}
			RunningFlag = false;
		}
	}

	/// <summary>
	/// Unlike the other classes it has no RunningFlag, so IsRunning depends on the worker thread's
	/// state alone.
	/// </summary>
	public class SaveDataUtilities {
		private readonly int ServerIndex;
		private readonly DDBUtilities ddbUtilities;

		/// <summary>
		/// resultSelearized holds the raw JSON of the last reply. resultRidDoc holds the _rid of
		/// this user's stored document, and is empty while none is known.
		/// </summary>
		public string resultSelearized;
		public string resultRidDoc;

		private Thread currentThread;
		public Exception exception;

		public bool IsRunning { get {
				if( currentThread == null ) {
					return false;
				}
				if( currentThread.ThreadState != ThreadState.Stopped ) {
					return true;
				}
				return false;
			} 
		}
		public bool IsSuccess { get { return (exception == null); } }
		public bool IsFailed { get { return (exception != null); } }

		private readonly string CommonId = "";
		public SaveDataUtilities(int targetServerIndex, string targetCommonId) {
			try {
				ServerIndex = targetServerIndex;
				CommonId = targetCommonId;
				ddbUtilities = new DDBUtilities(ServerIndex);

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}
		}

		/// <summary>
		/// Reads only the _rid field of a document, ignoring every other field.
		/// </summary>
		public class DocumentExistInfo {
			[Newtonsoft.Json.JsonProperty(@"_rid")]
			public string rid {get; set;}
		}
		public class RecivieExistInfo {
			[Newtonsoft.Json.JsonProperty(@"_rid")]
			public string rid {get; set;}
			public List<DocumentExistInfo> Documents {get; set;}
		}

		/// <summary>
		/// Looks up the document whose id equals CommonId through a parameterized query, serialized
		/// as a JSON query and parameter list. Both results are reset first, so a miss leaves them
		/// empty. Serialization errors become ProccessException, and request or parse errors become
		/// NetworkException.
		/// </summary>
		public void ExistSaveData() {
			resultRidDoc = "";
			resultSelearized = "";

			string queryCmd;
			try {
				var parameters = new List<DDBRESTUtilities.QueryData>{
					new DDBRESTUtilities.QueryData{name = "@id", value = CommonId}
				};
				var query = new DDBRESTUtilities.ServeQueryData{
					query = "SELECT * FROM docs d where d.id = @id",
					parameters = parameters
				};
				queryCmd = JsonConvert.SerializeObject (query);
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.ProccessException, ex.Message);
			}

			try {
				using var response = ddbUtilities.BuildQueryDocsRequest (queryCmd).GetResponse ();
				var jsonResult = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				var exResult = JsonConvert.DeserializeObject<RecivieExistInfo> (jsonResult);

				// With zero matches resultRidDoc stays empty, which makes the next SetSaveData
				// create a document instead of replacing one.
				if (exResult != null && exResult.Documents != null && exResult.Documents.Count > 0) {
					// Only the first match is used, and the whole query reply is kept as the
					// serialized result.
					resultRidDoc = exResult.Documents [0].rid;
					resultSelearized = jsonResult;
				} 
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.NetworkException, ex.Message);
			}
		}

		/// <summary>
		/// Reads the document named by resultRidDoc, which ExistSaveData or SetSaveData must have
		/// set first. The raw reply becomes resultSelearized.
		/// </summary>
		public void GetSaveData() {
			resultSelearized = "";
			try {
				using var response = ddbUtilities.BuildGetDocRequest (resultRidDoc).GetResponse ();
				var jsonResult = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				resultSelearized = jsonResult;

			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.NetworkException, ex.Message);
			}
		}
		/// <summary>
		/// Creates the document when no rid is known, and otherwise replaces the known one. For
		/// example, the first save with an empty rid creates a document. The reply's _rid is then
		/// stored, so the next save replaces that document instead of creating a second one.
		/// </summary>
		public void SetSaveData(string serealizedObject) {
			if (string.IsNullOrEmpty (serealizedObject)) {
				throw new SnsException (SnsException.Status.ArgException);
			}
			resultSelearized = "";

			try {
				System.Net.HttpWebRequest req;
				if (string.IsNullOrEmpty (resultRidDoc)) {
					req = ddbUtilities.BuildCreateDocRequest (serealizedObject);
				} else {
					req = ddbUtilities.BuildReplaceDocRequest (resultRidDoc, serealizedObject);
				}
				using var response = req.GetResponse ();
				var jsonResult = new StreamReader (response.GetResponseStream ()).ReadToEnd ();
				resultSelearized = jsonResult;
				// The rid is read back only after a create, because a replace keeps the existing
				// rid.
				if (string.IsNullOrEmpty (resultRidDoc)) {
					var exResult = JsonConvert.DeserializeObject<DocumentExistInfo> (jsonResult);
					if (exResult != null) {
						resultRidDoc = exResult.rid;
					}
				}
			} catch (Exception ex) {
				throw new SnsException (SnsException.Status.NetworkException, ex.Message);
			}
		}

		public bool ExistSaveDataStart (){
			if( IsRunning ) {
				return false;
			}

			currentThread = new Thread(ExistSaveDataSync);
			if(currentThread == null) {
				return false;
			}
			currentThread.Start();

			return true;
		}
		public bool GetSaveDataStart (){
			if( IsRunning ) {
				return false;
			}

			currentThread = new Thread(GetSaveDataSync);
			if(currentThread == null) {
				return false;
			}
			currentThread.Start();

			return true;
		}
		public bool SetSaveDataStart (string serealizedObject){
			if( IsRunning ) {
				return false;
			}

			currentThread = new Thread(SetSaveDataSync);
			if(currentThread == null) {
				return false;
			}
			// The serialized text travels to the worker as the start object.
			currentThread.Start(serealizedObject);

			return true;
		}
		/// <summary>
		/// These workers clear and capture exception like the others, but they set no running flag,
		/// since this class has none.
		/// </summary>
		private void ExistSaveDataSync() {
			exception = null;
			try {
				ExistSaveData ();
			} catch (Exception ex) {
				exception = ex;
			}
		}
		private void GetSaveDataSync() {
			exception = null;
			try {
				GetSaveData ();
			} catch (Exception ex) {
				exception = ex;
			}
		}
		private void SetSaveDataSync(object serealizedObject) {
			exception = null;
			try {
				SetSaveData (serealizedObject as string);
			} catch (Exception ex) {
				exception = ex;
			}
		}
	}
}
