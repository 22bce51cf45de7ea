/*
 * Exposes licence status checks, storage updates and licence activation as authenticated HTTP
 * endpoints. Each action parses the numeric route segments with Convert.ToInt32, builds a new
 * CLicenseHandler from the tool id and name, calls one handler method and returns its result in a
 * 200 OK body. Because every action constructs its own handler, no state is held between requests
 * in this class. Any exception, including a non-numeric id, is caught, printed to the console
 * through TraceMessage and turned into an empty 400. Several handler calls fill a message by
 * reference, but only ActivateLicenseKey sends that message back to the client.
 */
using LicenseApi;
using LicenseWithApi.Data;
using LicenseWEBAPI.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Runtime.CompilerServices;

namespace LicenseWEBAPI.Controllers
{
    /// <summary>
    /// The class-level Authorize attribute requires an authenticated user for every action below,
    /// since none of them opts out.
    /// </summary>
    [Authorize]
    public class APIController : Controller
    {
       
        /// <summary>
        /// This is the only action without an explicit route attribute, so it is reached through
        /// conventional routing and renders its default view.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }

        [HttpGet]
        [Route("Licences/Tools/{ToolId}/{ToolName}/Days/{DemoDays}")]
        public async Task<IActionResult> GetLicenceStatus(string ToolId, string ToolName, string DemoDays)
        {
            try
            {
                // Convert.ToInt32 throws FormatException for text such as "abc" and
                // OverflowException for values beyond int range, so "12" parses to 12 while
                // "99999999999" falls into the catch block and yields 400.
                int ToolID = Convert.ToInt32(ToolId);

                int DAYS = Convert.ToInt32(DemoDays);

                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID, ToolName);

                // The parsed day count is handed to the handler, and the returned ToolVersion is
                // serialized as the response body.
                ToolVersion toolVersion = _licenseHandler.GetLicenceStatus(DAYS);

                return Ok(toolVersion);
            }
            catch (Exception ex)
            {
                // Only the exception text is logged. The client receives a 400 with no body, so it
                // cannot tell a parse error from a handler failure.
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }
        [HttpGet]
        [Route("Licences/Tools/{ToolId}/{ToolName}/Modules/{ModuleId}/{ModuleName}")]
        public async Task<IActionResult> isModuleActivated(string ToolId, string ToolName, string ModuleId, string ModuleName)
        {
            try
            {
                int ToolID = Convert.ToInt32(ToolId);

                int MODULEID = Convert.ToInt32(ModuleId);

                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID, ToolName);

                // ModuleName is passed as given. Only the module id needs parsing.
                ModuleStatus moduleStatus = _licenseHandler.GetModuleStatus(MODULEID, ModuleName);

                return Ok(moduleStatus);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }

