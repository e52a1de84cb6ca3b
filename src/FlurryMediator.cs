/*
 * Turns app events into analytics tags. Each public method builds a FlurryEvent with a small
 * string dictionary, and Send maps its type to a display key and a final parameter set. Init must
 * run before any other call, since Send reads the key table that Init fills and FlurryManager is
 * initialised there. With _active set, tags go to FlurryManager, and otherwise they are only
 * written to the console. Sent events also carry the user's email whenever AppConfig has one.
 */
using System;
using System.Collections.Generic;
using readit.Model;
using readit.Droid;

namespace readit
{
    public static class FlurryMediator
    {
        private static Dictionary<FlurryEventType, string> _eventKeys;
        /// <summary>
        /// This is readonly and true, so the console-only branches are not taken with the value as
        /// set.
        /// </summary>
        private static readonly bool _active = true;

        public static void Init()
        {
            _eventKeys = new Dictionary<FlurryEventType, string>();
            _eventKeys[FlurryEventType.USER_ACTION] = "User action";
            _eventKeys[FlurryEventType.EVENT_APP_STARTED] = "App started";
            _eventKeys[FlurryEventType.EVENT_LOGIN_SUCCESSED] = "Login successed";
            _eventKeys[FlurryEventType.EVENT_PAGE_VIEWED] = "Page viewed";
            _eventKeys[FlurryEventType.EVENT_TRACK_DOWNLOADED] = "Track downloaded";
            _eventKeys[FlurryEventType.EVENT_TRACK_DOWNLOAD_FAILED] = "Track download failed";
            _eventKeys[FlurryEventType.EVENT_CHANGE_LANGUAGE] = "Change language";
            _eventKeys[FlurryEventType.EVENT_CHANGE_CATALOG] = "Change catalog";



            if (_active)
			{
				FlurryManager.Init();
			}
        }

        public static void StartSession()
        {
			if (_active == false)
			{
				return;
			}
            FlurryManager.StartSession();

        }

        public static void StopSession()
        {
			if (_active == false)
			{
				return;
			}
            FlurryManager.StopSession();

        }


        public static void TagAction(string actionName, string actionDetails)
        {
            Dictionary<string, string> data = new Dictionary<string, string>() {
                { "User Action", actionName },
                { "Details", actionDetails }
            };
            Send(new FlurryEvent(FlurryEventType.USER_ACTION, data));
        }

        public static void TagPage(string pageName)
        {
            Dictionary<string, string> data = new Dictionary<string, string>() {
                { "pageName", pageName }
            };
            Send(new FlurryEvent(FlurryEventType.EVENT_PAGE_VIEWED, data));
        }

        public static void AppHasStarted()
        {
            Send(new FlurryEvent(FlurryEventType.EVENT_APP_STARTED, null));
        }

        public static void TrackDownloaded(CatalogItem item)
        {
            Dictionary<string, string> data = new Dictionary<string, string>() {
                { "trackName", item.Title }
            };
            Send(new FlurryEvent(FlurryEventType.EVENT_TRACK_DOWNLOADED, data));
        }

        public static void TrackDownloadFailed(CatalogItem item)
        {
            Dictionary<string, string> data = new Dictionary<string, string>() {
                { "trackName", item.Title }
            };
            Send(new FlurryEvent(FlurryEventType.EVENT_TRACK_DOWNLOAD_FAILED, data));
        }


        public static void HasLoggedIn()
        {
            Send(new FlurryEvent(FlurryEventType.EVENT_LOGIN_SUCCESSED, null));
        }

        // Data : [Action] : [ActionDetails]
        private static void Send(FlurryEvent evt)
        {
            var goAhead = true;
            // Throws if Init has not run or if the type has no key.
            string eventKey = _eventKeys[evt.EvtType];

            Dictionary<string, string> eventData = new Dictionary<string, string>();
            if (String.IsNullOrEmpty(AppConfig.UserEmail) == false)
            {
                eventData.Add("userEmail", AppConfig.UserEmail);
            }

            switch (evt.EvtType)
            {
                case FlurryEventType.USER_ACTION:
                    // User actions send the caller's own dictionary, so userEmail is added to that
                    // object rather than to the one built above.
                    eventData = evt.Data;
                    if (String.IsNullOrEmpty(AppConfig.UserEmail) == false)
                    {
                        eventData.Add("userEmail", AppConfig.UserEmail);
                    }

                    break;
                case FlurryEventType.EVENT_PAGE_VIEWED:
                    // Page views rename the "pageName" entry to "page".
                    eventData.Add("page", evt.Data["pageName"]);
                    break;
                case FlurryEventType.EVENT_APP_STARTED:
                    break;
                case FlurryEventType.EVENT_LOGIN_SUCCESSED:
                    break;
                case FlurryEventType.EVENT_TRACK_DOWNLOADED:
                case FlurryEventType.EVENT_TRACK_DOWNLOAD_FAILED:
                    eventData.Add("trackName", evt.Data["trackName"]);
                    break;
                default:
                    // Types without a case, such as EVENT_CHANGE_LANGUAGE and
                    // EVENT_CHANGE_CATALOG, are dropped without sending even though they have
                    // keys.
                    goAhead = false;
                    break;
            }
			
			if (goAhead)
                {
					if (_active)
					{

 		               FlurryManager.SendTag(eventKey, eventData);
					} else {
						Console.WriteLine ("Flurry: simulate sending '" + eventKey + "' with params " + eventData.ToString ());
					}
                }
            
        }
    }
}
