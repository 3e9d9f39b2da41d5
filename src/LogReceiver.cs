/*
 * Holds a filtered, size-limited copy of LogManager's entries for one view. It subscribes to
 * LogManager in the constructor and stays subscribed until OnDestroy. Entries that pass the filter
 * are added live while the receiver is not paused. When LogManager raises updated, or the filter,
 * capacity or collapse setting changes, RefreshCache rebuilds the copy from LogManager.GetEntries.
 * With collapseEqualEntries on, an entry equal to the last cached one only raises that entry's
 * repeats count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LogReceiver
{
	public delegate void CountModifiedHandler(int oldCount, int newCount);
	public event CountModifiedHandler indexInvalidated;
	public event Action<LogEntry, UnityEngine.Object> updated;
	public bool isPaused = false;

	private CircularBuffer<ReceivedLogEntry> cachedEntries;
	private Predicate<LogEntry> filter;

	public LogReceiver(int maxEntryCount, Predicate<LogEntry> filter)
	{
		// save parameters
		this.filter = filter;

		// allocate cache
		cachedEntries = new CircularBuffer<ReceivedLogEntry>(maxEntryCount);

		LogManager.logEntryReceived += LogManager_logEntryReceived;
		LogManager.updated += RefreshCache;

		RefreshCache();
	}

	public void OnDestroy()
	{
		LogManager.logEntryReceived -= LogManager_logEntryReceived;
		LogManager.updated -= RefreshCache;
	}

	void LogManager_logEntryReceived(LogEntry newEntry, UnityEngine.Object context)
	{
		// isPaused only blocks live additions; RefreshCache still rebuilds from LogManager. A null
		// filter admits nothing here and skips the rebuild in RefreshCache.
		if (!isPaused && filter != null && filter(newEntry))
		{
			while (cachedEntries.IsFull)
				cachedEntries.Remove();

			AddEntry(newEntry);

			// invoke updated
			if (updated != null)
				updated(newEntry, context);
		}
	}

	private void AddEntry(LogEntry newEntry)
	{
		if (collapseEqualEntries && cachedEntries.count > 0 && cachedEntries.Last != null && newEntry.Equals(cachedEntries.Last.entry))
			cachedEntries.Last.repeats++;
		else
			cachedEntries.AddAndOverwrite(new ReceivedLogEntry() { entry = newEntry, repeats = 0 });
	}

	public void SetFilter(Predicate<LogEntry> filter)
	{
		this.filter = filter;
		RefreshCache();
	}

	public void SetEntryCount(int newEntryCount)
	{
		// A zero or negative count, or the current capacity, leaves the cache unchanged.
		if (newEntryCount != cachedEntries.capacity && newEntryCount > 0)
		{
			cachedEntries = new CircularBuffer<ReceivedLogEntry>(newEntryCount);
			RefreshCache();
		}
	}

	public void ClearCache()
	{
		cachedEntries.Clear();
	}

	public void RefreshCache()
	{
		int oldCount = cachedEntries.count;

		ClearCache();

		if (filter != null)
		{
			List<LogEntry> entries = LogManager.GetEntries(filter, cachedEntries.capacity);
			// Entries are added from the end of the returned list back to its start, so the cache
			// holds them in the reverse of the list's order.
			for (int n = entries.Count - 1; n >= 0; n--)
			{
				AddEntry(entries[n]);
			}
		}

		int newCount = cachedEntries.count;
		// Subscribers get the counts from before and after the rebuild so they can correct any
		// indices they hold.
		if (indexInvalidated != null)
			indexInvalidated(oldCount, newCount);
	}

    public int GetNumberOfRepeats(int index)
    {
        return cachedEntries[index].repeats;
    }

    public int count
    {
        get
        {
            return cachedEntries.count;
        }
    }

    public LogEntry this[int index]
    {
        get
        {
            return cachedEntries[index].entry;
        }
    }

	public bool collapseEqualEntries 
	{
		get { return collapseValue; }
		set
		{
			if (value != collapseValue)
			{
				collapseValue = value;

				// recompute cache
				RefreshCache();
			}
		}
	}

	private bool collapseValue = true; // default value


	public class ReceivedLogEntry
	{
        public LogEntry entry;
        /// <summary>
        /// Zero means the entry was seen once; LogRenderer shows repeats + 1, so 2 repeats appear
        /// as "(x3)".
        /// </summary>
        public int repeats = 0;
    }
}
