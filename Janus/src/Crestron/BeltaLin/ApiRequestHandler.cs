/*
 * Serves HTTP requests under the given CWS path plus "/api" and acts on the BeltaLin object passed
 * in at construction. The last path segment is the command. GET commands query or change
 * authorization, or fetch the homes list, and answer with JSON. POST set_user_home reads a JSON
 * body and stores the chosen home id. Unknown commands get 404 and other methods get 501.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.WebScripting;
using Newtonsoft.Json;
using Janus.Debug;

namespace Janus.Crestron.BeltaLin
{
  class ApiRequestHandler : IHttpCwsHandler
  {
    private const string API_PATH = "api";

    private Debug.Debug DBG;
    private string _cwsPath = String.Empty;
    private BeltaLin _callback;

    public ApiRequestHandler(Debug.Debug dbg, string cwsPath, BeltaLin callback)
    {
      DBG = dbg;
      // The "api" segment is appended here, so trimRequestPath removes the whole prefix in one
      // step.
      _cwsPath = string.Format("{0}/{1}", cwsPath, API_PATH);
      _callback = callback;
    }

    public void ProcessRequest(HttpCwsContext context)
    {
      string httpMethod = context.Request.HttpMethod;
      // With _cwsPath "app/api", the path "/app/api/get_auth_state" trims to "get_auth_state"; a
      // path ending at the prefix trims to an empty string and gets 404.
      string command = trimRequestPath(context.Request.Path).Split('/').Last();

      if (string.IsNullOrEmpty(command))
      {
        context.Response.StatusCode = 404;
        context.Response.Write("Unrecognised Command", true);
        return;
      }

      switch (httpMethod)
      {
        case "GET":
          DBG.d(string.Format("ApiRequestHandler - Received GET {0}", command));
          switch (command)
          {
            case "get_auth_state":
              sendAuthStateResponse(context);
              break;
            case "trigger_auth_check":
              _callback.Authorize();
              sendAuthStateResponse(context);
              break;
            case "unauthorize":
              _callback.ClearAuthorization();
              sendAuthStateResponse(context);
              break;
            case "get_user_homes_list":
              sendUserHomesListResponse(context);
              break;
            default:
              context.Response.StatusCode = 404;
              context.Response.Write("Unrecognised Command", true);
              break;
          }
          break;
        case "POST":
          // A negative length returns without writing any status or body.
          if (context.Request.ContentLength < 0)
          {
            DBG.d(string.Format("ApiRequestHandler - POST {0} failed - no data", command));
            return;
          }
          byte[] inputData = new byte[context.Request.ContentLength];
          int received = 0, count;
          // Read may return fewer bytes than asked for, so the loop runs until the buffer is full
          // or the stream returns 0; only the bytes received are decoded.
          while (received < inputData.Length && (count = context.Request.InputStream.Read(inputData, received, inputData.Length - received)) > 0)
            received += count;
          var inputString = Encoding.UTF8.GetString(inputData, 0, received);
          DBG.d(string.Format("ApiRequestHandler - Received POST {0}, content={1}", command, inputString));

          switch (command)
          {
            case "set_user_home":
              var setData = SetUserHomeWebviewResponse.FromJson(inputString);
              _callback.HomeId = setData.HomeId;
              // The reply carries the homes list together with the newly stored home id.
              sendUserHomesListResponse(context);
              break;
            default:
              context.Response.StatusCode = 404;
              context.Response.Write("Unrecognised Command", true);
              break;
          }
          break;
        default:
          context.Response.StatusCode = 501;
          context.Response.Write(string.Format("{0} method not implemented!", httpMethod), true);
          break;
      }
    }

    private void sendAuthStateResponse(HttpCwsContext context)
    {
      context.Response.StatusCode = 200;
      context.Response.ContentType = "application/json";

      Dictionary<string, string> response = new Dictionary<string, string>();
      response["state"] = _callback.AuthorizationState.ToString();
      response["url"] = _callback.AuthorizationUrl;

      string json = JsonConvert.SerializeObject(response);

      context.Response.Write(json, true);
    }

    private void sendUserHomesListResponse(HttpCwsContext context)
    {
      context.Response.StatusCode = 200;
      context.Response.ContentType = "application/json";

      // HomesListBasic is inserted as is, so it must already be JSON array text; null becomes an
      // empty array, and a null home id becomes an empty string.
      string homes = _callback.HomesListBasic != null ? _callback.HomesListBasic : "[]";
      string homeId = _callback.HomeId != null ? _callback.HomeId : "";
      string response = $"{{\"homes\": {homes}, \"homeId\": \"{homeId}\"}}";

      context.Response.Write(response, true);
    }

    private string trimRequestPath(string input)
    {
      // Only the first occurrence of the prefix is removed; slashes left at either end are then
      // trimmed.
      int idx = input.IndexOf(_cwsPath);
      string result = idx < 0 ? input : input.Remove(idx, _cwsPath.Length);
      result = result.Trim('/');
      return result;
    }
  }
}
