/*
 * Shows Windows toast notifications for two cases and registers the app so it can receive toast
 * activations. A store-deletion toast is a fixed two-line message. An inactivity toast names a
 * store and offers stay-signed-in and sign-out buttons whose arguments carry the store URL. It
 * counts down from three minutes on a background thread that rewrites the toast's bound data each
 * second, then removes the toast when time is up or an update fails. Button choices reach the
 * callbacks added with SetTestPremise through InvokeHandler, and toasts are found for update and
 * removal by tag and group under the app ID that Register uses.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;

using Microsoft.QueryStringDotNET;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;
using Dazzle.Logger;
using System.Collections.Generic;

namespace PushNotificationController
{
    /// <summary>
    /// StoreDeletion Toast Handler and having Action and property initialized for Different Store Notification. 
    /// </summary>
    public class StoreDeletionToastHandler
    {
        /// <summary>
        /// The tag and group are fixed, so a second deletion toast replaces the first instead of
        /// stacking beside it.
        /// </summary>
        private const string tag = "Store-Deleted";
        private const string group = "Message";
        /// <summary>
        /// These are read from resources once, when the type is first used, so a later UI culture
        /// change does not alter these texts.
        /// </summary>
        private static string StoreDeletionTitle { get; set; } = ToastNotificationLibrary.Resources.NotificationResource.StoreDeletionTitle;
        private static string StoreDeletionMessage { get; set; } = ToastNotificationLibrary.Resources.NotificationResource.StoreDeletionMessage;
        public StoreDeletionToastHandler()
        {
        }

        public static void ShowStoreDeletionToast()
        {
            // Construct the toast content
            var content = new ToastContentBuilder()
            .AddVisualChild(new AdaptiveText()
            {
                Text = StoreDeletionTitle,
                HintStyle = AdaptiveTextStyle.Default
            })
            .AddVisualChild(new AdaptiveText()
            {
                Text = StoreDeletionMessage,
                HintStyle = AdaptiveTextStyle.Default
            }).GetToastContent();

            var toast = new ToastNotification(content.GetXml());
            toast.Tag = tag;
            toast.Group = group;
            toast.Data = new NotificationData();
            // The expiry is one day ahead in local time, after which Windows drops the toast from
            // the action center if it is still there.
            toast.ExpirationTime = DateTime.Now.AddDays(1);

            // And create the toast notification
            CWANotificationManager.CreateToastNotifier().Show(toast);
        }
    }

    /// <summary>
    /// Registering Device for Toast Notification 
    /// </summary>
    public class CWARegisterPushNotificationOnDazzleStartup
    {
        /// <summary>
        /// Any exception from either registration call is logged and swallowed, so startup carries
        /// on without toast activation.
        /// </summary>
        public static void Register()
        {
            try
            {
                // This app ID must match aumid in InactivityToastHandler, which
                // ClearInactivityToastHistory passes when removing toasts.
                CWANotificationManager.RegisterAumidAndComServer<CWAHandleNotificationActivator>("Obrotro.Workspace");
                CWANotificationManager.RegisterActivator<CWAHandleNotificationActivator>();
                Tracer.DServices.Trace("Push Notification Register is Successful.");
            }
            catch (Exception e)
            {
                Tracer.DServices.Error("Exception Occur while Registring the Device " + e.ToString());
            }
        }
    }

    /// <summary>
    /// InactivityToastHandler is responsible to Invoke OnInactivityHandler when store is invoked and clear Toast history for particular Tag and group name 
    /// stores the values of ToastMessageContent,ToastMessageSubContent,ToastMessageStoreName,ToastMessageStoreUrl and ToastMessageDomain from resource file.
    /// </summary>
    public class InactivityToastHandler : IInactivityToastHandler
    {
        /// <summary>
        /// The resource texts are read when the instance is built, and the three empty strings are
        /// overwritten by each ShowInactivityTimerToast call.
        /// </summary>
        private string ToastMessageContent { get; set; } = ToastNotificationLibrary.Resources.NotificationResource.ToastMessageContent;
        private string ToastMessageSubContent { get; set; } = ToastNotificationLibrary.Resources.NotificationResource.ToastMessageSubContent;
        private string ToastMessageStoreName { get; set; } = string.Empty;
        private string ToastMessageStoreUrl { get; set; } = string.Empty;
        private string ToastMessageDomain { get; set; } = string.Empty;

        /// <summary>
        /// This is a multicast delegate, and every subscriber added through SetTestPremise receives
        /// the store URL and the stay-signed-in flag.
        /// </summary>
        public Action<string, bool> OnInactivityHandler;
        /// <summary>
        /// This holds the most recently shown toast, but the countdown thread gets its own
        /// reference, so reassigning this field on a later call does not redirect a running
        /// countdown.
        /// </summary>
        public ToastNotification toast;
        public string tag = "";
        public string group = "";
        public string aumid = "Obrotro.Workspace";

        public InactivityToastHandler()
        {
        }

        /// <summary>
        /// OnInactivityHandler action on store url and flag signout
        /// </summary>
        public void SetTestPremise(Action<string, bool> oninactivityHandlerTest)
        {
            // Because += stacks handlers, registering the same callback twice invokes it twice per
            // click.
            OnInactivityHandler += oninactivityHandlerTest;
        }

        /// <summary>
        /// ShowInactivityTimerToast for Desktop and Send Notification.
        /// </summary>       
        public void ShowInactivityTimerToast(string storeName, string storeUrl)
        {
            ToastMessageStoreName = storeName;
            ToastMessageStoreUrl = storeUrl;
            // This throws for a null or relative URL before anything is shown; the host name
            // becomes the tag and the store name the group, the pair UpdateToast and
            // ClearInactivityToastHistory use to find this toast.
            ToastMessageDomain = new System.Uri(storeUrl).Host;
            tag = ToastMessageDomain;
            group = storeName;
            // Both buttons get the same value, and InvokeHandler only logs it.
            string Id = "{413D5FAE-CAF9-44CB-BD70-D2F8FF219772}";

            // The first line is bound to the timerProgress data value, so the countdown can change
            // it through Update without rebuilding the XML; both buttons carry the action, ID and
            // storeUrl keys that InvokeHandler reads.
            var content = new ToastContentBuilder()
            .AddVisualChild(new AdaptiveText()
            {
                Text = new BindableString("timerProgress"),
                HintStyle = AdaptiveTextStyle.Default
            })
            .AddAttributionText(ToastMessageContent, null)

            // Header
            .AddVisualChild(new AdaptiveGroup()
            {
                Children =
                {
                    new AdaptiveSubgroup()
                    {
                        Children =
                        {
                            new AdaptiveText()
                            {
                                Text = ToastNotificationLibrary.Resources.NotificationResource.Storename + ToastMessageStoreName,
                                HintStyle = AdaptiveTextStyle.Body
                            },

                            new AdaptiveText()
                            {
                                Text = ToastNotificationLibrary.Resources.NotificationResource.StoreUrl + ToastMessageDomain,
                                HintStyle = AdaptiveTextStyle.BodySubtle
                            },
                            new AdaptiveText()
                            {
                                Text = ToastMessageSubContent,
                                HintStyle = AdaptiveTextStyle.Caption
                            }
                        }
                    }
                }
            })
            .AddButton(new ToastButton(ToastNotificationLibrary.Resources.NotificationResource.StaySignedIn, new QueryString()
            {
                { "action", "staysignedin" },
                { "ID", Id },
                { "storeUrl", ToastMessageStoreUrl }
            }.ToString()))
            .AddButton(new ToastButton(ToastNotificationLibrary.Resources.NotificationResource.SignOut, new QueryString()
            {
                { "action", "signout" },
                { "ID", Id },
                { "storeUrl", ToastMessageStoreUrl }
            }.ToString()))            
            .GetToastContent();
            toast = new ToastNotification(content.GetXml());
            toast.Tag = tag;
            toast.Group = group;
            toast.Data = new NotificationData();           
            // This initial text is shown before the countdown thread replaces it, within about a
            // second, with the measured remaining time.
            toast.Data.Values["timerProgress"] = ToastNotificationLibrary.Resources.NotificationResource.TimerProgressTitle + " (2:59)";
            // A sequence number of 0 makes Windows apply each data update regardless of order.
            toast.Data.SequenceNumber = 0;

            // And create the toast notification; its countdown runs on a thread of its own, so that the caller goes on
            CWANotificationManager.CreateToastNotifier().Show(toast);
            // The thread is a background thread so a pending countdown does not keep the process
            // alive at exit, and the toast is passed as the start argument rather than read from
            // the field.
            new Thread(shown => UpdateToast((ToastNotification)shown)) { IsBackground = true }.Start(toast);
        }

        /// <summary>
        /// ClearInactivityToastHistory will clear notification given tag and group parameter.
        /// </summary>        
        public void ClearInactivityToastHistory(string tag, string group)
        {
            Tracer.Misc.Trace("InactivityTimer: Toast History clear called = " + tag + " and " + group);
            // Removal is scoped to this app ID, so toasts with the same tag and group from other
            // apps are untouched.
            ToastNotificationManager.History.Remove(tag, group, aumid);
        }

        /// <summary>
        /// UpdateToast refreshes the remaining time in the notification every second until it runs out, then clears the notification.
        /// </summary>        
        public void UpdateToast(ToastNotification toast)
        {
            // The three minutes are measured from when this thread starts, not from when Show
            // returned.
            int timerTotalMinutes = 3;
            DateTime startTime = DateTime.UtcNow;
            DateTime endTime = startTime.AddMinutes(timerTotalMinutes);
            toast.Data.SequenceNumber = 0;
            NotificationUpdateResult result;
            // Update the toast progress while there is still time left        
            do
            {
                TimeSpan timeLeft = endTime - DateTime.UtcNow;
                // The m\:ss format truncates, so 2:59.99 left shows as 2:59; the 0:00 test below
                // matches only in the final second while the total stays under ten minutes, since
                // 10:00 would also contain it.
                toast.Data.Values["timerProgress"] = ToastNotificationLibrary.Resources.NotificationResource.TimerProgressTitle +" (" + timeLeft.ToString(@"m\:ss") + ")";
                // Update the existing notification's data
                result = CWANotificationManager.CreateToastNotifier().Update(toast.Data, toast.Tag, toast.Group);
                // The sleep follows the update, so after 0:00 is written it stays visible for
                // about a second before removal.
                Thread.Sleep(1000);
            }
            while (result.Equals(NotificationUpdateResult.Succeeded) && !toast.Data.Values["timerProgress"].Contains("0:00"));

            // This is reached both on timeout and when Update stops succeeding, for example after
            // the user dismissed the toast, so removal runs either way.
            ClearInactivityToastHistory(toast.Tag, toast.Group);
        }

        /// <summary>
        /// Invoke handler when a button is clicked in Notification and pass the store url and the stay signed in choice.
        /// </summary>       
        public void InvokeHandler(QueryString tfArgument)
        {
            Tracer.Misc.Trace("InactivityTimer: Invoke handler on click store = " + tfArgument["storeUrl"] + " and ID = " + tfArgument["ID"]);
            // Any action other than staysignedin, including signout, yields false.
            var isstaySignedIn = tfArgument["action"] == "staysignedin";
            // If no handler was ever added, the click has no effect beyond the log line.
            OnInactivityHandler?.Invoke(tfArgument["storeUrl"], isstaySignedIn);
        }

        /// <summary>
        /// Initializing singleton 
        /// </summary>    
        public static InactivityToastHandler Instance { get; } = new InactivityToastHandler();
    }
}
