/// <summary>
/// Message delivery modes: Reliable is zero, Unreliable one.
/// </summary>
public enum GP_RTM_MessageType { 
	 Reliable = 0,
	 Unreliable = 1
}
