/*
 * Response shape for one module's subscription: module id and name, item count, size and total
 * days, plus the license and tool ids it belongs to.
 */
namespace LicenseWEBAPI.Models
{
    public class LicenseSubscriptionResponseModel
    {
        public int ModuleId { get; set; }
        public string ModuleName { get; set; }
        public int ItemCount{ get; set; }
        public long Size { get; set; }
        public int TotalDays { get; set; }
        public string LicenseId { get; set; }
        public int ToolId { get; set; }
    }
}
