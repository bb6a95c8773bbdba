/*
 * One update history row, whose properties UpdateDatabase maps to the updatehistory columns, with
 * AddtionalInfo going to additionalinfo.
 */
using System;

namespace Tvsu.UpdateHistory
{
    public class UpdateHistory
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public string Severity { get; set; }
        public string AddtionalInfo { get; set; }

        public string InstallDate { get; set; }
    }
}
