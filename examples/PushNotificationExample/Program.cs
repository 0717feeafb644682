using System;
using System.Linq;
using System.Threading;
using PushNotificationController;
using Windows.UI.Notifications;

// Registers for toast activation, shows the store-deletion toast, shows the inactivity toast for a store (its
// countdown runs in the background) and prints the countdown, then presses "Sign out" on it as the user would.
static class Program
{
	/// <summary>
	/// The app ID whose shown toasts are queried below.
	/// </summary>
	const string Aumid = "Obrotro.Workspace";

	static void Main()
	{
		// Registration comes first, so activation of the toasts below reaches the handlers.
		CWARegisterPushNotificationOnDazzleStartup.Register();

		StoreDeletionToastHandler.ShowStoreDeletionToast();
		Console.WriteLine("Store-deletion toast: {0}", ToastNotificationManager.GetShown(Aumid).Single().Content.OuterXml);

		var handler = InactivityToastHandler.Instance;
		handler.OnInactivityHandler += (storeUrl, staySignedIn) => Console.WriteLine("OnInactivityHandler({0}, {1})", storeUrl, staySignedIn);
		handler.ShowInactivityTimerToast("Example Store", "https://store.example.test/Dazzle/Store");

		ToastNotification toast = null;
		// This runs at least four seconds so several countdown values print, and keeps going until
		// the inactivity toast is found.
		for (int second = 0; second < 4 || toast == null; second++)
		{
			Thread.Sleep(1000);
			toast = ToastNotificationManager.GetShown(Aumid).FirstOrDefault(t => t.Tag == handler.tag);
			if (toast != null)
				Console.WriteLine("Inactivity toast: {0}", ToastNotificationManager.GetText(toast).Split('\n')[0]);
		}
		Console.WriteLine("Inactivity toast XML: {0}", toast.Content.OuterXml);

		// The button is found by its label, as the user sees it.
		ToastNotificationManager.PressButton(toast, "Sign out");
		Console.WriteLine("Inactivity toast still shown: {0}", ToastNotificationManager.GetShown(Aumid).Any(t => t.Tag == handler.tag));
	}
}
