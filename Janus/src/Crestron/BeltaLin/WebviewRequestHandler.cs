/*
 * Serves webview files for CWS requests below "<cwsPath>/webview". A GET path first has that
 * prefix and its outer slashes removed. It is then checked in order: no driver path gives 503, an
 * empty path redirects to index.html, and a dot-only segment gives 404. A listed extension streams
 * the file from "<DriverPath>/webview/<path>" with a type chosen by extension, and any other path
 * gives 404. Other methods get 501.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.WebScripting;
using Janus.Debug;

namespace Janus.Crestron.BeltaLin
{
	class WebviewRequestHandler : IHttpCwsHandler
	{
		private const string WEBVIEW_PATH = "webview";
		private Janus.Debug.Debug DBG;
		/// <summary>
		/// For example, cwsPath "/cws/app" gives "/cws/app/webview".
		/// </summary>
		private string _cwsPath = string.Empty;
		/// <summary>
		/// While this is empty, every GET answers 503.
		/// </summary>
		private string _driverPath = string.Empty;

		/// <summary>
		/// Gets or sets the path of the driver file.
		/// </summary>
		public string DriverPath
		{
		    get { return _driverPath; }
		    set	{ _driverPath = value; }
        }

        public WebviewRequestHandler(Janus.Debug.Debug dbg, string cwsPath)
		{
			DBG = dbg;
			_cwsPath = string.Format("{0}/{1}", cwsPath, WEBVIEW_PATH);
		}

		public void ProcessRequest(HttpCwsContext context)
		{
			var method = context.Request.HttpMethod;

			switch (method)
			{
				case "GET":
					// With _cwsPath "/cws/app/webview", "/cws/app/webview/html/index.html" becomes
					// "html/index.html".
					var path = trimRequestPath(context.Request.Path);
					// the api index ".../webview/html" should load html/index.html
					// the api path passed to HttpCwsServer is the local directory using the "../" prefix
					var fileDirectory = string.Format("{0}/{1}/{2}", _driverPath, WEBVIEW_PATH, path);

					// This check comes first, so even the root redirect waits until DriverPath is
					// set.
					if (string.IsNullOrEmpty(_driverPath))
					{
						DBG.i(string.Format("WebviewRequestHandler - page not found, path = {0}, requestPath = {1}, fileDirectory = {2}",
							                  path, context.Request.Path, fileDirectory));
						context.Response.StatusCode = 503;
                        context.Response.Write("Page Unavailable", true);
                    }
					else if (string.IsNullOrEmpty(path))
					{
						DBG.d("WebviewRequestHandler - Redirecting to index.html");
						// request for the webview document root
						var redirectPath = string.Format("{0}/index.html", context.Request.Url.ToString().TrimEnd(new char[]{'/'}));
						// Under the HTTP standard, 308 keeps the request method when the redirect
						// is followed.
						context.Response.StatusCode = 308;
						context.Response.Redirect(redirectPath);
					}
					else if (hasParentSegment(path))
					{
						// This catches paths such as "html/../x.html", which would resolve outside
						// the webview folder.
						DBG.i(string.Format("WebviewRequestHandler - page not found, path = {0}, requestPath = {1}, fileDirectory = {2}",
							                  path, context.Request.Path, fileDirectory));
						context.Response.StatusCode = 404;
						context.Response.Write("Page Not Found", true);
					}
					else if (path.EndsWith(".html"))
					{
						// EndsWith matches case-sensitively, so "PAGE.HTML" falls through to 404.
						context.Response.StatusCode = 200;
						context.Response.Headers.Add("Content-Type", "text/html");
						context.Response.WriteFile(fileDirectory, true);
					}
					else if (path.EndsWith(".json"))
					{
						context.Response.StatusCode = 200;
						context.Response.Headers.Add("Content-Type", "application/json");
						context.Response.WriteFile(fileDirectory, true);
					}
					else if (path.EndsWith(".js") || path.EndsWith(".js.map"))
					{
						context.Response.StatusCode = 200;
						context.Response.Headers.Add("Content-Type", "text/javascript");
						context.Response.WriteFile(fileDirectory, true);
					}
					else if (path.EndsWith(".css") || path.EndsWith(".css.map"))
					{
						context.Response.StatusCode = 200;
						context.Response.Headers.Add("Content-Type", "text/css");
						context.Response.WriteFile(fileDirectory, true);
					}
					else if (path.EndsWith(".png"))
					{
						context.Response.StatusCode = 200;
						context.Response.Headers.Add("Content-Type", "image/png");
						context.Response.WriteFile(fileDirectory, true);
					}
					else if (path.EndsWith(".jpg"))
					{
						context.Response.StatusCode = 200;
						context.Response.Headers.Add("Content-Type", "image/jpeg");
						context.Response.WriteFile(fileDirectory, true);
					}
					else if (path.EndsWith(".svg"))
					{
						context.Response.StatusCode = 200;
						context.Response.Headers.Add("Content-Type", "image/svg+xml");
						context.Response.WriteFile(fileDirectory, true);
					}
					else if (path.EndsWith(".ttf") || path.EndsWith(".woff") || path.EndsWith(".woff2") || path.EndsWith(".otf"))
					{
						context.Response.StatusCode = 200;
						context.Response.Headers.Add("Content-Type", "text/html");
						context.Response.WriteFile(fileDirectory, true);
					}
					else
					{
						DBG.i(string.Format("WebviewRequestHandler - page not found, path = {0}, requestPath = {1}, fileDirectory = {2}",
							                  path, context.Request.Path, fileDirectory));
						context.Response.StatusCode = 404;
                        context.Response.Write("Page Not Found", true);
                    }
					break;
				// Any method other than GET, HEAD included, gets 501 with the method name in the
				// body.
				default:
					context.Response.StatusCode = 501;
					context.Response.Write(string.Format("{0} method not implemented!", method), true);
					break;
			}
		}

		string trimRequestPath(string input)
		{
			// strip apipath from request
			int index = input.IndexOf(_cwsPath);
			// Only the first occurrence of the prefix is removed. Without the prefix the path is
			// kept, so "/other/a.css" becomes "other/a.css".
			string output = (index < 0) ? input : input.Remove(index, _cwsPath.Length);

			// trim leading and trailing slashes
			output = output.Trim(new char[] { '/' });

			return output;
		}

		bool hasParentSegment(string input)
		{
			// a segment made only of two or more dots would leave the webview folder
			foreach (var segment in input.Split(new char[] { '/', '\\' }))
			{
				var trimmed = segment.Trim();
				// ".." and " ... " return true, while "." and "a..b" return false. Splitting on
				// backslashes as well also catches "html\..\x".
				if (trimmed.Length >= 2 && trimmed.Trim(new char[] { '.' }).Length == 0)
					return true;
			}
			return false;
		}
	}
}
