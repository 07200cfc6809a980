/// <summary>
/// Player connection state, invite responses, two time span enums with equal values (TODAY 0,
/// ALL_TIME 2) and two collection enums with FRIENDS 0.
/// </summary>
public enum GK_PlayerConnectionState
{
	Unknown = 0,
	Connected = 1,
	Disconnected = 2
};

public enum GK_TimeSpan
{
	ALL_TIME = 2,
	WEEK = 1,
	TODAY = 0
};

public enum GCBoardTimeSpan {

	ALL_TIME = 2,
	WEEK = 1,
	TODAY = 0

}

public enum GK_CollectionType
{
	GLOBAL = 1,
	FRIENDS = 0
};

public enum GCCollectionType {
	GLOBAL = 1,
	FRIENDS = 0
}


public enum GK_InviteRecipientResponse {
	Accepted = 0,
	Declined = 1,
	Failed = 2,
	Incompatible = 3,
	UnableToConnect = 4,
	NoAnswer = 5
}
