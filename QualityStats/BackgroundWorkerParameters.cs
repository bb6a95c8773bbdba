/*
 * Bundles an event dictionary and two flags so they can be passed as one object. The constructor
 * sets each field once, and the properties have only getters. The dictionary reference is stored
 * as given, so later changes the caller makes to it show through EventData.
 */
using System.Collections.Generic;

namespace QualityStats
{
    internal sealed class BackgroundWorkerParameters
    {
        private Dictionary<string, string> _eventData;
        public Dictionary<string, string> EventData
        {
            get
            {
                return _eventData;
            }
        }

        private bool _formatData;
        public bool FormatData
        {
            get
            {
                return _formatData;
            }
        }

        private bool _useNewFormat;
        public bool UseNewFormat
        {
            get
            {
                return _useNewFormat;
            }
        }

        /// <summary>
        /// Stores the arguments without checks, so a null eventData is kept as null.
        /// </summary>
        public BackgroundWorkerParameters(Dictionary<string, string> eventData, bool formatData, bool useNewFormat)
        {
            _eventData = eventData;
            _formatData = formatData;
            _useNewFormat = useNewFormat;
        }
    }
}
