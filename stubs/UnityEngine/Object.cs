// Stand-in for the Unity engine's objects, which can't be had here: only the members the library
// calls. The host (example, tests) creates the objects and destroys them.
namespace UnityEngine
{
	public class Object
	{
		static int lastInstanceID = 0;
		readonly int instanceID = ++lastInstanceID;
		bool destroyed = false;

		public virtual string name { get; set; }

		public int GetInstanceID()
		{
			return instanceID;
		}

		public static void DestroyImmediate(Object obj)
		{
			obj.destroyed = true;
		}

		// As in the engine, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aIsNull = ReferenceEquals(a, null) || a.destroyed;
			bool bIsNull = ReferenceEquals(b, null) || b.destroyed;
			if (aIsNull || bIsNull)
				return aIsNull && bIsNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode()
		{
			return instanceID;
		}
	}

	public class GameObject : Object
	{
		public GameObject(string name)
		{
			this.name = name;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			component.gameObject = this;
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}
	}

	public class MonoBehaviour : Component
	{
		public bool enabled = true;
	}
}
