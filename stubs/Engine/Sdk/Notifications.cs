// Stand-in for Unity Mobile Notifications (Unity.Notifications.Android): a registered channel is
// recorded and logged.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Notifications.Android
{
	public enum Importance { Default = 3 }

	public struct AndroidNotificationChannel
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public Importance Importance { get; set; }
	}

	public static class AndroidNotificationCenter
	{
		static readonly List<AndroidNotificationChannel> s_channels = new List<AndroidNotificationChannel>();

		public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
		{
			// Registering an Id again adds a second entry here; Android keeps one channel per Id.
			s_channels.Add(channel);
			Debug.Log("Notification channel registered: " + channel.Id + " (" + channel.Name + ")");
		}

		public static AndroidNotificationChannel[] GetNotificationChannels() { return s_channels.ToArray(); }
	}
}
