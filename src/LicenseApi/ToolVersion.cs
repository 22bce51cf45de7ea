/*
 * Licence state of a whole tool: demo, licensed or expired.
 */
namespace LicenseApi
{
    public enum ToolVersion { Demo, Licensed, Expired }
}
