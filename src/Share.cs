/*
 * Serves a WCF REST endpoint that reads and writes JSON map files in the application's JSON
 * folder. A GET with a read query returns the named file as a MapObject, but only after checking
 * that the name resolves inside that folder. A POST to Create stores the raw request body as a new
 * file. Each request gets a fresh instance, and both operations add no-cache headers first.
 * FileManager does the file access itself.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using FileManager;

namespace VisionZeroRest
{
    [ServiceContract]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]

    public class Share
    {
        [WebInvoke(Method = "GET",
            UriTemplate = "?read={JsonFileName}&callback={callback}",
            BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]

        public MapObject BufferAndReturnObjects(string JsonFileName, string callback)
        {
            OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;

            // Headers are added before the try, so even fallback responses are not cached.
            addHeader(response);

            try
            {
                string jsonFolder = HttpContext.Current.Server.MapPath("~/JSON");

                // Names that resolve outside the folder, such as ..\web.config, never reach the
                // reader.
                if (!IsInsideFolder(jsonFolder, JsonFileName))
                {
                    return new MapObject();
                }

                return FileManager.FileManager.ReadJsonFile(JsonFileName, jsonFolder);
            }
            catch
            {
                // Any failure, including a null name rejected by Path.Combine, yields an empty
                // MapObject rather than an error status.
                return new MapObject();
            }
        }

        [WebInvoke(Method = "POST",
                   UriTemplate = "/Create",
                   BodyStyle = WebMessageBodyStyle.Bare,
                   ResponseFormat = WebMessageFormat.Json,
                   RequestFormat = WebMessageFormat.Json)]

        public string CreateJSONFile(Stream instance)
        {
            OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;

            addHeader(response);

            try
            {
                string json = string.Empty;

                using (StreamReader reader = new StreamReader(instance))
                {
                    json = reader.ReadToEnd();
                }

                if (!string.IsNullOrEmpty(json))
                {
                    return FileManager.FileManager.CreateJsonFile(json, FileManager.FileManager.GetFileName(), HttpContext.Current.Server.MapPath("~/JSON"));
                }

                // An empty body creates no file and returns the literal text Null.
                return "Null";
            }
            catch (Exception ex)
            {
                // The exception message goes back with an error status.
                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                return ex.Message;
            }
        }

        private static bool IsInsideFolder(string folder, string name)
        {
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            // The base ends with a separator, so with folder C:\app\JSON the path
            // C:\app\JSON2\a.json fails while C:\app\JSON\a.json passes; case is ignored.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void addHeader(OutgoingWebResponseContext response)
        {
            response.Headers.Add("Cache-Control", "no-cache");
            response.Headers.Add("Pragma", "no-cache");
        }
    }
}
