/*
 * Tests toast handling against a notification manager that lets tests list shown toasts, read
 * their text and press their buttons. Inactivity callbacks go to a test premise set on the shared
 * InactivityToastHandler instead of signing out. Each test can then see which URL and choice
 * reached the handler.
 */
using System;
using System.Linq;
using System.Threading;
using PushNotificationController;
using Windows.UI.Notifications;
using Xunit;

namespace Dazzle.Tests
{
	public class PushNotificationTests
	{
		/// <summary>
		/// Shown toasts are looked up under this application ID.
		/// </summary>
		const string Aumid = "Obrotro.Workspace";

		/// <summary>
		/// xUnit builds a new instance per test, so registration runs before every test.
		/// </summary>
		public PushNotificationTests()
		{
			CWARegisterPushNotificationOnDazzleStartup.Register();
		}

		[Fact]
		public void InactivityToastCountsDownUntilAButtonIsPressed()
		{
			string seenUrl = null;
			bool? seenChoice = null;
			var handler = InactivityToastHandler.Instance;
			handler.SetTestPremise((url, staySignedIn) => { seenUrl = url; seenChoice = staySignedIn; });
			var countdown = new Thread(() => handler.ShowInactivityTimerToast("Test Store", "https://inactive.example.test/Dazzle/Store"));
			countdown.Start();
			Assert.True(countdown.Join(TimeSpan.FromSeconds(5)));   // the caller goes on while the toast counts down

			// The toast is tagged with the store URL's host and grouped by store name. Over 2.2
			// seconds its text changes and reads as a countdown below three minutes.
			var toast = ToastNotificationManager.GetShown(Aumid).Single(t => t.Tag == "inactive.example.test");
			Assert.Equal("Test Store", toast.Group);
			string first = ToastNotificationManager.GetText(toast);
			Thread.Sleep(2200);
			string later = ToastNotificationManager.GetText(toast);
			Assert.StartsWith("Signing out in (2:5", later);
			Assert.NotEqual(first, later);

			// Pressing Stay signed in hands the URL and true to the premise and removes the toast.
			ToastNotificationManager.PressButton(toast, "Stay signed in");
			Assert.Equal("https://inactive.example.test/Dazzle/Store", seenUrl);
			Assert.True(seenChoice);
			Assert.DoesNotContain(ToastNotificationManager.GetShown(Aumid), t => t.Tag == "inactive.example.test");
		}

		[Fact]
		public void ActivationWithoutTheInactivityActionReachesNoHandler()
		{
			bool invoked = false;
			InactivityToastHandler.Instance.SetTestPremise((url, staySignedIn) => invoked = true);
			var activator = new CWAHandleNotificationActivator();
			// Empty arguments and a signout action without storeUrl reach no handler. Only the
			// call with a URL-encoded storeUrl does.
			activator.OnActivated("", Aumid);
			activator.OnActivated("action=signout", Aumid);
			Assert.False(invoked);
			activator.OnActivated("action=signout&storeUrl=https%3A%2F%2Fs.example.test%2F", Aumid);
			Assert.True(invoked);
		}

		[Fact]
		public void StoreDeletionToastIsShown()
		{
			StoreDeletionToastHandler.ShowStoreDeletionToast();
			var toast = ToastNotificationManager.GetShown(Aumid).Single(t => t.Tag == "Store-Deleted");
			Assert.Equal("Message", toast.Group);
			Assert.Equal("Account removed\nYour administrator removed this account. Its apps and desktops are no longer available.", ToastNotificationManager.GetText(toast));
			Assert.InRange(toast.ExpirationTime.Value - DateTimeOffset.Now, TimeSpan.FromHours(23), TimeSpan.FromHours(24));
		}

		[Fact]
		public void MessageRoundTripsThroughXml()
		{
			var message = new TNMessage { ServiceID = "svc", EventID = "evt-1", Actionurl = "https://feeds.example.test/a?b=1&c=2" };
			// The action URL contains an ampersand, so the round trip checks that it survives XML
			// escaping.
			var copy = TNMessage.ToTNMessage(TNMessage.ToXml(message));
			Assert.Equal(("svc", "evt-1", "https://feeds.example.test/a?b=1&c=2"), (copy.ServiceID, copy.EventID, copy.Actionurl));
		}
	}
}
