/*
 * Answers licence checks for one tool from its ToolRecord, which is loaded once in the constructor
 * and saved after each change. It activates modules by posting a key to the licence server. Module
 * status comes from the stored module entry and its end date. Tool status is Licensed when any
 * module is active, otherwise Demo or Expired by demo days. Item and storage checks first require
 * an activated module, then test the item limit or byte quota, and ValidateItemAndStorage and
 * UpdateStorage record the usage.
 */
using LicenseWEBAPI.Models;
using LicenseWithApi.Data;
using System.Net.Http.Json;
using System.Text.Json;

namespace LicenseApi
{
    /// <summary>
    /// Answers one tool's licence questions from its stored record; activations are decided by the licence server.
    /// </summary>
    public class CLicenseHandler
    {
        /// <summary>
        /// Static, so it is shared by every handler; Program.cs sets it from the "LicenseServerUrl"
        /// configuration value, and the tests overwrite it.
        /// </summary>
        public static string LicenseServerUrl;

        private static readonly HttpClient _httpClient = new HttpClient();

        private readonly int _toolId;
        private readonly ToolRecord _record;

        public CLicenseHandler(int toolId, string toolName)
        {
            _toolId = toolId;
            // A tool id with no file gets one created and saved here, so the first handler for a
            // tool starts its demo clock.
            _record = ToolRecord.Load(toolId);
        }

        public ToolVersion GetLicenceStatus(int demoDays)
        {
            // GetModuleStatus ignores the name, hence the empty string; a module whose days have
            // run out does not count toward Licensed.
            if (_record.Modules.Keys.Any(moduleId => GetModuleStatus(moduleId, "") == ModuleStatus.Activated))
                return ToolVersion.Licensed;
            // Days truncates to whole days: a record 29.9 days old gives 29 < 30, so Demo; at 30
            // days it is Expired, and demoDays 0 always gives Expired.
            return (DateTime.Now - _record.DemoStart).Days < demoDays ? ToolVersion.Demo : ToolVersion.Expired;
        }

        public ModuleStatus GetModuleStatus(int moduleId, string moduleName)
        {
            if (!_record.Modules.TryGetValue(moduleId, out ModuleLicenseModel module))
                return ModuleStatus.NotActivated;
            // Expiry is worked out on each call and never stored: with TotalDays 30, the module
            // reports Expired once 30 days have passed since DateCreated.
            if (module.DateCreated.AddDays(module.TotalDays) < DateTime.Now)
                return ModuleStatus.Expired;
            return module.Status;
        }

        public ItemStatus GetItemStatusOnAddItem(int moduleId, string moduleName, string itemId, ref string message)
        {
            if (!IsActivated(moduleId, moduleName, ref message))
                return ItemStatus.ModuleNotActivated;

            // IsActivated returned true only because this key exists, so the indexer finds it.
            ModuleLicenseModel module = _record.Modules[moduleId];
            // Exists is checked before the limit, so an item already counted still passes when the
            // module is full.
            if (module.Items.Contains(itemId))
                return ItemStatus.Exists;
            // With TotalItems 10 and 10 stored items, a new item gets LimitReached.
            if (module.Items.Count >= module.TotalItems)
            {
                message = $"Module {moduleName} has reached its limit of {module.TotalItems} items.";
                return ItemStatus.LimitReached;
            }
            return ItemStatus.Allowed;
        }

        public bool isStorageAvailable(int moduleId, string moduleName, string itemId, long size, ref string message)
        {
            if (!IsActivated(moduleId, moduleName, ref message))
                return false;

            ModuleLicenseModel module = _record.Modules[moduleId];
            // Used 900 of 1000: size 100 makes exactly 1000 and passes, size 101 is refused.
            if (module.lUsedSize + size > module.lTotalSize)
            {
                message = $"Module {moduleName} has no room for {size} more bytes.";
                return false;
            }
            return true;
        }

