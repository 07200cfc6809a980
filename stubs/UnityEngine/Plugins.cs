// Plain stand-ins for the Unity plug-ins the scripts call (NGUI's UILabel and TweenPosition,
// the share utility, the analytics client and the ad service), with only the called members.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILabel : Behaviour
{
	public string text = "";
	public Color color;
}

/// <summary>Runs for delay plus duration seconds, then disables itself; enabling it restarts it.</summary>
public class TweenPosition : Behaviour
{
	public float delay;
	public float duration = 1f;
	private float elapsed;

	internal override void OnEnabled() { elapsed = 0; }
	internal override void FrameUpdate()
	{
		elapsed += Time.deltaTime;
		if (elapsed >= delay + duration) enabled = false;
	}
}

/// <summary>Keeps what was shared; throws the failure a host or test sets instead.</summary>
public static class UM_ShareUtility
{
	public static readonly List<string> shared = new List<string>();
	public static Exception failure;

	private static void Share(string where, string text, Texture2D texture)
	{
		if (failure != null) throw failure;
		shared.Add(string.Format("{0}: {1} [{2}x{3}]", where, text, texture.width, texture.height));
	}
	public static void ShareMedia(string caption, string message, Texture2D texture) { Share("media " + caption, message, texture); }
	public static void TwitterShare(string status, Texture2D texture) { Share("twitter", status, texture); }
	public static void FacebookShare(string message, Texture2D texture) { Share("facebook", message, texture); }
}

/// <summary>Keeps the event hits it is sent.</summary>
public class GoogleAnalytics
{
	public static readonly GoogleAnalytics Client = new GoogleAnalytics();
	public readonly List<string> hits = new List<string>();

	public void SendEventHit(string eventCategory, string eventAction, string eventLabel, long value)
	{
		hits.Add(string.Format("{0}/{1}/{2}/{3}", eventCategory, eventAction, eventLabel, value));
	}
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	/// <summary>Not ready unless the host or a test says so; Show ends with the result it was given.</summary>
	public static class Advertisement
	{
		public static bool ready;
		public static ShowResult result = ShowResult.Finished;

		public static bool IsReady(string placementId) { return ready; }
		public static void Show(string placementId, ShowOptions options) { options.resultCallback?.Invoke(result); }
	}
}
