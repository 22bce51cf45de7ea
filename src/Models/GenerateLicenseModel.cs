/*
 * Input shape for generating a license: license and machine ids, a tool id and a list of
 * per-module license entries.
 */
using LicenseApi;

namespace LicenseWEBAPI.Models
{
    public class GenerateLicenseModel
    {
        public string LicenseId { get; set; }
        public string MachineId { get; set; }
        public int ToolId { get; set; }
        
        public List<ModuleLicense> moduleLicenses { get; set; }
    }
}