        public bool ValidateItemAndStorage(int moduleId, string moduleName, string itemId, long size, ref string message)
        {
            ItemStatus itemStatus = GetItemStatusOnAddItem(moduleId, moduleName, itemId, ref message);
            // && binds tighter than ||, so this refuses when the status is neither Allowed nor
            // Exists, and otherwise when storage is short; the storage check runs only after the
            // status passes.
            if (itemStatus != ItemStatus.Allowed && itemStatus != ItemStatus.Exists || !isStorageAvailable(moduleId, moduleName, itemId, size, ref message))
                return false;

            // An Exists item is not listed twice; only its size is added.
            if (itemStatus == ItemStatus.Allowed)
                _record.Modules[moduleId].Items.Add(itemId);
            return AddUsedSize(moduleId, size);
        }

        public bool UpdateStorage(int moduleId, string moduleName, string itemId, long size, ref string message)
        {
            // With no entry for the module the item check is skipped, and the overload's
            // IsActivated call supplies the message.
            if (_record.Modules.TryGetValue(moduleId, out ModuleLicenseModel module) && !module.Items.Contains(itemId))
            {
                message = $"Item {itemId} is not in module {moduleName}.";
                return false;
            }
            return UpdateStorage(moduleId, moduleName, size, ref message);
        }

        public bool UpdateStorage(int moduleId, string moduleName, long size, ref string message)
        {
            // AddUsedSize runs only when the quota check passes.
            return isStorageAvailable(moduleId, moduleName, null, size, ref message) && AddUsedSize(moduleId, size);
        }

        public string GenerateCustomLicenceRequest(List<ModuleLicense> modules)
        {
            // LicenseId stays null; ActivateLicense later reads a licence file back into this same
            // model type.
            return JsonSerializer.Serialize(new GenerateLicenseModel { MachineId = Environment.MachineName, ToolId = _toolId, moduleLicenses = modules });
        }

        public bool ActivateLicense(string path, ref string message)
        {
            if (!File.Exists(path))
            {
                message = $"Licence file {path} not found.";
                return false;
            }

            GenerateLicenseModel license = JsonSerializer.Deserialize<GenerateLicenseModel>(File.ReadAllText(path));
            // A file for another tool or machine is refused before any server call.
            if (license.ToolId != _toolId || license.MachineId != Environment.MachineName)
            {
                message = "The licence file is for another tool or machine.";
                return false;
            }

            bool activated = true;
            // &= does not short-circuit, so every module is tried after a failure; the result is
            // true only if all succeed, and message keeps the latest failure's text.
            foreach (ModuleLicense module in license.moduleLicenses)
                activated &= ActivateLicenseByKey(license.LicenseId, module.ModuleIndex, ref message);
            return activated;
        }

        public bool ActivateLicenseByKey(string key, int moduleId, ref string message)
        {
            var request = new ActivateLicenseRequestModel { LicenseKey = key, MachineId = Environment.MachineName, ModuleId = moduleId };
            // Blocks on the async call; a network failure throws out of this method, as no
            // exception is caught here.
            HttpResponseMessage response = _httpClient.PostAsJsonAsync($"{LicenseServerUrl}/Licences/Activate", request).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                message = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return false;
            }

            var subscription = response.Content.ReadFromJsonAsync<LicenseSubscriptionResponseModel>().GetAwaiter().GetResult();
            // Replaces the module's whole entry, so items and used size recorded before are
            // dropped.
            _record.Modules[moduleId] = new ModuleLicenseModel
            {
                Status = ModuleStatus.Activated,
                DateCreated = DateTime.Now,
                TotalDays = subscription.TotalDays,
                TotalItems = subscription.ItemCount,
                lTotalSize = subscription.Size
            };
            _record.Save(_toolId);
            return true;
        }

        private bool IsActivated(int moduleId, string moduleName, ref string message)
        {
            if (GetModuleStatus(moduleId, moduleName) == ModuleStatus.Activated)
                return true;
            message = $"Module {moduleName} is not activated.";
            return false;
        }

        private bool AddUsedSize(int moduleId, long size)
        {
            // The new total is saved at once; the method always returns true.
            _record.Modules[moduleId].lUsedSize += size;
            _record.Save(_toolId);
            return true;
        }
    }
}
