/*
 * Wraps four REST calls about push notifications for the current device: registering it,
 * unregistering it, and reporting notifications as displayed or as clicked. Each public method of
 * ZalmezoNotificationApi takes a ZalmezoNotificationInputData and reads the device guid from the
 * ZalmezoCallParameters singleton. It then builds a URL through ZalmezoUrlUtils, checks that a
 * network is available, sends one HTTP request and turns the outcome into a
 * ZalmezoNotificationOutputData. No exception leaves these methods: every outcome becomes a status
 * code, with a message on validation errors and exceptions. The only instance state the methods
 * share is the read-only className used for logging.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using Zalmezo.Mobile.Helper;
using Newtonsoft.Json;

namespace Zalmezo.Mobile.Notification
{
    /// <summary>
    /// One notification entry, sent as part of the JSON array posted by the displayed and clicked
    /// calls.
    /// </summary>
    public class ZalmezoNotification
    {
        public Guid    id        { get; set; }
        /// <summary>
        /// Whatever the caller puts here is overwritten with the device guid just before the list
        /// is posted.
        /// </summary>
        public Guid    userId    { get; set; }
        /// <summary>
        /// Nullable; with default Newtonsoft settings a missing date is serialized as JSON null,
        /// not left out.
        /// </summary>
        public DateTime? eventDate { get; set; }
    }
    /// <summary>
    /// Request object shared by all four calls. The register and unregister calls read only baseUrl
    /// and versionClient. The displayed and clicked calls read only baseUrl and notifications.
    /// </summary>
    public class ZalmezoNotificationInputData 
    {
        public string                baseUrl         { get; set; }
        /// <summary>
        /// Passed to ZalmezoUtils.GetHeaders by the register and unregister calls only; the two
        /// POST calls never read it.
        /// </summary>
        public int?                  versionClient   { get; set; }
        /// <summary>
        /// Must be non-null and non-empty for the displayed and clicked calls, or they return
        /// BadRequest without any network access.
        /// </summary>
        public List<ZalmezoNotification> notifications  { get; set; }
    }
    
    /// <summary>
    /// Result of every call. statusCode carries a real HTTP code or the non-HTTP value 1002 for no
    /// network. message is filled only on validation failures and on caught exceptions.
    /// </summary>
    public class ZalmezoNotificationOutputData
    {
        public HttpStatusCode        statusCode    { get; set; }
        public string                message       { get; set; }
        /// <summary>
        /// Starts as OK with no message. Each branch of the API methods then overwrites statusCode,
        /// so the default value is never returned as is.
        /// </summary>
        public ZalmezoNotificationOutputData()
        {
            statusCode    = HttpStatusCode.OK;
            message       = null;
        }
    }

    /// <summary>
    /// Four public async methods that follow the same pattern: validate the input, build the URL,
    /// check the network, send the request and map the response. Any exception is caught and
    /// becomes a 500 result.
    /// </summary>
    public class ZalmezoNotificationApi
    {
        /// <summary>
        /// Not a real HTTP status. It is cast into HttpStatusCode so that "no network" can go back
        /// through the same statusCode field; callers compare against ZalmezoStatusCode.InternetOff
        /// (1002), since HttpStatusCode has no name for it.
        /// </summary>
        private const HttpStatusCode NoConnectionStatusCode = (HttpStatusCode)ZalmezoStatusCode.InternetOff;

        /// <summary>
        /// Logging tag fixed to the declared type. methodName in each method is instead prefixed
        /// with the runtime type name, so a subclass would log two different names.
        /// </summary>
        private readonly string className = ZalmezoUtils.GetTypeName(typeof(ZalmezoNotificationApi));

        
        /// <summary>
        /// Registers this device with a GET to the URL built from baseUrl and the device guid. A
        /// 2xx response counts as success only if its body is the JSON boolean true. For example,
        /// 200 with body false gives 500, and 404 is passed through as 404. Any other non-success
        /// code, such as 401, also becomes 500.
        /// </summary>
        public async Task<ZalmezoNotificationOutputData> ZalmezoRegisterDevice(ZalmezoNotificationInputData inputData)
        {
            //statusCode: status per gestione errori (200, 4xx, 5xx)
            var result        = new ZalmezoNotificationOutputData();
            // GetActualAsyncMethodName receives the method name as a literal string, so renaming
            // the method does not change what is logged.
            var methodName     = this.GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("ZalmezoRegisterDevice");
            // LogStart sits inside the try, so an exception thrown while logging the input is also
            // turned into a 500 result.
            try
            {
            	ZalmezoLog.LogStart(className, methodName, inputData);
                // Read before the null check on inputData. Here it is passed to the URL builder
                // without its own null check, unlike the POST methods, which test it.
                var deviceGuid = ZalmezoCallParameters.GetInstance().DeviceGuid;
                if (inputData != null)
                {
                    // An empty or whitespace URL from the builder makes the method return
                    // BadRequest. A non-empty string that is not an absolute URI makes new Uri
                    // throw, and the catch returns 500 with the parse error as message.
                    var url = ZalmezoUrlUtils.BuildUrlRegisterDevice(inputData.baseUrl, deviceGuid);
                    var versionClient = inputData.versionClient;
                    if (!String.IsNullOrWhiteSpace(url))
                    {
                        // Checked before any request is built, so with no network the method
                        // returns 1002 without touching the server. message stays null on this
                        // path.
                        if (ZalmezoNetworkUtils.IsNetworkAvailable())
                        {
                            //chiamata rest
                            HttpRequestMessage httpRequestMessage = new HttpRequestMessage();
                            httpRequestMessage.Method       = HttpMethod.Get;
                            httpRequestMessage.RequestUri   = new Uri(url);

                            // Headers depend on versionClient. Each pair is added to the request
                            // headers, so a header name that HttpRequestHeaders refuses makes Add
                            // throw, and the catch returns 500.
                            var headers = ZalmezoUtils.GetHeaders(versionClient);
                            ZalmezoLog.LogDebug(className, methodName, "headers", headers);
                            if (headers != null && headers.Count > 0)
                            {
                                foreach (var header in headers)
                                {
                                    httpRequestMessage.Headers.Add(header.Key, header.Value);
                                }
                            }

                            // A new client is created for each call, so no connection or default
                            // header settings carry over between calls.
                            HttpClient httpClient   = new HttpClient();
                            HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
                            ZalmezoLog.LogDebug(className, methodName, "httpResponseMessage", httpResponseMessage);
                            // IsSuccessStatusCode covers the whole 200–299 range, so a 204 also
                            // reaches body parsing.
                            if (httpResponseMessage.IsSuccessStatusCode)
                            {
                                // The whole body is read as a string and parsed as a JSON boolean.
                                // Text that cannot be parsed as a boolean makes JsonConvert throw,
                                // and the catch turns this into 500 with the parser message.
                                var requestResponse = JsonConvert.DeserializeObject<Boolean>(await httpResponseMessage.Content.ReadAsStringAsync());
                                ZalmezoLog.LogDebug(className, methodName, "requestResponse", requestResponse);
                                // A body of false means the server refused the request even though
                                // the HTTP status was a success. It is reported the same way as a
                                // server error.
                                if (requestResponse == true)
                                {
                                    result.statusCode   = HttpStatusCode.OK;
                                }
                                else
                                {
                                    result.statusCode   = HttpStatusCode.InternalServerError;
                                }
                            }
                            else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                            {
                                // Only 404 keeps its own code, so callers can tell "not found"
                                // apart from other failures, which all collapse into 500.
                                result.statusCode   = httpResponseMessage.StatusCode;
                            }
                            else
                            {
                                result.statusCode   = HttpStatusCode.InternalServerError;
                            }
                        }
                        else
                        {
                            // Cast value 1002; see NoConnectionStatusCode.
                            result.statusCode = NoConnectionStatusCode;
                        }
                    }
                    else
                    {
                        // Both validation failures here and below return the same 400 and error
                        // text, and only the debug log shows which check failed.
                        result.statusCode = HttpStatusCode.BadRequest;
                        result.message = ZalmezoConsts.ZalmezoError_CodeError;
                        ZalmezoLog.LogDebug(className, methodName, "url = null");
                    }
                }
                else
                {
                    result.statusCode = HttpStatusCode.BadRequest;
                    result.message = ZalmezoConsts.ZalmezoError_CodeError;
                    ZalmezoLog.LogDebug(className, methodName, "inputData = null");
                }
            }
            catch (Exception e)
            {
                // The exception is logged here, while the final result is logged separately in
                // finally. A failing call therefore produces two log entries.
                ZalmezoLog.LogException(className, methodName, e);
                result.statusCode    = HttpStatusCode.InternalServerError;
                result.message       = e.Message;
            }
            finally
            {
            	// Runs on every path, including after the catch, so the logged result always
            	// matches the value returned.
            	ZalmezoLog.LogEnd(className, methodName, result);
            }
            return result;
        }

        /// <summary>
        /// Same flow and status mapping as ZalmezoRegisterDevice, but the URL comes from
        /// BuildUrlUnregisterDevice. Success still needs a 2xx status plus a body of JSON true.
        /// </summary>
        public async Task<ZalmezoNotificationOutputData> ZalmezoUnregisterDevice(ZalmezoNotificationInputData inputData)
        {
            //statusCode: status per gestione errori (200, 4xx, 5xx)
            var result        = new ZalmezoNotificationOutputData();
            var methodName     = this.GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("ZalmezoUnregisterDevice");
            try
            {
            	ZalmezoLog.LogStart(className, methodName, inputData);
                // As in the register call, a null guid is not checked here. It goes straight to
                // the URL builder.
                var deviceGuid = ZalmezoCallParameters.GetInstance().DeviceGuid;
                if (inputData != null)
                {
                    var url = ZalmezoUrlUtils.BuildUrlUnregisterDevice(inputData.baseUrl, deviceGuid);
                    var versionClient = inputData.versionClient;
                    if (!String.IsNullOrWhiteSpace(url))
                    {
                        if (ZalmezoNetworkUtils.IsNetworkAvailable())
                        {
                            //chiamata rest
                            HttpRequestMessage httpRequestMessage  = new HttpRequestMessage();
                            httpRequestMessage.Method       = HttpMethod.Get;
                            httpRequestMessage.RequestUri   = new Uri(url);

                            var headers = ZalmezoUtils.GetHeaders(versionClient);
                            ZalmezoLog.LogDebug(className, methodName, "headers", headers);
                            if (headers != null && headers.Count > 0)
                            {
                                foreach (var header in headers)
                                {
                                    httpRequestMessage.Headers.Add(header.Key, header.Value);
                                }
                            }

                            HttpClient httpClient   = new HttpClient();
                            HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
                            ZalmezoLog.LogDebug(className, methodName, "httpResponseMessage", httpResponseMessage);
                            if (httpResponseMessage.IsSuccessStatusCode)
                            {
                                // Same rule as in the register call: a successful status with a
                                // body other than true is reported as 500.
                                var requestResponse = JsonConvert.DeserializeObject<Boolean>(await httpResponseMessage.Content.ReadAsStringAsync());
                                ZalmezoLog.LogDebug(className, methodName, "requestResponse", requestResponse);
                                if (requestResponse == true)
                                {
                                    result.statusCode   = HttpStatusCode.OK;
                                }
                                else
                                {
                                    result.statusCode   = HttpStatusCode.InternalServerError;
                                }
                            }
                            else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                            {
                                // 404 is passed through. Every other failure is mapped to 500
                                // below.
                                result.statusCode   = httpResponseMessage.StatusCode;
                            }
                            else
                            {
                                result.statusCode   = HttpStatusCode.InternalServerError;
                            }
                        }
                        else
                        {
                            result.statusCode = NoConnectionStatusCode;
                        }
                    }
                    else
                    {
                        result.statusCode = HttpStatusCode.BadRequest;
                        result.message = ZalmezoConsts.ZalmezoError_CodeError;
                        ZalmezoLog.LogDebug(className, methodName, "url = null");
                    }
                }
                else
                {
                    result.statusCode = HttpStatusCode.BadRequest;
                    result.message = ZalmezoConsts.ZalmezoError_CodeError;
                    ZalmezoLog.LogDebug(className, methodName, "inputData = null");
                }
            }
            catch (Exception e)
            {
                ZalmezoLog.LogException(className, methodName, e);
                result.statusCode    = HttpStatusCode.InternalServerError;
                result.message       = e.Message;
            }
            finally
            {
                ZalmezoLog.LogEnd(className, methodName, result);
            }
            return result;
        }

        /// <summary>
        /// Reports a batch of notifications as displayed with one POST of the whole list as JSON.
        /// Any 2xx counts as success and the response body is never read. The check order is:
        /// inputData, then guid and a non-empty list, then URL, then network.
        /// </summary>
        public async Task<ZalmezoNotificationOutputData> ZalmezoSetNotificationsDisplayed(ZalmezoNotificationInputData inputData)
        {
            //statusCode: status per gestione errori (200, 4xx, 500 - 1002: no conessione)
            var result              = new ZalmezoNotificationOutputData();
            var methodName          = this.GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("ZalmezoSetNotificationsDisplayed");
            try
            {
                ZalmezoLog.LogStart(className, methodName, inputData);
                // Nullable here: it is compared with null below, and .Value is read only after
                // that check passed.
                var deviceGuid = ZalmezoCallParameters.GetInstance().DeviceGuid;
                if (inputData != null)
                {
                    var notifications = inputData.notifications;
                    ZalmezoLog.LogDebug(className, methodName, "deviceGuid", deviceGuid);
                    ZalmezoLog.LogDebug(className, methodName, "notifications", notifications);
                    // An empty list is treated like a missing one and returns BadRequest, so no
                    // request is sent for zero notifications.
                    if (deviceGuid != null && notifications != null && notifications.Count > 0)
                    {
                        // Unlike the register calls, the device guid is not part of this URL. It
                        // travels inside each list entry.
                        var url = ZalmezoUrlUtils.BuildUrlSetNotificationsDisplayed(inputData.baseUrl);
                        if (!String.IsNullOrWhiteSpace(url))
                        {
                            if (ZalmezoNetworkUtils.IsNetworkAvailable())
                            {
                                //chiamata rest
                                for (int i = 0; i < notifications.Count; i++)
                                {
                                    // Writes into the caller's own objects, so after the call
                                    // every entry in inputData.notifications has userId set to the
                                    // device guid. A null entry in the list throws here and ends
                                    // as 500.
                                    notifications[i].userId = deviceGuid.Value;
                                }
                                // The list is serialized only after userId has been set on every
                                // entry, so the body always carries the device guid. Property
                                // names go out as declared: id, userId, eventDate.
                                StringContent stringContent = new StringContent(JsonConvert.SerializeObject(notifications), Encoding.UTF8, "application/json");
                                HttpRequestMessage httpRequestMessage  = new HttpRequestMessage();
                                // No headers from ZalmezoUtils.GetHeaders are added on this POST,
                                // so versionClient has no effect on this call.
                                httpRequestMessage.Method       = HttpMethod.Post;
                                httpRequestMessage.RequestUri   = new Uri(url);
                                httpRequestMessage.Content      = stringContent;
                                HttpClient httpClient   = new HttpClient();
                                HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
                                ZalmezoLog.LogDebug(className, methodName, "httpResponseMessage", httpResponseMessage);
                                // Only the status is checked. Unlike the GET calls, a 2xx response
                                // is OK whatever its body contains.
                                if (httpResponseMessage.IsSuccessStatusCode)
                                {
                                    result.statusCode   = HttpStatusCode.OK;
                                }
                                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                                {
                                    // 404 passes through unchanged. Any other non-2xx status below
                                    // becomes 500.
                                    result.statusCode   = httpResponseMessage.StatusCode;
                                }
                                else
                                {
                                    result.statusCode   = HttpStatusCode.InternalServerError;
                                }
                            }
                            else
                            {
                                result.statusCode = NoConnectionStatusCode;
                            }
                        }
                        else
                        {
                            result.statusCode = HttpStatusCode.BadRequest;
                            result.message = ZalmezoConsts.ZalmezoError_CodeError;
                            ZalmezoLog.LogDebug(className, methodName, "url = null");
                        }
                    }
                    else
                    {
                        // Reached when the guid is null, or when the list is null or empty. All
                        // three cases give the same 400.
                        result.statusCode = HttpStatusCode.BadRequest;
                        result.message = ZalmezoConsts.ZalmezoError_CodeError;
                        ZalmezoLog.LogDebug(className, methodName, "deviceGuid = null o pushNotificationGuid = null");
                    }
                }
                else
                {
                    result.statusCode = HttpStatusCode.BadRequest;
                    result.message = ZalmezoConsts.ZalmezoError_CodeError;
                    ZalmezoLog.LogDebug(className, methodName, "inputData = null");
                }
            }
            catch (Exception e)
            {
                // Covers URI parsing, serialization and transport failures alike. All of them
                // return 500 with the exception message.
                ZalmezoLog.LogException(className, methodName, e);
                result.statusCode    = HttpStatusCode.InternalServerError;
                result.message       = e.Message;
            }
            finally
            {
                ZalmezoLog.LogEnd(className, methodName, result);
            }
            return result;
        }

        /// <summary>
        /// Same steps as ZalmezoSetNotificationsDisplayed, including overwriting userId on the
        /// caller's entries. Only the URL differs, built by BuildUrlSetNotificationsClicked.
        /// </summary>
        public async Task<ZalmezoNotificationOutputData> ZalmezoSetNotificationsClicked(ZalmezoNotificationInputData inputData)
        {
            //statusCode: status per gestione errori (200, 4xx, 500 - 1002: no conessione)
            var result              = new ZalmezoNotificationOutputData();
            var methodName          = this.GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("ZalmezoSetNotificationsClicked");
            try
            {
                ZalmezoLog.LogStart(className, methodName, inputData);
                // Checked for null below, before .Value is read.
                var deviceGuid = ZalmezoCallParameters.GetInstance().DeviceGuid;
                if (inputData != null)
                {
                    var notifications = inputData.notifications;
                    ZalmezoLog.LogDebug(className, methodName, "deviceGuid", deviceGuid);
                    ZalmezoLog.LogDebug(className, methodName, "notifications", notifications);
                    // An empty or missing list, or a missing guid, gives BadRequest before the URL
                    // is built.
                    if (deviceGuid != null && notifications != null && notifications.Count > 0)
                    {
                        var url = ZalmezoUrlUtils.BuildUrlSetNotificationsClicked(inputData.baseUrl);
                        if (!String.IsNullOrWhiteSpace(url))
                        {
                            if (ZalmezoNetworkUtils.IsNetworkAvailable())
                            {
                                //chiamata rest
                                for (int i = 0; i < notifications.Count; i++)
                                {
                                    // Changes the objects the caller passed in, as the displayed
                                    // call does.
                                    notifications[i].userId = deviceGuid.Value;
                                }
                                // Posted with no extra headers; versionClient is not read in this
                                // method.
                                StringContent stringContent = new StringContent(JsonConvert.SerializeObject(notifications), Encoding.UTF8, "application/json");
                                HttpRequestMessage httpRequestMessage  = new HttpRequestMessage();
                                httpRequestMessage.Method       = HttpMethod.Post;
                                httpRequestMessage.RequestUri   = new Uri(url);
                                httpRequestMessage.Content      = stringContent;
                                HttpClient httpClient   = new HttpClient();
                                HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
                                ZalmezoLog.LogDebug(className, methodName, "httpResponseMessage", httpResponseMessage);
                                // A 2xx response is enough for OK here; the body is ignored.
                                if (httpResponseMessage.IsSuccessStatusCode)
                                {
                                    result.statusCode   = HttpStatusCode.OK;
                                }
                                else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                                {
                                    result.statusCode   = httpResponseMessage.StatusCode;
                                }
                                else
                                {
                                    // Every non-2xx status other than 404 is reported as 500.
                                    result.statusCode   = HttpStatusCode.InternalServerError;
                                }
                            }
                            else
                            {
                                result.statusCode = NoConnectionStatusCode;
                            }
                        }
                        else
                        {
                            result.statusCode = HttpStatusCode.BadRequest;
                            result.message = ZalmezoConsts.ZalmezoError_CodeError;
                            ZalmezoLog.LogDebug(className, methodName, "url = null");
                        }
                    }
                    else
                    {
                        // The same 400 result covers a null guid and a null or empty list.
                        result.statusCode = HttpStatusCode.BadRequest;
                        result.message = ZalmezoConsts.ZalmezoError_CodeError;
                        ZalmezoLog.LogDebug(className, methodName, "deviceGuid = null o pushNotificationGuid = null");
                    }
                }
                else
                {
                    result.statusCode = HttpStatusCode.BadRequest;
                    result.message = ZalmezoConsts.ZalmezoError_CodeError;
                    ZalmezoLog.LogDebug(className, methodName, "inputData = null");
                }
            }
            catch (Exception e)
            {
                // The result is logged again in finally, so the returned 500 and message show up
                // in the end-of-call log as well.
                ZalmezoLog.LogException(className, methodName, e);
                result.statusCode    = HttpStatusCode.InternalServerError;
                result.message       = e.Message;
            }
            finally
            {
                ZalmezoLog.LogEnd(className, methodName, result);
            }
            // Always returns a result object; failures come back as status codes, never as
            // exceptions.
            return result;
        }

    }

}
