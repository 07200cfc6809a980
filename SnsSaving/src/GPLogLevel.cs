/// <summary>
/// Log levels VERBOSE 0 to ERROR 3, rising, so numeric comparison ranks them.
/// </summary>
public enum GPLogLevel { 
	VERBOSE = 0,
	INFO = 1,
	WARNING = 2,
	ERROR = 3
}
