/*
 * Plain data row for the Omega CSV export, holding event code, date and time, lane order, bib,
 * athlete names and nation, plus length, two titles, sponsor, and two record texts with their
 * codes. It has no logic, and all properties are freely settable.
 */
using System;

namespace Tf_Wpf_OmegaCsv_Client.Models
{
    public class ExportOmegaCSVModel
    {
        public int EventCode { get; set; }
        public DateTime Date { get; set; }
        public string Time { get; set; }
        public int LaneOrder { get; set; }
        public int Bib { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string Nation { get; set; }

        public string Length { get; set; }

        public string Title1 { get; set; }

        public string Title2 { get; set; }

        public string Sponsor { get; set; }

        public string Record1 { get; set; }

        public string Record2 { get; set; }

        public string RecordCode1 { get; set; }

        public string RecordCode2 { get; set; }
    }
}
