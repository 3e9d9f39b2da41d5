/*
 * Keeps up to capacity items in a reused array, with firstIndex at the oldest slot and lastIndex
 * at the newest, and maps logical position i (0 is oldest) to slot (firstIndex + i) % capacity.
 * Add appends until the buffer is full and then refuses, AddAndOverwrite first drops the oldest
 * entries, and Remove takes from the front. The indexer, First, Last, Reverse, FindAllLIFO and the
 * enumerator all read through that mapping, while Filter and Resize rewrite entries but keep their
 * order.
 */
using System;
using System.Collections.Generic;


/// <summary>
///  Calling Add() on a full buffer returns false
/// </summary>
internal class CircularBuffer<T> : IEnumerable<T>
{
	/// <summary>
	/// Compacts the kept entries toward the front in their original order; j never passes i, so
	/// each write lands on a slot already read. Example: capacity 4, firstIndex 2, entries a,b,c in
	/// slots 2,3,0, keeping a and c moves c from slot 0 to slot 3, leaving count 2 and lastIndex 3.
	/// </summary>
	public void Filter(Predicate<T> filterPredicate)
	{
		int j = 0; // position in result array

		for (int i = 0; i < count; i++)
		{
			int readIndex = arrayIndex(i);
			int writeIndex = arrayIndex(j);

			T entry = data[readIndex];
			if (filterPredicate(entry))
			{
				// copy data from 'entry index' to j'th position in array
				if (writeIndex != readIndex)
				{
					data[writeIndex] = entry;
				}
				j++;
			}
		}
		count = j;
		lastIndex = j > 0 ? arrayIndex(j - 1) : firstIndex;
	}

	private T[] data;

	// how many entries does the buffer hold (500 capacity, 105 count, indexable from 0-104)
	public int count { get; private set; }

	// maximum capacity
	public int capacity { get; private set; }

	private int firstIndex = 0;
	private int lastIndex = 0;

	public CircularBuffer(int capacity)
	{
		this.capacity = capacity;
		count = 0;
		data = new T[capacity];
	}

	/// Assert result to ensure you are not discarding data
	public bool Add(T element)
	{
		bool success = false;

		if (!IsFull)
		{
			// A null element is refused before anything is stored or any index moves.
			if (element == null)
			{
				throw new ArgumentNullException("element", "Adding null element");
			}

			// On the first entry the slot is firstIndex itself, which after earlier Removes need
			// not be 0.
			if (count > 0)
			{
				lastIndex = (lastIndex + 1) % capacity;
			}
			else
			{
				lastIndex = firstIndex;
			}

			data[lastIndex] = element;

			++count;
			success = true;
		}

		return success;
	}

	public void AddAndOverwrite(T element)
	{
		// Without this guard a zero capacity would keep IsFull true with count 0, and since Remove
		// then does nothing the loop would never end.
		if (capacity <= 0)
		{
			return;
		}

		while (IsFull)
		{
			Remove();
		}

		Add(element);
	}


	/// <summary>
	/// Determines whether buffer is full
	/// </summary>
	public bool IsFull
	{
		get
		{
			return (count >= capacity);
		}
	}

	/// <summary>
	/// Removes first added element from the buffer
	/// </summary>
	public void Remove()
	{
		if (count > 0)
		{
			// Resetting the slot drops the buffer's reference to the removed item; lastIndex is
			// left alone.
			data[firstIndex] = default(T);
			firstIndex = (firstIndex + 1) % capacity;
			--count;
		}
	}

	public void Clear()
	{
		Array.Clear(data, 0, data.Length);
		count = 0;
		firstIndex = 0;
		lastIndex = 0;
	}

	public void Resize(int newCapacity)
	{
		var newData = new T[newCapacity];
		// Copies oldest first into slots from 0, so shrinking below count keeps the oldest
		// entries, e.g. five entries resized to 3 keep this[0] to this[2].
		int len = Math.Min(newCapacity, count);
		for (int i = 0; i < len; i++)
		{
			newData[i] = this[i];
		}

		capacity = newCapacity;
		count = len;

		data = newData;
		firstIndex = 0;
		lastIndex = len-1;
	}

	public T this[int index]
	{
		get
		{
			if (index >= count)
			{
				throw new IndexOutOfRangeException(string.Format("index {0} is larger than count {1} allows", index, count));
			}
			else if (data[(firstIndex + index) % capacity] == null)
			{
				throw new NullReferenceException("Trying to deference null element in buffer");
			}

			return data[(firstIndex + index) % capacity];
		}
	}

	public T First
	{
		get
		{
			if (count == 0)
				return default(T);
			else
				return this[0];
		}
	}

	public T Last
	{
		get
		{
			if (count == 0)
				return default(T);
			else
				return this[count - 1];
		}
	}

	public IEnumerable<T> Reverse()
	{
		for (int i = count - 1; i >= 0; i--)
		{
			yield return this[i];
		}
	}
	public List<T> FindAllLIFO(Predicate<T> predicate, int maxEntries)
	{
		List<T> results = new List<T>();
		int found = 0;
		// Walks newest to oldest and checks the limit after each entry, so a maxEntries of 0 or
		// less still examines the newest entry and returns it if it matches.
		for (int i = count - 1; i >= 0; i--)
		{
			T entry = this[i];
			if (entry == null) throw new System.NullReferenceException(string.Format("entry {0} is null", i));
			if (predicate(entry))
			{
				results.Add(entry);
				++found;
			}
			if (found >= maxEntries)
			{
				break;
			}
		}
		return results;
	}

	public IEnumerator<T> GetEnumerator()
	{
		return new Enumerator(this);
	}
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return new Enumerator(this);
	}

	private class Enumerator : IEnumerator<T>
	{

		CircularBuffer<T> parent;
		int index = -1;

		public Enumerator(CircularBuffer<T> parent)
		{
			this.parent = parent;
		}

		public T Current
		{
			get
			{
				return parent[index]; // includes bound check.
			}
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return parent[index]; // includes bound check.
			}
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Each step reads the live count, so entries added or removed during enumeration change
		/// what is visited.
		/// </summary>
		public bool MoveNext()
		{
			if (index < parent.count - 1)
			{
				index++;
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Reset()
		{
			index = -1;
		}
	}

	// convert zero based buffer index to internal data index
	int arrayIndex(int bufferIndex)
	{
		return (firstIndex + bufferIndex) % capacity;
	}

	#region Debug

	public string ToDebugString()
	{
		string str = "CircularBuffer { ";
		for (int i = 0; i < count; ++i)
		{
			str += this[i].ToString() + " ";
		}
		str += "}\n";

		str += " - raw data { ";
		for (int i = 0, length = data.Length; i < length; i++)
		{
			str += (data[i] == null ? "null" : data[i].ToString()) + " ";
		}
		str += "}\n";

		str += string.Format(" (count: {0}, capacity: {1})", count, capacity);
		return str;
	}

	#endregion
}
