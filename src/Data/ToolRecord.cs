/*
 * Keeps one tool's licence state as a JSON file. Load reads that file, or creates and saves a new
 * record whose demo period starts now. Save rewrites the whole file after each change.
 */
using LicenseWEBAPI.Models;
using System.Text.Json;

namespace LicenseWithApi.Data
{
    /// <summary>
    /// One tool's stored licence state: Licenses/{toolId}.json under the app's base directory.
    /// </summary>
    public class ToolRecord
    {
        public DateTime DemoStart { get; set; }
        public Dictionary<int, ModuleLicenseModel> Modules { get; set; } = new();

        private static string PathOf(int toolId) => Path.Combine(AppContext.BaseDirectory, "Licenses", $"{toolId}.json");

        public static ToolRecord Load(int toolId)
        {
            string path = PathOf(toolId);
            if (File.Exists(path))
                return JsonSerializer.Deserialize<ToolRecord>(File.ReadAllText(path));

            // DemoStart is set only here, when no file exists yet. Later loads keep the first
            // start, so reloading never restarts the demo.
            var record = new ToolRecord { DemoStart = DateTime.Now };
            record.Save(toolId);
            return record;
        }

        public void Save(int toolId)
        {
            string path = PathOf(toolId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(this));
        }
    }
}
