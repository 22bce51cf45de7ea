/*
 * Request body carrying a license key, a machine id and a module id.
 */
namespace LicenseWEBAPI.Models
{
    public class ActivateLicenseRequestModel
    {
        public string LicenseKey { get; set; }
        public string MachineId { get; set; }
        public int ModuleId { get; set; }
    }
}
