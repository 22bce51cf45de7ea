/*
 * Per-module license entry holding an index, a name, an item count, a size and total days.
 */
namespace LicenseWEBAPI.Models
{
    public class ModuleLicense
    {
        public int ModuleIndex { get; set; }
        public string ModuleName { get; set; }
        public int ItemCount { get; set; }
        public long Size { get; set; }
        public int TotalDays { get; set; }

    }
}
