/*
 * Event data carrying the list of endpoints that an event reports.
 */
using System;
using System.Collections.Generic;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Coordinator
{
    public class EndpointEventArgs : EventArgs
    {
        public IList<Endpoint> Endpoints { get; set; }
    }
}
