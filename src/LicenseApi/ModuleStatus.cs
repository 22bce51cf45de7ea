/*
 * Licence state of one module, worked out from its stored entry.
 */
namespace LicenseApi
{
    public enum ModuleStatus { NotActivated, Activated, Expired }
}
