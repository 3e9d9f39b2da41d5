/// <summary>
/// Additional sugar on top of an initialized singleton to allow more fine grained control
/// </summary>
public abstract class LogSingleton<T> where T : class, new()
{
	static T instance_ = default(T);

	//
	// setup
	//

	public static void Initialize()
	{
		// Initialize and the getter both create lazily with no locking, so concurrent first use
		// can create two instances.
		if (instance_ == null)
		{
			instance_ = new T();
		}
	}

	//
	// usage
	//

	public static T instance
	{
		get
		{
			if (instance_ == null)
			{
				instance_ = new T();
			}

			return instance_;
		}
	}
}
