/*
 * Outcome of asking whether an item may be added to a module.
 */
namespace LicenseApi
{
    public enum ItemStatus { Allowed, Exists, LimitReached, ModuleNotActivated }
}
