/*
 * Keeps one global table of handlers keyed by event and delegate type. The Messenger classes for
 * zero, one and two arguments add, remove and broadcast through this table. Because the delegate
 * type is part of the key, handlers on one event with different signatures are kept apart, and a
 * broadcast only reaches handlers whose type matches its own arguments.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Events of the game keyed by MessengerEventsEnum. A broadcast with no listener is not an error unless
/// REQUIRE_LISTENER is asked; a handler may add or remove listeners while the broadcast runs.
/// </summary>
public static class MessengerInternal
{
    /// <summary>
    /// Add keys by handler.GetType() and Get keys by typeof(T). For the Action types passed in here
    /// both give the same type, so the lookups meet.
    /// </summary>
    private static readonly Dictionary<KeyValuePair<MessengerEventsEnum, Type>, List<Delegate>> listeners =
        new Dictionary<KeyValuePair<MessengerEventsEnum, Type>, List<Delegate>>();

    public static void Add(MessengerEventsEnum eventType, Delegate handler)
    {
        var key = new KeyValuePair<MessengerEventsEnum, Type>(eventType, handler.GetType());
        List<Delegate> list;
        if (!listeners.TryGetValue(key, out list))
        {
            // A list is created on the first Add and is kept even after it is emptied, so Get has
            // to treat both null and empty as having no listener.
            listeners[key] = list = new List<Delegate>();
        }
        // Duplicates are not checked, so a handler added twice runs twice per broadcast. Each
        // Remove takes out only one occurrence.
        list.Add(handler);
    }

    public static void Remove(MessengerEventsEnum eventType, Delegate handler)
    {
        List<Delegate> list;
        if (listeners.TryGetValue(new KeyValuePair<MessengerEventsEnum, Type>(eventType, handler.GetType()), out list))
        {
            // Removing a handler or an event that was never added does nothing.
            list.Remove(handler);
        }
    }

    public static List<T> Get<T>(MessengerEventsEnum eventType, MessengerMode mode) where T : class
    {
        List<Delegate> list;
        listeners.TryGetValue(new KeyValuePair<MessengerEventsEnum, Type>(eventType, typeof(T)), out list);
        if ((list == null || list.Count == 0) && mode == MessengerMode.REQUIRE_LISTENER)
        {
            throw new InvalidOperationException("Broadcasting " + eventType + " with no listener");
        }
        // Each call returns a new list, and a missing event gives an empty one, so the ForEach in
        // Broadcast runs on a separate list.
        return list == null ? new List<T>() : list.ConvertAll(d => d as T);
    }
}

public static class Messenger
{
    public static void AddListener(MessengerEventsEnum eventType, Action handler) { MessengerInternal.Add(eventType, handler); }
    public static void RemoveListener(MessengerEventsEnum eventType, Action handler) { MessengerInternal.Remove(eventType, handler); }

    public static void Broadcast(MessengerEventsEnum eventType, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        // Handlers run in the order they were added. An exception in one of them stops the rest
        // and propagates to the caller.
        MessengerInternal.Get<Action>(eventType, mode).ForEach(handler => handler());
    }
}

public static class Messenger<T>
{
    public static void AddListener(MessengerEventsEnum eventType, Action<T> handler) { MessengerInternal.Add(eventType, handler); }
    public static void RemoveListener(MessengerEventsEnum eventType, Action<T> handler) { MessengerInternal.Remove(eventType, handler); }

    public static void Broadcast(MessengerEventsEnum eventType, T arg1, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.Get<Action<T>>(eventType, mode).ForEach(handler => handler(arg1));
    }
}

public static class Messenger<T, U>
{
    public static void AddListener(MessengerEventsEnum eventType, Action<T, U> handler) { MessengerInternal.Add(eventType, handler); }
    public static void RemoveListener(MessengerEventsEnum eventType, Action<T, U> handler) { MessengerInternal.Remove(eventType, handler); }

    public static void Broadcast(MessengerEventsEnum eventType, T arg1, U arg2, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.Get<Action<T, U>>(eventType, mode).ForEach(handler => handler(arg1, arg2));
    }
}
