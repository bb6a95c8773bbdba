/*
 * Wraps a single Update with a review category and an expanded flag. The category starts as
 * PICKLIST, and the Update cannot be replaced after construction.
 */
using System;
using Tvsu.Beans;

namespace Tvsu.Util
{
    public class UpdateDetails
    {
        /// <summary>
        /// Many names are aliases of the same four values, e.g. INSTALL, DEFER and Deferred all
        /// equal TODEFER (1), so code that compares these values cannot tell the aliases apart.
        /// </summary>
        public enum ReviewType {REVIEW=0, TODEFER = 1, HIDDEN = 2, PICKLIST = 3,
            NONE = REVIEW, VISIBLE = REVIEW, FORCE = REVIEW, Selected = REVIEW,
            DEFER = TODEFER, VISIBLESUBSCRIPTION = TODEFER, INSTALL = TODEFER, Deferred = TODEFER,
            HIDE = PICKLIST, IGNORED = PICKLIST};

        private Update update;
        private bool expanded = false;
        private ReviewType type = ReviewType.PICKLIST;

        public UpdateDetails(Update upd)
        {
            this.update = upd;
        }

        public Update Update
        {
            get
            {
                return update;
            }
        }

        public ReviewType Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
            }
        }

        public bool Expanded
        {
            get
            {
                return this.expanded;
            }
            set
            {
                this.expanded = value;
            }
        }
    }

}
