/// <summary>
/// Match outcomes: None to TimeExpired are 0–5, then placings First to Fourth are 6–9.
/// </summary>
public enum GK_TurnBasedMatchOutcome {
	None = 0,
	Quit = 1,
	Won = 2,
	Lost = 3,
	Tied = 4,
	TimeExpired = 5,
	First = 6,
	Second = 7,
	Third = 8,
	Fourth = 9
}
