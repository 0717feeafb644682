using System;
using Microsoft.QueryStringDotNET;
using Windows.UI.Notifications;
using Dazzle.Logger;

namespace PushNotificationController
{
    /// <summary>
    /// What a toast's activation (a button pressed) is handed to.
    /// </summary>
    public abstract class NotificationActivator
    {
        /// <summary>
        /// arguments is the activation string of the button that was pressed.
        /// </summary>
        public abstract void OnActivated(string arguments, string appUserModelId);
    }

    /// <summary>
    /// Handles the activation of Dazzle's toasts: the inactivity toast's button arguments go to its handler.
    /// </summary>
    public class CWAHandleNotificationActivator : NotificationActivator
    {
        public override void OnActivated(string arguments, string appUserModelId)
        {
            Tracer.DServices.Trace("Toast activated for " + appUserModelId + ": " + arguments);
            QueryString args = QueryString.Parse(arguments);
            // Only the inactivity toast's buttons carry an action and the store; other activations are only traced.
            if ((args["action"] == "staysignedin" || args["action"] == "signout") && args["storeUrl"] != null)
                InactivityToastHandler.Instance.InvokeHandler(args);
        }
    }

    /// <summary>
    /// Registers the app (its AUMID and activator) with the notification centre, and creates its toast notifier.
    /// </summary>
    public static class CWANotificationManager
    {
        /// <summary>
        /// Null until RegisterAumidAndComServer succeeds; the other members throw until then.
        /// </summary>
        private static string _aumid;

        public static void RegisterAumidAndComServer<T>(string aumid) where T : NotificationActivator
        {
            // A later call replaces the AUMID, but activators already registered keep the one they
            // captured.
            if (string.IsNullOrWhiteSpace(aumid))
                throw new ArgumentException("An AUMID is required", nameof(aumid));
            _aumid = aumid;
        }

        public static void RegisterActivator<T>() where T : NotificationActivator, new()
        {
            if (_aumid == null)
                throw new InvalidOperationException("RegisterAumidAndComServer must be called first");
            // A local copy, so re-registering a different AUMID does not change what this
            // activator is given.
            string aumid = _aumid;
            T activator = new T();
            ToastNotificationManager.RegisterActivator(aumid, arguments => activator.OnActivated(arguments, aumid));
        }

        public static ToastNotifier CreateToastNotifier()
        {
            if (_aumid == null)
                throw new InvalidOperationException("RegisterAumidAndComServer must be called first");
            // A new notifier is created on every call.
            return ToastNotificationManager.CreateToastNotifier(_aumid);
        }
    }
}
