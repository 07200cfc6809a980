/*
 * Holds connection settings for every server, read from one JSON file beside the program and
 * looked up by server index. The file is parsed once, on the first getter call, into a PointFile
 * whose Servers list is indexed directly. The nested Storage, Api and DDB classes each expose one
 * service's fields. The API and DocumentDB helpers take their keys and endpoints from here, and
 * Encrypt takes the shared key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace FenmeRa
{
	/// <summary>
	/// 接続先一覧。値はアセンブリと同じフォルダの KeyPointLists.json から読み、サーバーindexで引く。
	/// </summary>
	public static class KeyPointLists
	{
		public const string FileName = "KeyPointLists.json";

		/// <summary>
		/// Property names must match the JSON keys. A key missing from the file leaves its property
		/// null, and the getters return that null as is.
		/// </summary>
		private class ServerPoint
		{
			public string StorageAccountName { get; set; }
			public string StorageKey { get; set; }
			public string BlobEndPoint { get; set; }
			public string TableEndPoint { get; set; }
			public string QueueEndPoint { get; set; }
			public string ApiHashKey { get; set; }
			public string ApiEndPoint { get; set; }
			public string DDBEndPoint { get; set; }
			public string DDBKey { get; set; }
			public string DDBDatabase { get; set; }
			public string DDBCollection { get; set; }
		}
		private class PointFile
		{
			public string EncryptKey { get; set; }
			public List<ServerPoint> Servers { get; set; }
		}

		/// <summary>
		/// Lazy runs the read only on the first Value access. If the file is missing or malformed,
		/// the exception is cached and rethrown on every later call.
		/// </summary>
		private static readonly Lazy<PointFile> points = new Lazy<PointFile>(() =>
			JsonConvert.DeserializeObject<PointFile>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, FileName))));

		// 範囲外のindexは ArgumentOutOfRangeException になる
		private static ServerPoint Server(int serverIndex)
		{
			// A file without a Servers list makes this a NullReferenceException.
			return points.Value.Servers[serverIndex];
		}

		/// <summary>
		/// 金額の暗号化キー(Base64)
		/// </summary>
		public static string GetEncryptKey()
		{
			return points.Value.EncryptKey;
		}

		public static class Storage
		{
			public static string GetStorageAccountName(int serverIndex) { return Server(serverIndex).StorageAccountName; }
			public static string GetStorageKey(int serverIndex) { return Server(serverIndex).StorageKey; }
			public static string GetBlobEndPoint(int serverIndex) { return Server(serverIndex).BlobEndPoint; }
			public static string GetTableEndPoint(int serverIndex) { return Server(serverIndex).TableEndPoint; }
			public static string GetQueueEndPoint(int serverIndex) { return Server(serverIndex).QueueEndPoint; }
		}

		public static class Api
		{
			public static string GetHashKey(int serverIndex) { return Server(serverIndex).ApiHashKey; }
			public static string GetEndPoint(int serverIndex) { return Server(serverIndex).ApiEndPoint; }
		}

		public static class DDB
		{
			public static string GetEndPoint(int serverIndex) { return Server(serverIndex).DDBEndPoint; }
			public static string GetKey(int serverIndex) { return Server(serverIndex).DDBKey; }
			public static string GetDatabase(int serverIndex) { return Server(serverIndex).DDBDatabase; }
			public static string GetCollection(int serverIndex) { return Server(serverIndex).DDBCollection; }
		}
	}
}
