/// <summary>
/// Match kinds: TurnBased is zero, RealTime is one.
/// </summary>
public enum GK_MatchType {
	TurnBased = 0,
	RealTime = 1
}
