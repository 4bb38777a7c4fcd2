/*
 * Serves HTTP requests under the "test" branch of a CWS path, so that a POST with a JSON body can
 * overwrite stored readings such as TVOC, CO2 and IAQ held by the BeltaLin callback. The request
 * path is stripped of the handler's base path and split, and its second and third segments give
 * the resource kind and its id. The JSON is parsed into a separate Dorsara object of the matching
 * type. Its non-zero or non-null fields are copied onto the stored object fetched by id, and
 * device and room updates then call UpdateExtensionDrivers. GET and unmatched routes get 404, and
 * other methods get 501.
 */
using System;
using System.IO;
using System.Text;

using Crestron.SimplSharp.WebScripting;

using Newtonsoft.Json;

using Janus.Debug;

namespace Janus.Crestron.BeltaLin
{
    class TestRequestHandler : IHttpCwsHandler
    {
        private const string TEST_PATH = "test";

        private Debug.Debug DBG;
        /// <summary>
        /// Source of the stored devices, rooms and homes looked up by id, and target of the
        /// extension-driver update after a change.
        /// </summary>
        private BeltaLin _callback;
        private string _cwsPath = string.Empty;

        public TestRequestHandler(Debug.Debug dbg, string cwsPath, BeltaLin callback)
        {
            DBG = dbg;
            _callback = callback;

            // For example, cwsPath "api" gives "api/test", which is the prefix trimRequestPath
            // strips from incoming paths.
            _cwsPath = String.Format("{0}/{1}", cwsPath, TEST_PATH);
        }

        /// <summary>
        /// Status codes used: 400 for an empty body, 404 for GET and for any unmatched route or
        /// unknown id, 501 for methods other than GET and POST, and 200 after a successful update.
        /// </summary>
        public void ProcessRequest(HttpCwsContext context)
        {
            string method = context.Request.HttpMethod;

            switch (method)
            {
                case "GET":
                {
                    context.Response.StatusCode = 404;
                    context.Response.Write("Unrecognised Command", true);
                    break;
                }
                case "POST":
                {
                    // This is checked before the path, so an empty POST gets 400 even on an
                    // unknown route.
                    if (context.Request.ContentLength <= 0)
                    {
                            DBG.d("TestRequestHandler - POST {0} failed - no data");
                            context.Response.StatusCode = 400;
                            context.Response.Write("Missing Data", true);
                            return;
                    }

                    // With _cwsPath "api/test", the path "/api/test/x/device/7" trims to
                    // "x/device/7", which gives resource "device" and id "7"; the first segment is
                    // not used.
                    string[] routePath = trimRequestPath(context.Request.Path).Split('/');

                    // Fewer than three segments, such as "device/7", cannot hold both a resource
                    // and an id.
                    if (routePath.Length < 3)
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Write("Unrecognised Command", true);
                        return;
                    }

                    string resource = routePath[1];
                        string id = routePath[2];

                    // Empty segments come from doubled slashes; for example, "x//7" leaves the
                    // resource empty.
                    if ( (String.IsNullOrEmpty(resource)) || (String.IsNullOrEmpty(id)) )
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Write("Unrecognised Command", true);
                        return;
                    }

                    string json;
                    // The whole body is read as UTF-8 text before any parsing.
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        json = reader.ReadToEnd();
                    }
                    DBG.i($"RouteData.Values: {context.Request.RouteData.Values.ToString()}, Url: {context.Request.Url}, Path: {context.Request.Path}");

