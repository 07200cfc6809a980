/*
 * Builds signed HTTP requests for the API server. Each instance wraps one ApiRESTUtilities, built
 * either from KeyPointLists by server index or from explicit values. BuildBaseRequest signs the
 * URL's absolute path together with a Date value truncated to the whole second.
 */
using System;
using System.Net;
using System.Globalization;

namespace FenmeRa
{
	public class ApiUtilities
	{
		private readonly ApiRESTUtilities restUtilities;

		public ApiUtilities(int serverIndex)
		{
			restUtilities = new ApiRESTUtilities(KeyPointLists.Api.GetHashKey(serverIndex),
				KeyPointLists.Api.GetEndPoint(serverIndex));
		}

		public ApiUtilities(string hashKey, string endPoint)
		{
			restUtilities = new ApiRESTUtilities(hashKey, endPoint);
		}

		/// <summary>
		/// endPoint + resource + "/" + id へのリクエストを作る。作れない場合は null
		/// </summary>
		/// <param name="optPara">"name:value" 形式。署名に含め、呼び出し側が同じヘッダーを付ける</param>
		public HttpWebRequest BuildBaseRequest(string method, string resource, string id, string optPara)
		{
			try
			{
				// EndPoint is joined as plain text, so whether it ends in a slash decides the
				// path. An empty id still leaves a trailing "/".
				var uri = new Uri(restUtilities.EndPoint + resource + "/" + id);
				// Date ヘッダーは秒までなので、署名も秒に丸めた同じ時刻で行う
				var now = DateTime.UtcNow;
				// Example: 10:00:05.730 becomes 10:00:05.000 once the ticks past the whole second
				// are removed.
				now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
				var requestDateTime = now.ToString("R", CultureInfo.InvariantCulture);
				var authHeader = restUtilities.CreateAuthorizationHeader(method, uri.AbsolutePath, requestDateTime, optPara);

				var httpRequest = (HttpWebRequest)WebRequest.Create(uri);
				httpRequest.Method = method;
				httpRequest.Date = now;
				httpRequest.Headers.Add("Authorization", authHeader);
				httpRequest.Accept = "application/json";

				return httpRequest;
			}
			catch (Exception)
			{
				// A malformed URI, a signing failure or any other error comes back as null, so
				// callers must check before use.
				return null;
			}
		}
	}
}