        [HttpGet]
        [Route("Licences/Tools/{ToolId}/{ToolName}/Modules/{ModuleId}/{ModuleName}/ItemId/{ItemId}")]
        public async Task<IActionResult> GetItemStatusOnAddItem(string ToolId, string ToolName, string ModuleId, string ModuleName, string ItemId)
        {
            try
            {
                int ToolID = Convert.ToInt32(ToolId);

                int MODULEID = Convert.ToInt32(ModuleId);

                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID, ToolName);

                string message = "";

                // The handler can write a message through the ref parameter, but that message is
                // dropped here and only the ItemStatus reaches the client.
                ItemStatus itemStatus = _licenseHandler.GetItemStatusOnAddItem(MODULEID, ModuleName, ItemId,ref message);

                return Ok(itemStatus);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }
        /// <summary>
        /// Validates the item together with the requested size through ValidateItemAndStorage,
        /// rather than only adding storage as the AddStorage route does.
        /// </summary>
        [HttpPatch]
        [Route("Licences/Tools/{ToolId}/{ToolName}/Modules/{ModuleId}/{ModuleName}/ItemId/{ItemId}/AddItemStorage")]
        public async Task<IActionResult> UpdateItemStorage(string ToolId, string ToolName, string ModuleId, string ModuleName, string ItemId, [FromBody] ItemRequest request)
        {
            try
            {
                // A missing or unbindable JSON body leaves request null. Returning early keeps
                // request.Size from being read on null.
                if (request == null)
                {
                    return BadRequest();
                }

                int ToolID = Convert.ToInt32(ToolId);

                int MODULEID = Convert.ToInt32(ModuleId);

                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID, ToolName);
                string message = "";
                bool status = _licenseHandler.ValidateItemAndStorage(MODULEID, ModuleName, ItemId,request.Size,ref message);

                return Ok(status);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }
        /// <summary>
        /// Item-level storage update. The route carries an ItemId segment, and the ItemId is
        /// forwarded to the handler.
        /// </summary>
        [HttpPatch]
        [Route("Licences/Tools/{ToolId}/{ToolName}/Modules/{ModuleId}/{ModuleName}/ItemId/{ItemId}/AddStorage")]
        public async Task<IActionResult> UpdateStorage(string ToolId, string ToolName, string ModuleId, string ModuleName, string ItemId, [FromBody] ItemRequest request)
        {
            try
            {
                if (request == null)
                {
                    return BadRequest();
                }

                int ToolID = Convert.ToInt32(ToolId);

                int MODULEID = Convert.ToInt32(ModuleId);

                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID, ToolName);
                string message = "";
                bool status = _licenseHandler.UpdateStorage(MODULEID, ModuleName,ItemId,request.Size,ref message);

                return Ok(status);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }
        /// <summary>
        /// Module-level overload of UpdateStorage. Its route has no ItemId segment, so ASP.NET
        /// selects it by path rather than by parameters, and it calls the handler overload that
        /// takes no item id.
        /// </summary>
        [HttpPatch]
        [Route("Licences/Tools/{ToolId}/{ToolName}/Modules/{ModuleId}/{ModuleName}/AddStorage")]
        public async Task<IActionResult> UpdateStorage(string ToolId, string ToolName, string ModuleId, string ModuleName, [FromBody] ItemRequest request)
        {
            try
            {
                if (request == null)
                {
                    return BadRequest();
                }

                int ToolID = Convert.ToInt32(ToolId);

                int MODULEID = Convert.ToInt32(ModuleId);

                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID, ToolName);
                string message = "";
                bool status = _licenseHandler.UpdateStorage(MODULEID, ModuleName, request.Size,ref message);

                return Ok(status);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }
        [HttpGet]
        [Route("Licences/Tools/{ToolId}/{ToolName}/Modules/{ModuleId}/{ModuleName}/ItemId/{ItemId}/isStorageAvailable")]
        public async Task<IActionResult> isStorageAvailable(string ToolId, string ToolName, string ModuleId, string ModuleName, string ItemId, [FromBody] ItemRequest request)
        {
            try
            {
                int ToolID = Convert.ToInt32(ToolId);

                int MODULEID = Convert.ToInt32(ModuleId);

                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID, ToolName);

                string message = "";

                // The handler's boolean answer on available space for request.Size is returned
                // directly as the body of a 200 response.
                bool status = _licenseHandler.isStorageAvailable(MODULEID, ModuleName, ItemId, request.Size,ref message);

                return Ok(status);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }
        [HttpPost]
        [Route("Licences/Tools/{ToolId}/{ToolName}/GenerateSubscriptionRequest")]
        public async Task<IActionResult> GenerateCustomLicenseRequest(string ToolId, string ToolName, [FromBody] List<ModuleLicense> request)
        {
            try
            {
                // A null list from body binding is rejected before any handler is created.
                if (request == null)
                    return BadRequest();

                int ToolID = Convert.ToInt32(ToolId);

                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID, ToolName);

                // The handler builds a request string from the module list, and that string is
                // returned verbatim as the OK body.
                string response = _licenseHandler.GenerateCustomLicenceRequest(request);
                return Ok(response);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }

        [HttpPost]
        [Route("Licences/Tools/{ToolId}/{ToolName}/ActivateLicense")]
        public async Task<IActionResult> ActivateLicense(string ToolId,string ToolName, [FromBody] LicenseBody request)
        {
            try
            {
                int ToolID = Convert.ToInt32(ToolId);
                CLicenseHandler _licenseHandler = new CLicenseHandler(ToolID,ToolName);
                string message = "";
                // A false result is still returned with 200 and a false body, unlike
                // ActivateLicenseKey, which maps failure to 400.
                bool isSuccess = _licenseHandler.ActivateLicense(request.LicensePath,ref message);
                return Ok(isSuccess);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }

        [HttpPost]
        [Route("Licences/Tools/{ToolId}/{ToolName}/ActivateLicenseKey")]
        public async Task<IActionResult> ActivateLicenseKey(string ToolId, string ToolName , [FromBody] LicenseKeyBody request)
        {
            try
            {
                int ToolID = Convert.ToInt32(ToolId);
                var _licenseHandler = new CLicenseHandler(ToolID, ToolName);
                string message = "";
                bool isSuccess = _licenseHandler.ActivateLicenseByKey(request.LicenseKey,request.ModuleId,ref message);
                // On failure the handler's message becomes the 400 body. This lets clients tell a
                // rejected key from the empty 400 produced by an exception.
                if (!isSuccess)
                {
                    return BadRequest(message);
                }
                return Ok(isSuccess);
            }
            catch (Exception ex)
            {
                TraceMessage(ex.Message);
                return BadRequest();
            }
        }

        /// <summary>
        /// The caller-info attributes fill in the calling member name, file path and line number at
        /// each call site, so callers pass only the message.
        /// </summary>
        public void TraceMessage(string message, [CallerMemberName] string callingMethod = "",
                                                [CallerFilePath] string callingFilePath = "",
                                                [CallerLineNumber] int callingFileLineNumber = 0)

        {
            // Prints the method name, line number and message to standard output. The captured
            // file path is not included in the output.
            Console.WriteLine($@"{callingMethod} {callingFileLineNumber} {message}");
        }
    }
}
