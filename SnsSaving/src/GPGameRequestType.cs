/// <summary>
/// Request types numbered from one; a zero value names no member.
/// </summary>
public enum GPGameRequestType { 
	TYPE_GIFT = 1,
	TYPE_WISH = 2
}
