/// <summary>
/// Turn-based match status codes, with Unknown being zero.
/// </summary>
public enum GK_TurnBasedMatchStatus {
	Unknown = 0,
	Open = 1,
	Ended = 2,
	Matching = 3
}