                        // Resource names match case-sensitively, and any other name falls to the
                        // default branch.
                        switch (resource)
                        {
                        case "device":
                            {
                                // The parsed body serves only as a patch; a null parse result or
                                // an id with no stored device gives 404 and leaves stored data
                                // untouched.
                                DorsaraDevice d = DorsaraDevice.FromJson(json);
                                DorsaraDevice device = _callback.GetDevice(id);

                                if (d == null || device == null)
                                {
                                    context.Response.StatusCode = 404;
                                    context.Response.Write("Unrecognised Command", true);
                                    // This break leaves only the inner switch; the POST case then
                                    // ends at the break that follows that switch.
                                    break;
                                }

                                    // Fields are copied only when set: numbers when not 0.0,
                                    // colours when not null. If parsing leaves TVOC at 0.0 and CO2
                                    // at 1200, only CO2 changes, and no reading can be set to
                                    // exactly zero this way.
                                    if (d.TVOC != 0.0)
                                {
                                    device.TVOC = d.TVOC;
                                }

                                if (d.TVOCColor != null)
                                {
                                    device.TVOCColor = d.TVOCColor;
                                }

                                if (d.CO2 != 0.0)
                                {
                                    device.CO2 = d.CO2;
                                }

                                if (d.CO2Color != null)
                                {
                                    device.CO2Color = d.CO2Color;
                                }

                                if (d.PM25 != 0.0)
                                {
                                    device.PM25 = d.PM25;
                                }

                                if (d.PM25Color != null)
                                {
                                    device.PM25Color = d.PM25Color;
                                }

                                if (d.Humidity != 0.0)
                                {
                                    device.Humidity = d.Humidity;
                                }
                                if (d.HumidityColor != null)
                                {
                                    device.HumidityColor = d.HumidityColor;
                                }

                                if (d.Temperature != 0.0)
                                {
                                    device.Temperature = d.Temperature;
                                }

                                if (d.TemperatureColor != null)
                                {
                                    device.TemperatureColor = d.TemperatureColor;
                                }

                                    DBG.i($"Updated Device: {device.ToJson()}");

                                // Called only after the stored device has been changed in place,
                                // and with the same id.
                                _callback.UpdateExtensionDrivers(id);

                                context.Response.StatusCode = 200;
                                context.Response.Write("OK", true);
                                break;
                            }
                            case "room":
                            {
                                DorsaraRoom r = DorsaraRoom.FromJson(json);
                                DorsaraRoom room = _callback.GetRoom(id);

                                if (r == null || room == null)
                                {
                                    context.Response.StatusCode = 404;
                                    context.Response.Write("Unrecognised Command", true);
                                    break;
                                }

                                    // Uses the same patch rule as for devices, applied to the IAQ
                                    // score and colour.
                                    if (r.IAQScore != 0.0)
                                {
                                    room.IAQScore = r.IAQScore;
                                }

                                if (r.IAQColor != null)
                                {
                                    room.IAQColor = r.IAQColor;
                                }

                                    DBG.i($"Updated Room: {room.ToJson()}");

                                _callback.UpdateExtensionDrivers(id);

                                context.Response.StatusCode = 200;
                                context.Response.Write("OK", true);
                                break;
                            }
                            case "home":
                            {
                                DorsaraHome h = DorsaraHome.FromJson(json);
                                DorsaraHome home = _callback.GetHome(id);

                                if (h == null || home == null)
                                {
                                    context.Response.StatusCode = 404;
                                    context.Response.Write("Unrecognised Command", true);
                                    break;
                                }

                                    // Uses the same patch rule; this branch replies 200 without an
                                    // extension-driver update.
                                    if (h.IAQScore != 0.0)
                                {
                                    home.IAQScore = h.IAQScore;
                                }

                                if (h.IAQColor != null)
                                {
                                    home.IAQColor = h.IAQColor;
                                }


                                        DBG.i($"Updated Home: {home.ToJson()}");

                                context.Response.StatusCode = 200;
                                context.Response.Write("OK", true);
                                break;
                            }
                            // An unknown resource name such as "sensor" gets 404.
                            default:
                            {
                                context.Response.StatusCode = 404;
                                context.Response.Write("Unrecognised Command", true);
                                break;
                            }
                        }
                        // Ends the POST case after any inner branch, including the branches that
                        // already wrote a 404.
                        break;
                }
                default:
                {
                        // For example, a PUT gets 501 with the text "PUT method not implemented!".
                        context.Response.StatusCode = 501;
                        context.Response.Write(String.Format("{0} method not implemented!", method), true);
                        break;
                }
            }
        }

        /// <summary>
        /// Removes the first occurrence of _cwsPath wherever it appears, then trims slashes from
        /// both ends; doubled slashes inside are kept. A path without _cwsPath is only trimmed, so
        /// "/x/device/7" becomes "x/device/7".
        /// </summary>
        private string trimRequestPath(string input)
        {
            int index = input.IndexOf(_cwsPath);
            string result = index < 0 ? input : input.Remove(index, _cwsPath.Length);
            result = result.Trim(new Char[] { '/' });

            return result;
        }
    }
}
