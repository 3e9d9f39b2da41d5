using UnityEngine;

public static class GameObjectUtils
{
	public static string GetGameObjectInstanceName(GameObject gameObject)
	{
		// Reference check first, because Unity's overloaded == also reports destroyed objects as
		// null.
		if (System.Object.ReferenceEquals(gameObject, null))
			return "[null <N/A>]";

		// unity overrides the null operators so we need this to reveal true null state
		if (gameObject == null)
			return "[Destroyed GameObject]";

		return string.Format("{0}", gameObject.name);
	}

	public static string GetObjectInstanceName(Object obj)
	{
		// components dont have names, so get the gameObject and name from there
		var component = obj as Component;
		// Component's == override means a destroyed component is treated as absent and falls
		// through to the GameObject path.
		if (component != null)
			return component.gameObject.name;

		return GetGameObjectInstanceName(obj as GameObject);
	}

	public static string FormatInstanceID(int id)
	{
		return string.Format("{0:X}", id);
	}
}
