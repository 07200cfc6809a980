/// <summary>
/// Send modes for match data: RELIABLE zero, UNRELIABLE one.
/// </summary>
public enum GK_MatchSendDataMode {
	RELIABLE = 0,
	UNRELIABLE = 1
}
