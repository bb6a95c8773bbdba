/*
 * Hands out a session identifier kept in user settings, replacing it with a new one when the
 * session has been idle too long or has lasted too long by the subscription's limits. Each call
 * that keeps the session refreshes its last-event time, so the idle window slides with activity
 * while the lifetime window stays fixed from creation.
 */
using QualityStats.Services.Settings;
using QualityStats.Services.SubscriptionCache;
using Evritra.Tools.Logging;
using System;

namespace QualityStats.Services.SessionManagement
{
    internal sealed class ApplicationSession
    {
        #region Init

        public ApplicationSession( ISubscriptionManager subscriptionManager , IUserSettingsManager userSettingsManager)
        {
            if (subscriptionManager == null || userSettingsManager == null)
            {
                throw new ArgumentNullException("Required Argurments Null for ApplicationSession");
            }

            _subscriptionManager = subscriptionManager;
            _userSettingsManager = userSettingsManager;
        }

        #endregion

        #region Methods

        // use for app crash reset or use to manually reset session
        public void ResetSession()
        {
            CreateNewSession();   
        }

        public string GetSessionId()
        {
            string sessionId = string.Empty;
            if (_userSettingsManager != null)
            {
                sessionId = _userSettingsManager.SessionID;
                //  Allow a session to expire if a certain amount of time has aleady elapsed
                if (SessionTimeExpired())
                {
                    _userSettingsManager.SessionID = sessionId = CreateNewSession();
                }
                else
                {
                    // Only a kept session refreshes this time; a new session sets it in
                    // CreateNewSession.
                    _userSettingsManager.LastEventLogged = DateTime.Now.ToString();
                }
            }
            return sessionId;
        }

        #endregion

        #region Sub routines

        private bool SessionTimeExpired()
        {
            // Starting at true means any failure, such as missing or unparsable stored times,
            // starts a new session.
            bool result = true;

            try
            {
                DateTime now = DateTime.Now;
                int minutesBetweenEvents = _subscriptionManager.GetMaxMinutesBetweenPosts();
                int minutesForSession = _subscriptionManager.GetMaxMinutesForSession();
                // Times are stored with DateTime.ToString and read back with DateTime.Parse, both
                // using the current culture.
                DateTime lastEventTime = DateTime.Parse(_userSettingsManager.LastEventLogged);
                DateTime sessionCreated = DateTime.Parse(_userSettingsManager.SessionCreated);
                lastEventTime = lastEventTime.AddMinutes(minutesBetweenEvents);
                sessionCreated = sessionCreated.AddMinutes(minutesForSession);
                // Example: with 30 minutes allowed between posts, a last event at 10:00 and now
                // 10:31, the idle limit has passed and the session expires even if its lifetime
                // limit has not.
                result = now > lastEventTime || now > sessionCreated;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Occured in {0}: {1}", "SessionTimeExpired", ex.Message);
            }
            return result;
        }

        private string CreateNewSession()
        {
            // Format "N" gives 32 hex digits with no hyphens.
            string sessionId = Guid.NewGuid().ToString("N");
            DateTime dt = DateTime.Now;
            _userSettingsManager.SessionID = sessionId;
            _userSettingsManager.SessionCreated = dt.ToString();
            _userSettingsManager.LastEventLogged = dt.ToString();
            return sessionId;
        }

        #endregion

        #region Members

        private readonly ISubscriptionManager _subscriptionManager;
        private readonly IUserSettingsManager _userSettingsManager;

        #endregion

    }
}
