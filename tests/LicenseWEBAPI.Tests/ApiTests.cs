/*
 * Tests the licence routes end to end through an in-memory host of the web app, using a bearer
 * token fetched from /token in the constructor. The extern alias Stub tells the second app's
 * top-level Program apart from the web app's. That lets one test start that server on a real port
 * and point CLicenseHandler at it.
 */
extern alias Stub;
using LicenseApi;
using Microsoft.AspNetCore.Mvc.Testing;
using System.Net;
using System.Net.Http.Headers;
using System.Text;

namespace LicenseWEBAPI.Tests
{
    /// <summary>
    /// The class fixture starts one host for all tests here, while xUnit builds a new instance, and
    /// so a new client, token and tool id, for each test.
    /// </summary>
    public class ApiTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient _client;
        // A new tool each test, so that no test reads a record left by another or by an earlier run.
        private readonly int _toolId = Random.Shared.Next();

        public ApiTests(WebApplicationFactory<Program> factory)
        {
            _client = factory.CreateClient();
            // Constructors cannot await, so the call blocks; the raw response body becomes the
            // bearer token for every request from this client.
            string token = _client.PostAsync("/token?username=ann", null).Result.Content.ReadAsStringAsync().Result;
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        // Calls a route of this test's tool; answers "status body".
        private async Task<string> Send(string method, string route, string json = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), $"Licences/Tools/{_toolId}/Tool/{route}");
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _client.SendAsync(request);
            // The status code as a number, then the body, as in "200 0".
            return $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}";
        }

        [Fact]
        public async Task RouteWithoutTokenGets401()
        {
            // Clearing the header affects only this test's own client.
            _client.DefaultRequestHeaders.Authorization = null;
            Assert.Equal(HttpStatusCode.Unauthorized, (await _client.GetAsync("/API")).StatusCode);
        }

        [Fact]
        public async Task IndexPageOpensWithToken()
        {
            Assert.Contains("<h1>LicenseWEBAPI</h1>", await _client.GetStringAsync("/API"));
        }

        [Fact]
        public async Task NewToolIsDemoWhileItsDaysLast()
        {
            // Bodies are ToolVersion numbers. A record created just now is 0 days old, so 0 < 30
            // gives Demo (0), while 0 < 0 fails and gives Expired (2).
            Assert.Equal("200 0", await Send("GET", "Days/30"));
            Assert.Equal("200 2", await Send("GET", "Days/0"));
        }

        [Fact]
        public async Task ModuleNeverActivatedIsNotActivated()
        {
            // 0 is ModuleStatus.NotActivated: the new record has no module entries.
            Assert.Equal("200 0", await Send("GET", "Modules/1/Mod"));
        }

        [Fact]
        public async Task ItemOfModuleNeverActivatedIsRefused()
        {
            // 3 is ItemStatus.ModuleNotActivated, returned before any item check.
            Assert.Equal("200 3", await Send("GET", "Modules/1/Mod/ItemId/a"));
        }

        [Theory]
        [InlineData("PATCH", "Modules/1/Mod/ItemId/a/AddItemStorage")]
        [InlineData("PATCH", "Modules/1/Mod/ItemId/a/AddStorage")]
        [InlineData("PATCH", "Modules/1/Mod/AddStorage")]
        [InlineData("GET", "Modules/1/Mod/ItemId/a/isStorageAvailable")]
        public async Task StorageOfModuleNeverActivatedIsRefused(string method, string route)
        {
            // Every storage route checks IsActivated first, so size 5 is refused for a module with
            // no entry.
            Assert.Equal("200 false", await Send(method, route, """{"Size":5}"""));
        }

        [Fact]
        public async Task SubscriptionRequestNamesThisMachineToolAndModules()
        {
            string answer = await Send("POST", "GenerateSubscriptionRequest", """[{"ModuleIndex":1,"ModuleName":"Mod","ItemCount":10,"Size":1000,"TotalDays":365}]""");
            // The $$ raw string keeps single braces literal and interpolates {{ }}. LicenseId is
            // null because GenerateCustomLicenceRequest never sets it, and only the prefix up to
            // the first module's index is compared.
            Assert.StartsWith($$"""200 {"LicenseId":null,"MachineId":"{{Environment.MachineName}}","ToolId":{{_toolId}},"moduleLicenses":[{"ModuleIndex":1,""", answer);
        }

        [Fact]
        public async Task MissingBodyOrToolIdNotANumberGets400()
        {
            Assert.Equal("400 ", await Send("PATCH", "Modules/1/Mod/AddStorage", "null"));
            // The tool id segment here is "x", not a number.
            Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync("Licences/Tools/x/Tool/Days/30")).StatusCode);
        }

        [Fact]
        public async Task LicenceFileMissingOrForAnotherMachineIsRefused()
        {
            // No licence server: a refused file must not reach one.
            CLicenseHandler.LicenseServerUrl = null;
            // File.Exists fails, so the call stops before any HTTP request.
            Assert.Equal("200 false", await Send("POST", "ActivateLicense", """{"LicensePath":"/no/such/licence.json"}"""));

            string path = Path.GetTempFileName();
            // The MachineId differs from this machine's name, so ActivateLicense refuses the file
            // before calling ActivateLicenseKey's server path.
            File.WriteAllText(path, $$"""{"LicenseId":"L","MachineId":"another-machine","ToolId":{{_toolId}},"moduleLicenses":[{"ModuleIndex":1}]}""");
            Assert.Equal("200 false", await Send("POST", "ActivateLicense", $$"""{"LicensePath":"{{path}}"}"""));
        }

        [Fact]
        public async Task KeyGets400WhenLicenceServerRefusesOrIsUnreachable()
        {
            var licenceServer = new WebApplicationFactory<Stub::Program>();
            // Port 0 lets the OS choose a free port; a real Kestrel server is needed because
            // CLicenseHandler posts through its own HttpClient, not the factory's in-memory
            // client.
            licenceServer.UseKestrel(0);
            licenceServer.StartServer();
            // The base address ends in a slash, and the handler appends "/Licences/Activate", so
            // the slash is trimmed to avoid a doubled one.
            CLicenseHandler.LicenseServerUrl = licenceServer.ClientOptions.BaseAddress.ToString().TrimEnd('/');
            // The server's 403 text becomes message in ActivateLicenseByKey, and the route is
            // expected to return it under status 400.
            Assert.StartsWith("400 Activation refused", await Send("POST", "ActivateLicenseKey", """{"LicenseKey":"K","ModuleId":1}"""));

            licenceServer.Dispose();
            // Once disposed, the server no longer answers, and the route is expected to give 400
            // with an empty body.
            Assert.Equal("400 ", await Send("POST", "ActivateLicenseKey", """{"LicenseKey":"K","ModuleId":1}"""));
        }
    }
}
