/*
 * Request body pairing a license key with a module id.
 */
namespace LicenseWEBAPI.Models
{
    public class LicenseKeyBody
    {
        public string LicenseKey { get; set; }
        public int ModuleId { get; set; }
    }
}
