using System;
using System.Collections.Generic;

namespace readit.Model
{
    /// <summary>
    /// One analytics event with its parameters.
    /// </summary>
    public sealed class FlurryEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:readit.Model.FlurryEvent"/> class.
        /// </summary>
        /// <param name="evtType">Type of the event.</param>
        /// <param name="data">Data to send with the event, use {null} instead of nothing.</param>

        public FlurryEvent(FlurryEventType evtType, Dictionary<string, string> data = null)
        {
            EvtType = evtType;
            // Data is never null after construction, so callers may add entries without checking.
            if (data != null)
                Data = data;
            else
                Data = new Dictionary<string, string>();
        }

        public FlurryEventType EvtType { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }
}
