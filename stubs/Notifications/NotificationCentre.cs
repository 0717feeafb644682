// Stand-in for Windows.UI.Notifications, the Windows notification centre: it keeps the toasts shown per app,
// updates their data while they are shown (NotificationNotFound once they are gone), removes them from the
// history, and stands for the user too: pressing a shown toast's button dismisses the toast and activates the
// app's registered activator with the button's arguments (on Windows, through COM).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Windows.UI.Notifications
{
	public enum NotificationUpdateResult
	{
		Succeeded,
		Failed,
		NotificationNotFound
	}

	public class NotificationData
	{
		public IDictionary<string, string> Values { get; } = new Dictionary<string, string>();
		public uint SequenceNumber { get; set; }
	}

	public class ToastNotification
	{
		public ToastNotification(XmlDocument content)
		{
			Content = content;
		}

		public XmlDocument Content { get; }
		public string Tag { get; set; }
		public string Group { get; set; }
		public NotificationData Data { get; set; }
		public DateTimeOffset? ExpirationTime { get; set; }
		internal string AppId;
	}

	public class ToastNotifier
	{
		readonly string appId;

		internal ToastNotifier(string appId)
		{
			this.appId = appId;
		}

		public void Show(ToastNotification toast)
		{
			lock (ToastNotificationManager.Shown)
			{
				ToastNotificationManager.History.Remove(toast.Tag, toast.Group, appId);
				toast.AppId = appId;
				ToastNotificationManager.Shown.Add(toast);
			}
		}

		public NotificationUpdateResult Update(NotificationData data, string tag, string group)
		{
			lock (ToastNotificationManager.Shown)
			{
				var toast = ToastNotificationManager.Find(appId, tag, group);
				if (toast == null)
					return NotificationUpdateResult.NotificationNotFound;
				if (toast.Data == null || data.SequenceNumber == 0 || data.SequenceNumber > toast.Data.SequenceNumber)
				{
					if (toast.Data != data)
						toast.Data = new NotificationData { SequenceNumber = data.SequenceNumber };
					foreach (var value in data.Values.ToList())
						toast.Data.Values[value.Key] = value.Value;
				}
				return NotificationUpdateResult.Succeeded;
			}
		}
	}

	public class ToastNotificationHistory
	{
		public void Remove(string tag, string group, string applicationId)
		{
			lock (ToastNotificationManager.Shown)
				ToastNotificationManager.Shown.RemoveAll(t => t.AppId == applicationId && t.Tag == tag && t.Group == group);
		}
	}

	public static class ToastNotificationManager
	{
		internal static readonly List<ToastNotification> Shown = new List<ToastNotification>();
		static readonly Dictionary<string, Action<string>> activators = new Dictionary<string, Action<string>>();

		public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();

		public static ToastNotifier CreateToastNotifier(string applicationId)
		{
			return new ToastNotifier(applicationId);
		}

		internal static ToastNotification Find(string appId, string tag, string group)
		{
			return Shown.FirstOrDefault(t => t.AppId == appId && t.Tag == tag && t.Group == group &&
				(!t.ExpirationTime.HasValue || t.ExpirationTime > DateTimeOffset.Now));
		}

		// The COM activator registered for an app: called with a pressed button's arguments.
		public static void RegisterActivator(string applicationId, Action<string> activate)
		{
			lock (activators)
				activators[applicationId] = activate;
		}

		// The user's side: the toasts on screen, their text as shown (bound data filled in), and a button pressed.
		public static IList<ToastNotification> GetShown(string applicationId)
		{
			lock (Shown)
				return Shown.Where(t => t.AppId == applicationId).ToList();
		}

		public static string GetText(ToastNotification toast)
		{
			lock (Shown)
				return string.Join("\n", toast.Content.SelectNodes("//text").Cast<XmlElement>().Select(e =>
					toast.Data == null ? e.InnerText : toast.Data.Values.Aggregate(e.InnerText, (text, v) => text.Replace("{" + v.Key + "}", v.Value))));
		}

		public static void PressButton(ToastNotification toast, string buttonContent)
		{
			var action = (XmlElement)toast.Content.SelectSingleNode("//actions/action[@content='" + buttonContent + "']");
			History.Remove(toast.Tag, toast.Group, toast.AppId);
			Action<string> activate;
			lock (activators)
				activators.TryGetValue(toast.AppId, out activate);
			activate?.Invoke(action.GetAttribute("arguments"));
		}
	}
}
