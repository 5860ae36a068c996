/*
 * Settings stored as JSON by the main window between runs; MaxSessionHours stays 4 when the file
 * lacks it.
 */
using System;

namespace Tf_Wpf_OmegaCsv_Client.Models
{
    public class UISettings
    {
        public string ExportFolder { get; set; }
        public int IntervalMinutes { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string UserName { get; set; }
        public int MaxSessionHours { get; set; } = 4; // default 4 hours
    }
}
