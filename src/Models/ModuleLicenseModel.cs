/*
 * Per-module license state: status, creation time, total days, item and size totals, used size and
 * a list of item strings.
 */
using LicenseApi;

namespace LicenseWEBAPI.Models
{
    public class ModuleLicenseModel
    {
        public ModuleStatus Status { get; set; }
        public DateTime DateCreated { get; set; }
        public int TotalDays { get; set; }
        public int TotalItems { get; set; }
        public long lTotalSize { get; set; }
        /// <summary>
        /// Initialized to an empty list, so a freshly constructed instance starts with no null
        /// Items.
        /// </summary>
        public List<string> Items { get; set; } = new();
        public long lUsedSize { get; set; }
    }
}
