/*
 * Video record details. Each string starts as "N/A", so a field never assigned reads as that text
 * rather than null, and LatLongs starts as an empty list.
 */
using System.Collections.Generic;

namespace RenvoFen.Model
{
    class JsonVideoInfo
    {
        public List<string[]> LatLongs { get; set; } = new List<string[]>();
        public string BackupBy { get; set; } = "N/A";
        public string RecordDate { get; set; } = "N/A";
        public string Duration { get; set; } = "N/A";
        public string DeviceID { get; set; } = "N/A";
        public string DeviceModelName { get; set; } = "N/A";
    }
}
