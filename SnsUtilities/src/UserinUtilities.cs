/*
 * Fetches and updates one user's records on a server through request builders from SqlUtilities,
 * keyed by the CommonId and UserId fixed at construction. Login or Register fills userInfoData
 * from the JSON reply. AddMoney and AddPolicy store their own replies and copy the new money or
 * policy value into userInfoData, while LastDate fills userLastData. Each step can run directly
 * and throw SnsException, or run on a background thread through its *Start method. In that case a
 * private wrapper stores any exception for IsSuccess and IsFailed to report once IsRunning is
 * false.
 */
using System;
using System.Net;
using System.IO;
using FenmeRa;
using Newtonsoft.Json;
using System.Threading;

namespace SnsUtilities
{
	/// <summary>
	/// ユーザーinを行う
	/// </summary>
	public class UserinUtilities
	{
		#region anonymous型
		/// <summary>
		/// 汎用用
		/// </summary>
		private struct AddMoneyData
		{
			/// <summary>
			/// Bundles AddMoneyStart's three arguments into one value so they fit the single thread
			/// start parameter; AddPolicyData does the same for one flag.
			/// </summary>
			public int Money { get; set; }
			public int AddMoney { get; set; }
			public string Purpose { get; set; }
		}
		private struct AddPolicyData
		{
			public bool Policy { get; set; }
		}
		#endregion

		#region id変数宣言
		/// <summary>
		/// サーバーのindex
		/// </summary>
		private readonly int ServerIndex = 0;
		/// <summary>
		/// Filled by Login or Register and updated in place by AddMoney and AddPolicy.
		/// </summary>
		public SqlUtilities.UserInfoData userInfoData;
		public SqlUtilities.UserMoneyData userMoneyData;
		public SqlUtilities.UserPolicyData userPolicyData;
		public SqlUtilities.UserLastData userLastData;
		private readonly SqlUtilities sqlUtilities = null;
		/// <summary>
		/// ユーザー固有のid
		/// </summary>
		private readonly string UserId = "";
		/// <summary>
		/// 端末に依存しないid
		/// </summary>
		private readonly string CommonId = "";
		#region 非同期実行用
		/// <summary>
		/// thread用
		/// </summary>
		private Thread currentThread = null;

