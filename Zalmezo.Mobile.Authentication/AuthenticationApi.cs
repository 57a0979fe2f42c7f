/*
 * Logs a user in, refreshes the stored token and logs out by posting to URLs built from a
 * caller-supplied base URL. Each public method follows the same path: validate input, check the
 * network, build request content and headers, send with a new HttpClient, then map the response to
 * an output object holding a status code and an optional message. Login and refresh turn a
 * successful JSON reply into a user through ZalmezoAuthenticationUtils, replace the single stored
 * database user and update the shared ZalmezoCallParameters instance. Refresh and logout read the
 * refresh token from that shared instance, so they depend on its User having been set, as a
 * successful login does.
 */
using Zalmezo.Mobile.Helper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Zalmezo.Mobile.Authentication {
  /// <summary>
  /// Caller input shared by all three operations; username and password are read only by login,
  /// while refresh and logout use only baseUrl and versionClient.
  /// </summary>
  public class ZalmezoAuthenticationInputData {
    public string baseUrl { get; set; }
    public string username { get; set; }
    public string password { get; set; }
    /// <summary>
    /// Nullable, and handed to GetHeaders as is, so a null version still goes through header
    /// building.
    /// </summary>
    public int? versionClient { get; set; }
  }

  /// <summary>
  /// Result of every operation; statusCode may hold a ZalmezoStatusCode value cast to
  /// HttpStatusCode, such as InvalidCredential or InternetOff, so callers must check for those as
  /// well as for standard codes.
  /// </summary>
  public class ZalmezoAuthenticationOutputData {
    public HttpStatusCode statusCode { get; set; }
    public string message { get; set; }

    /// <summary>
    /// Starts as OK with no message; every path in the API methods sets statusCode itself.
    /// </summary>
    public ZalmezoAuthenticationOutputData() {
      statusCode = HttpStatusCode.OK;
      message = null;
    }
  }

  public class ZalmezoAuthenticationApi {
    /// <summary>
    /// Class label passed to every log call in this type.
    /// </summary>
    private string className = ZalmezoUtils.GetTypeName(typeof(ZalmezoAuthenticationApi));

    /// <summary>
    /// Builds a separate copy of the input for logging, so the caller's object keeps its real
    /// password. A non-empty password becomes "***", while null or empty passes through unchanged;
    /// for example "secret" logs as "***" and "" logs as "".
    /// </summary>
    private static ZalmezoAuthenticationInputData GetLogInputData(ZalmezoAuthenticationInputData inputData) {
      if (inputData == null) {
        // Null input logs as null; the calling method then reports BadRequest with the code-error
        // message.
        return null;
      }
      return new ZalmezoAuthenticationInputData {
        baseUrl = inputData.baseUrl,
        username = inputData.username,
        password = string.IsNullOrEmpty(inputData.password) ? inputData.password : "***",
        versionClient = inputData.versionClient
      };
    }

    /// <summary>
    /// This function permit to authenticate user to server
    /// </summary>
    public async Task<ZalmezoAuthenticationOutputData> ZalmezoAuthentication(ZalmezoAuthenticationInputData inputData) {
      ZalmezoAuthenticationOutputData result = new ZalmezoAuthenticationOutputData();
      // Log label is the runtime type name plus the async method name, so a subclass would log
      // under its own name.
      string methodName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("ZalmezoAuthentication");
      try {
        // Only the masked copy is logged, never the raw input.
        ZalmezoLog.LogStart(className, methodName, GetLogInputData(inputData));
        if (inputData != null) {
          string url = ZalmezoUrlUtils.BuildUrlAuthentication(inputData.baseUrl);
          string username = inputData.username;
          string password = inputData.password;
          int? versionClient = inputData.versionClient;
          // Null, empty or whitespace-only credentials return InvalidCredential with no message
          // and no network call.
          if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password)) {
            // Checked before new Uri is built, so an empty URL is reported as a code error instead
            // of reaching the Uri constructor, which would throw.
            if (!string.IsNullOrWhiteSpace(url)) {
              // When offline, the method returns the custom InternetOff code with no message and
              // sends nothing.
              if (ZalmezoNetworkUtils.IsNetworkAvailable()) {
                ZalmezoCallParameters callParameters = ZalmezoCallParameters.GetInstance();
                Dictionary<string, string> requestData = ZalmezoUtils.BuildAuthenticationRequestData(username, password);
                if (requestData != null) {
                  // Credentials go out as an application/x-www-form-urlencoded body.
                  FormUrlEncodedContent content = new FormUrlEncodedContent(requestData);
                  HttpRequestMessage httpRequestMessage = new HttpRequestMessage {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(url),
                    Content = content
                  };
                  // Headers are added to the request message, not to the content, so content
                  // headers such as Content-Type cannot be used here; Headers.Add throws on them
                  // and on badly formed values, and the catch turns that into 500.
                  Dictionary<string, string> headers = ZalmezoUtils.GetHeaders(versionClient);
                  ZalmezoLog.LogDebug(className, methodName, "headers", headers);
                  if (headers != null && headers.Count > 0) {
                    foreach (KeyValuePair<string, string> header in headers) {
                      httpRequestMessage.Headers.Add(header.Key, header.Value);
                    }
                  }
                  HttpClient httpClient = new HttpClient();
                  // Network failures and timeouts throw here and reach the catch, which returns
                  // InternalServerError with the exception text.
                  HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
                  ZalmezoLog.LogDebug(className, methodName, "httpResponseMessage", httpResponseMessage);
                  if (httpResponseMessage.IsSuccessStatusCode) {
                    // The body is read as a string and deserialized; malformed JSON throws into
                    // the catch, while an empty body gives null and takes the BadRequest branch.
                    ZalmezoAuthentication authenticationData = JsonConvert.DeserializeObject<ZalmezoAuthentication>(await httpResponseMessage.Content.ReadAsStringAsync());
                    ZalmezoLog.LogDebug(className, methodName, "authenticationData", authenticationData);
                    if (authenticationData != null) {
                      ZalmezoUser user = ZalmezoAuthenticationUtils.GetZalmezoUser(authenticationData);
                      ZalmezoLog.LogDebug(className, methodName, "zalmezoUser", user);
                      if (user != null) {
                        // Converted to the database entity before any stored data changes.
                        ZalmezoUsers zalmezoDatabaseUser = ZalmezoUtils.GetDatabaseUser(user);
                        ZalmezoUsersService zalmezoUsersService = new ZalmezoUsersService();
                        // Deleting all users first keeps exactly one stored user. If the insert
                        // then fails, the table is left empty and the shared user is not updated,
                        // because SetUserData runs only after both awaits complete.
                        await zalmezoUsersService.DeleteUsersAsync();
                        await zalmezoUsersService.InsertUserAsync(zalmezoDatabaseUser);
                        // Updates the shared instance, so later refresh and logout calls read this
                        // user's refresh token.
                        callParameters.SetUserData(user);
                        result.statusCode = HttpStatusCode.OK;
                      } else {
                        result.statusCode = HttpStatusCode.BadRequest;
                        result.message = ZalmezoConsts.ZalmezoError_CodeError;
                      }
                    } else {
                      result.statusCode = HttpStatusCode.BadRequest;
                      result.message = ZalmezoConsts.ZalmezoError_CodeError;
                    }
                  } else {
                    // Non-success mapping: 404 passes through, a 400 from the server is read as
                    // bad credentials, and every other code becomes 500; for example, a 401 reply
                    // is returned as InternalServerError with no message.
                    if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound) {
                      result.statusCode = httpResponseMessage.StatusCode;
                    } else if (httpResponseMessage.StatusCode == HttpStatusCode.BadRequest) {
                      result.statusCode = (HttpStatusCode) ZalmezoStatusCode.InvalidCredential;
                    } else {
                      result.statusCode = HttpStatusCode.InternalServerError;
                    }
                  }
                } else {
                  result.statusCode = HttpStatusCode.BadRequest;
                  result.message = ZalmezoConsts.ZalmezoError_CodeError;
                  ZalmezoLog.LogDebug(className, methodName, "requestData = null");
                }
              } else {
                result.statusCode = (HttpStatusCode) ZalmezoStatusCode.InternetOff;
              }
            } else {
              result.statusCode = HttpStatusCode.BadRequest;
              result.message = ZalmezoConsts.ZalmezoError_CodeError;
              ZalmezoLog.LogDebug(className, methodName, "url = null");
            }
          } else {
            result.statusCode = (HttpStatusCode) ZalmezoStatusCode.InvalidCredential;
          }
        } else {
          result.statusCode = HttpStatusCode.BadRequest;
          result.message = ZalmezoConsts.ZalmezoError_CodeError;
          ZalmezoLog.LogDebug(className, methodName, "inputData = null");
        }
      } catch (Exception e) {
        // Any exception, including one from logging, storage or header building, is reported as
        // 500 with the exception text as the message.
        ZalmezoLog.LogException(className, methodName, e);
        result.statusCode = HttpStatusCode.InternalServerError;
        result.message = e.Message;
      } finally {
        // Runs on every path, including after an exception, and logs the final result.
        ZalmezoLog.LogEnd(className, methodName, result);
      }
      return result;
    }

    /// <summary>
    /// This function permit to refresh user token to server
    /// </summary>
    public async Task<ZalmezoAuthenticationOutputData> ZalmezoRefreshToken(ZalmezoAuthenticationInputData inputData) {
      ZalmezoAuthenticationOutputData result = new ZalmezoAuthenticationOutputData();
      string methodName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("ZalmezoRefreshToken");
      try {
        ZalmezoLog.LogStart(className, methodName, GetLogInputData(inputData));
        if (inputData != null) {
          // Uses the same URL builder as login; only the form data differs.
          string url = ZalmezoUrlUtils.BuildUrlAuthentication(inputData.baseUrl);
          int? versionClient = inputData.versionClient;
          if (!string.IsNullOrWhiteSpace(url)) {
            if (ZalmezoNetworkUtils.IsNetworkAvailable()) {
              ZalmezoCallParameters callParameters = ZalmezoCallParameters.GetInstance();
              // The token comes from the shared user, not from inputData; if callParameters.User
              // is null, this line throws and the catch returns 500.
              Dictionary<string, string> requestData = ZalmezoUtils.BuildRefreshTokenRequestData(callParameters.User.RefreshToken);
              if (requestData != null) {
                FormUrlEncodedContent content = new FormUrlEncodedContent(requestData);
                HttpRequestMessage httpRequestMessage = new HttpRequestMessage {
                  Method = HttpMethod.Post,
                  RequestUri = new Uri(url),
                  Content = content
                };
                Dictionary<string, string> headers = ZalmezoUtils.GetHeaders(versionClient);
                ZalmezoLog.LogDebug(className, methodName, "headers", headers);
                if (headers != null && headers.Count > 0) {
                  foreach (KeyValuePair<string, string> header in headers) {
                    httpRequestMessage.Headers.Add(header.Key, header.Value);
                  }
                }
                HttpClient httpClient = new HttpClient();
                HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
                ZalmezoLog.LogDebug(className, methodName, "httpResponseMessage", httpResponseMessage);
                // A successful reply is handled exactly like login: the stored user is replaced
                // and the shared data takes the new tokens.
                if (httpResponseMessage.IsSuccessStatusCode) {
                  ZalmezoAuthentication authenticationData = JsonConvert.DeserializeObject<ZalmezoAuthentication>(await httpResponseMessage.Content.ReadAsStringAsync());
                  ZalmezoLog.LogDebug(className, methodName, "authenticationData", authenticationData);
                  if (authenticationData != null) {
                    ZalmezoUser user = ZalmezoAuthenticationUtils.GetZalmezoUser(authenticationData);
                    ZalmezoLog.LogDebug(className, methodName, "zalmezoUser", user);
                    if (user != null) {
                      ZalmezoUsers zalmezoDatabaseUser = ZalmezoUtils.GetDatabaseUser(user);
                      ZalmezoUsersService zalmezoUsersService = new ZalmezoUsersService();
                      await zalmezoUsersService.DeleteUsersAsync();
                      await zalmezoUsersService.InsertUserAsync(zalmezoDatabaseUser);
                      callParameters.SetUserData(user);
                      result.statusCode = HttpStatusCode.OK;
                    } else {
                      result.statusCode = HttpStatusCode.BadRequest;
                      result.message = ZalmezoConsts.ZalmezoError_CodeError;
                    }
                  } else {
                    result.statusCode = HttpStatusCode.BadRequest;
                    result.message = ZalmezoConsts.ZalmezoError_CodeError;
                  }
                } else {
                  // Same mapping as login, so a 400 answer to the refresh token surfaces as
                  // InvalidCredential, the same code callers get for a bad password.
                  if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound) {
                    result.statusCode = httpResponseMessage.StatusCode;
                  } else if (httpResponseMessage.StatusCode == HttpStatusCode.BadRequest) {
                    result.statusCode = (HttpStatusCode) ZalmezoStatusCode.InvalidCredential;
                  } else {
                    result.statusCode = HttpStatusCode.InternalServerError;
                  }
                }
              } else {
                result.statusCode = HttpStatusCode.BadRequest;
                result.message = ZalmezoConsts.ZalmezoError_CodeError;
                ZalmezoLog.LogDebug(className, methodName, "requestData = null");
              }
            } else {
              result.statusCode = (HttpStatusCode) ZalmezoStatusCode.InternetOff;
            }
          } else {
            result.statusCode = HttpStatusCode.BadRequest;
            result.message = ZalmezoConsts.ZalmezoError_CodeError;
            ZalmezoLog.LogDebug(className, methodName, "url = null");
          }
        } else {
          result.statusCode = HttpStatusCode.BadRequest;
          result.message = ZalmezoConsts.ZalmezoError_CodeError;
          ZalmezoLog.LogDebug(className, methodName, "inputData = null");
        }
      } catch (Exception e) {
        ZalmezoLog.LogException(className, methodName, e);
        result.statusCode = HttpStatusCode.InternalServerError;
        result.message = e.Message;
      } finally {
        ZalmezoLog.LogEnd(className, methodName, result);
      }
      return result;
    }

    /// <summary>
    /// This function permit to logout user to server
    /// </summary>
    public async Task<ZalmezoAuthenticationOutputData> ZalmezoLogout(ZalmezoAuthenticationInputData inputData) {
      ZalmezoAuthenticationOutputData result = new ZalmezoAuthenticationOutputData();
      string methodName = GetType().Name + "." + ZalmezoUtils.GetActualAsyncMethodName("ZalmezoLogout");
      try {
        ZalmezoLog.LogStart(className, methodName, GetLogInputData(inputData));
        if (inputData != null) {
          // Logout has its own URL builder, unlike refresh.
          string url = ZalmezoUrlUtils.BuildUrlLogout(inputData.baseUrl);
          int? versionClient = inputData.versionClient;
          if (!string.IsNullOrWhiteSpace(url)) {
            if (ZalmezoNetworkUtils.IsNetworkAvailable()) {
              ZalmezoCallParameters callParameters = ZalmezoCallParameters.GetInstance();
              // The body holds only the shared user's refresh token; a null User throws here and
              // the catch returns 500.
              ZalmezoLogout requestData = new ZalmezoLogout();
              requestData.refresh_token = callParameters.User.RefreshToken;
              if (requestData != null) {
                // Sent as UTF-8 application/json with a single refresh_token Guid, not as form
                // data like login and refresh.
                HttpContent content = new StringContent(JsonConvert.SerializeObject(requestData), Encoding.UTF8, "application/json");
                HttpRequestMessage httpRequestMessage = new HttpRequestMessage {
                  Method = HttpMethod.Post,
                  RequestUri = new Uri(url),
                  Content = content
                };
                Dictionary<string, string> headers = ZalmezoUtils.GetHeaders(versionClient);
                ZalmezoLog.LogDebug(className, methodName, "headers", headers);
                if (headers != null && headers.Count > 0) {
                  foreach (KeyValuePair<string, string> header in headers) {
                    httpRequestMessage.Headers.Add(header.Key, header.Value);
                  }
                }
                HttpClient httpClient = new HttpClient();
                HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
                ZalmezoLog.LogDebug(className, methodName, "httpResponseMessage", httpResponseMessage);
                // Any 2xx counts as success; the body is not read, and neither the stored database
                // user nor the shared user data is cleared here.
                if (httpResponseMessage.IsSuccessStatusCode) {
                  result.statusCode = HttpStatusCode.OK;
                } else {
                  // Unlike login and refresh, a 400 is not mapped to InvalidCredential: only 404
                  // passes through and every other code becomes 500.
                  if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound) {
                    result.statusCode = httpResponseMessage.StatusCode;
                  } else {
                    result.statusCode = HttpStatusCode.InternalServerError;
                  }
                }
              } else {
                result.statusCode = HttpStatusCode.BadRequest;
                result.message = ZalmezoConsts.ZalmezoError_CodeError;
                ZalmezoLog.LogDebug(className, methodName, "requestData = null");
              }
            } else {
              result.statusCode = (HttpStatusCode) ZalmezoStatusCode.InternetOff;
            }
          } else {
            result.statusCode = HttpStatusCode.BadRequest;
            result.message = ZalmezoConsts.ZalmezoError_CodeError;
            ZalmezoLog.LogDebug(className, methodName, "url = null");
          }
        } else {
          result.statusCode = HttpStatusCode.BadRequest;
          result.message = ZalmezoConsts.ZalmezoError_CodeError;
          ZalmezoLog.LogDebug(className, methodName, "inputData = null");
        }
      } catch (Exception e) {
        ZalmezoLog.LogException(className, methodName, e);
        result.statusCode = HttpStatusCode.InternalServerError;
        result.message = e.Message;
      } finally {
        ZalmezoLog.LogEnd(className, methodName, result);
      }
      return result;
    }
  }
}
