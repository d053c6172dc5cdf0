/*
 * Event data carrying two flags: a connection problem and a download problem.
 */
using System;

namespace Evtenia.CloudMigration.Coordinator
{
    public class DownloadStatusEventArgs:EventArgs
    {
        public bool ConnectionProblem { get; set; }
        public bool DownloadProblem { get; set; }
    }
}