		/// <summary>
		/// sync用
		/// </summary>
		public bool IsRunning
		{
			// Depends on thread state alone: true from the moment a thread is created until it
			// stops.
			get
			{
				if (currentThread == null)
				{
					return false;
				}
				if (currentThread.ThreadState != ThreadState.Stopped)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Cleared at the start of each wrapper on the worker thread, so until then it still holds
		/// the previous run's outcome.
		/// </summary>
		public Exception exception = null;
		public bool IsSuccess
		{
			get
			{
				return exception==null;
			}
		}
		public bool IsFailed
		{
			get
			{
				return exception != null;
			}
		}
		#endregion
		#endregion

		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="targetServerIndex"></param>
		/// <param name="targetUserId"></param>
		/// <param name="targetCommonId"></param>
		public UserinUtilities(int targetServerIndex, string targetUserId, string targetCommonId)
		{
			try
			{
				//変数設定
				ServerIndex = targetServerIndex;
				UserId = targetUserId;
				CommonId = targetCommonId;
				//グループのEntity構築
				sqlUtilities = new SqlUtilities(ServerIndex);
			}
			catch (Exception e)
			{
				// Failures while building SqlUtilities are rethrown as ProccessException, keeping
				// the message.
				throw new SnsException(SnsException.Status.ProccessException, e.Message);
			}
		}
		#endregion

		#region 実行関数
		public bool LoginStart()
		{
			// A false return means an earlier step is still running and nothing was started.
			if (IsRunning)
			{
				return false;
			}
			currentThread = new Thread(LoginSync);
			if (currentThread == null)
				return false;
			currentThread.Start();
			return true;
		}
		public bool RegisterStart()
		{
			if (IsRunning)
			{
				return false;
			}
			currentThread = new Thread(RegisterSync);
			if (currentThread == null)
				return false;
			currentThread.Start();
			return true;
		}
		public bool AddMoneyStart(int money, int addMoney, string purpose)
		{
			if (IsRunning)
			{
				return false;
			}
			currentThread = new Thread(AddMoneySync);
			if (currentThread == null)
				return false;
			// Boxed into the thread's object parameter and unboxed again by AddMoneySync.
			AddMoneyData info = new AddMoneyData();
			info.Money = money;
			info.AddMoney = addMoney;
			info.Purpose = purpose;
			currentThread.Start(info);
			return true;
		}
		public bool AddPolicyStart(bool policy)
		{
			if (IsRunning)
			{
				return false;
			}
			currentThread = new Thread(AddPolicySync);
			if (currentThread == null)
				return false;
			AddPolicyData info = new AddPolicyData();
			info.Policy = policy;
			currentThread.Start(info);
			return true;
		}
		public bool LastDateStart()
		{
			if (IsRunning)
			{
				return false;
			}
			currentThread = new Thread(LastDateSync);
			if (currentThread == null)
				return false;
			currentThread.Start();
			return true;
		}

		/// <summary>
		/// Runs on the worker thread, so exceptions are kept in the exception field instead of
		/// escaping the thread.
		/// </summary>
		private void LoginSync()
		{
			//初期化
			exception = null;
			//実行
			try
			{
				Login();
			}
			catch (Exception e)
			{
				exception = e;
			}
		}
		private void RegisterSync()
		{
			//初期化
			exception = null;
			//実行
			try
			{
				Register();
			}
			catch (Exception e)
			{
				exception = e;
			}
		}
		private void AddMoneySync(object money)
		{
			//初期化
			exception = null;
			//実行
			try
			{
				var data = (AddMoneyData)money;
				AddMoney(data.Money,data.AddMoney,data.Purpose);
			}
			catch (Exception e)
			{
				exception = e;
			}
		}
		private void AddPolicySync(object policy)
		{
			//初期化
			exception = null;
			//実行
			try
			{
				var data = (AddPolicyData)policy;
				AddPolicy(data.Policy);
			}
			catch (Exception e)
			{
				exception = e;
			}
		}
		private void LastDateSync()
		{
			//初期化
			exception = null;
			//実行
			try
			{
				LastDate();
			}
			catch (Exception e)
			{
				exception = e;
			}
		}
		#endregion

		#region 実処理
		/// <summary>
		/// ログイン
		/// </summary>
		public void Login()
		{
			try
			{
				using WebResponse response = sqlUtilities.BuildGetUserInfoRequest(CommonId, UserId).GetResponse();
				// The body is read whole and deserialized into userInfoData; a failed parse lands
				// in the general catch as NetworkException.
				string respons = new StreamReader(response.GetResponseStream()).ReadToEnd();
				userInfoData = JsonConvert.DeserializeObject<SqlUtilities.UserInfoData>(respons);
			}
			catch (WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;
				// A 404 reply maps to EmptyException so callers can tell it apart. Other HTTP
				// errors, and failures that have no response, become NetworkException.
				if (response != null && response.StatusCode == HttpStatusCode.NotFound)
				{
					throw new SnsException(SnsException.Status.EmptyException, e.Message);
				}
				else
				{
					throw new SnsException(SnsException.Status.NetworkException, e.Message);
				}
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.NetworkException, e.Message);
			}
		}
		public void Register()
		{
			try
			{
				using HttpWebResponse response = sqlUtilities.BuildInsertUserInfoRequest(CommonId, UserId, "nick").GetResponse() as HttpWebResponse;
				// Only 201 Created counts as success, and the nickname sent is the fixed string
				// nick. The SnsException thrown otherwise is rewrapped by the general catch as
				// NetworkException.
				if (response.StatusCode != HttpStatusCode.Created)
				{
					throw new SnsException(SnsException.Status.NetworkException);
				}
				string respons = new StreamReader(response.GetResponseStream()).ReadToEnd();
				userInfoData = JsonConvert.DeserializeObject<SqlUtilities.UserInfoData>(respons);
			}
			catch (WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;
				// A 409 Conflict reply maps to ConflictException so callers can tell it apart from
				// network failures.
				if (response != null && response.StatusCode == HttpStatusCode.Conflict)
				{
					throw new SnsException(SnsException.Status.ConflictException, e.Message);
				}
				else
				{
					throw new SnsException(SnsException.Status.NetworkException, e.Message);
				}
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.NetworkException, e.Message);
			}
		}
		public void AddMoney(int money,int addMoney,string purpose)
		{
			try
			{
				using HttpWebResponse response = sqlUtilities.
					BuildUpdateUserMoneyRequest(CommonId, UserId, money, addMoney, purpose).GetResponse() as HttpWebResponse;
				// Any status other than 200 OK counts as failure.
				if (response.StatusCode != HttpStatusCode.OK)
				{
					throw new SnsException(SnsException.Status.NetworkException);
				}
				string respons = new StreamReader(response.GetResponseStream()).ReadToEnd();
				userMoneyData = JsonConvert.DeserializeObject<SqlUtilities.UserMoneyData>(respons);
				// Copies the returned balance into userInfoData so it matches the server's reply.
				userInfoData.Money = userMoneyData.Money;
			}
			catch (Exception e)
			{
				// Every failure, including HTTP errors raised as WebException, becomes
				// NetworkException, since there is no status-specific mapping here.
				throw new SnsException(SnsException.Status.NetworkException, e.Message);
			}
		}
		public void AddPolicy(bool policy)
		{
			try
			{
				using HttpWebResponse response = sqlUtilities.
					BuildUpdateUserPolicyRequest(CommonId, UserId, policy).GetResponse() as HttpWebResponse;
				if (response.StatusCode != HttpStatusCode.OK)
				{
					throw new SnsException(SnsException.Status.NetworkException);
				}
				string respons = new StreamReader(response.GetResponseStream()).ReadToEnd();
				userPolicyData = JsonConvert.DeserializeObject<SqlUtilities.UserPolicyData>(respons);
				// Copies the returned policy flag into userInfoData so it matches the server's
				// reply.
				userInfoData.Policy = userPolicyData.Policy;
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.NetworkException, e.Message);
			}
		}
		public void LastDate()
		{
			try
			{
				using HttpWebResponse response = sqlUtilities.
					BuildGetUserLastRequest(CommonId, UserId).GetResponse() as HttpWebResponse;
				if (response.StatusCode != HttpStatusCode.OK)
				{
					throw new SnsException(SnsException.Status.NetworkException);
				}
				string respons = new StreamReader(response.GetResponseStream()).ReadToEnd();
				// Stores only the reply; userInfoData is not changed.
				userLastData = JsonConvert.DeserializeObject<SqlUtilities.UserLastData>(respons);
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.NetworkException, e.Message);
			}
		}
		#endregion
	}
}
