namespace Valtavan.DebugLog
{
	public enum ErrorHandling
	{
		/// <summary>
		/// Disable only turns off a MonoBehaviour context; any other context is left running.
		/// </summary>
		Disable, // disable scripting object (or what is in scope)
		Leave,   // leave everything running, just log it
	}
}
