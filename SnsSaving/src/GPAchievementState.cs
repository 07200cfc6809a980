/// <summary>
/// Achievement visibility states; STATE_UNLOCKED is zero and the default.
/// </summary>
public enum GPAchievementState {
	STATE_UNLOCKED = 0,
	STATE_REVEALED = 1,
	STATE_HIDDEN = 2
}
