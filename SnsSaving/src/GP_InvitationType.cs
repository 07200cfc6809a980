/// <summary>
/// Invitation kinds: real-time zero, turn-based one.
/// </summary>
public enum GP_InvitationType {
	INVITATION_TYPE_REAL_TIME = 0,
	INVITATION_TYPE_TURN_BASED = 1
}
