/*
 * Holds the state of one update session: the request and response update lists, a deferred-updates
 * list and the current step as a State value. All four are plain get/set properties with no
 * checks, so any of them may be null. A new Session starts with null lists and the state
 * CANDIDATE, the enum's zero value.
 */
using System.Collections;

namespace Tvsu.Engine
{
    public class Session
    {
        private IList updateRequest;
        private IList updateResponse;
        private Session.State state;
        private IList deferredUpdates;

        public Session()
        {
        }

        public IList UpdateRequest
        {
            get
            {
                return updateRequest;
            }
            set
            {
                updateRequest = value;
            }
        }

        public IList UpdateResponse
        {
            get
            {
                return updateResponse;
            }
            set
            {
                updateResponse = value;
            }
        }

        public Session.State SessionState
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public IList DeferredUpdates
        {
            get
            {
                return deferredUpdates;
            }
            set
            {
                deferredUpdates = value;
            }
        }

        public enum State
        {
            CANDIDATE = 0,
            APPLICABILITY = 1,
            INSTALLATION = 2,
            VIEW_README = 3,
            VIEW_LICENSE = 4,
            DOWNLOADING = 5
        }
    }
}
