/// <summary>
/// Enums naming an error-handling choice and the tags that categorise log entries.
/// </summary>
public enum ErrorHandling
{
	DoNothing, 
	Disable
}

public enum LogTag
{
	AK,
	GameLogic,
	Savepoint,
	System,
	Signals,
	Anim,
	Compiler,
	Rendering,
	UnityBuiltIn,
	UVC,
	AnimControl,
	Timeline,
	Culling,
	Perf
}
