/*
 * Request body carrying one license path string.
 */
namespace LicenseWEBAPI.Models
{
    public class LicenseBody
    {
        public string LicensePath { get; set; }
    }
}
