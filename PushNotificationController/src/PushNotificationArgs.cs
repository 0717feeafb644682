/*
 * Event data holding a feed ID and an action URL, set by the constructor and reassignable
 * afterwards.
 */
using System;

namespace PushNotificationController
{
    public class PushNotificationArgs :EventArgs
    {
        public PushNotificationArgs(string feedcardId ,string actionUrl)
        {
            FeedId = feedcardId;
            ActionUrl = actionUrl;
        }

        public string FeedId { get; set; }
        public string ActionUrl { get; set; }
    }
}
