/*
 * Request body carrying a single size value as a 64-bit integer.
 */
namespace LicenseWEBAPI.Models
{
    public class ItemRequest
    {
        public long Size { get; set; }
    }
}
