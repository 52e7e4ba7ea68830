// Stand-in for NotificationCenter (a community Unity script), written from its callers in src/:
// GameController, TreehouseController, PlayerController, ChildAgentController, TutorialAgentController,
// BullyAgentController and CandyBalloonController.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Passes named notifications to the components registered for them. Each observer gets the notification
/// as a SendMessage of that name, so inactive objects get nothing and a missing method is no error.
/// </summary>
public class NotificationCenter
{
	private static NotificationCenter s_defaultCenter;

	/// <summary>
	/// Observers by notification name, each observer at most once per name.
	/// </summary>
	private Dictionary<string, List<Component>> m_observers = new Dictionary<string, List<Component>>();

	/// <summary>
	/// The one center, made on first use.
	/// </summary>
	public static NotificationCenter DefaultCenter
	{
		get
		{
			if (s_defaultCenter == null)
			{
				s_defaultCenter = new NotificationCenter();
			}
			return s_defaultCenter;
		}
	}

	/// <summary>
	/// Registers the observer for the named notification. Adding it again for the same name keeps one entry.
	/// </summary>
	public void AddObserver(Component observer, string name)
	{
		if (ReferenceEquals(observer, null) || string.IsNullOrEmpty(name))
		{
			return;
		}

		List<Component> observers;
		if (!m_observers.TryGetValue(name, out observers))
		{
			observers = new List<Component>();
			m_observers.Add(name, observers);
		}

		// By reference: a destroyed object compares equal to null, not to other objects.
		foreach (Component registered in observers)
		{
			if (ReferenceEquals(registered, observer))
			{
				return;
			}
		}
		observers.Add(observer);
	}

	/// <summary>
	/// Sends the named message to every observer registered for it. Observers destroyed since they were
	/// added are dropped. The sender is not passed on.
	/// </summary>
	public void PostNotification(Component sender, string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}

		List<Component> observers;
		if (!m_observers.TryGetValue(name, out observers))
		{
			return;
		}

		// A copy, so observers added or dropped by the receivers don't upset the loop.
		foreach (Component observer in observers.ToArray())
		{
			// The engine's Object compares equal to null once destroyed.
			if (observer == null)
			{
				observers.RemoveAll(registered => ReferenceEquals(registered, observer));
				continue;
			}
			observer.SendMessage(name, SendMessageOptions.DontRequireReceiver);
		}
	}
}
