// Stand-in for the camera backend that the setting ApiUrl names, which can't be had here: a small HttpListener
// server on 127.0.0.1 that answers the camera list for an activation code from data/cameras.json and serves the
// images in data/images. Start it with the prefix to listen on, for example http://127.0.0.1:5080/.
namespace CameraBackend
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.Json.Nodes;

    public static class Program
    {
        private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>
        /// Serves requests one after another until the process ends.
        /// </summary>
        public static void Main(string[] args)
        {
            var prefix = new Uri(args[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix.ToString());
            listener.Start();
            Console.WriteLine("Camera backend listening on " + prefix);

            while (true)
            {
                var context = listener.GetContext();
                var path = context.Request.Url.AbsolutePath;

                if (path == "/ssvr/list")
                {
                    AnswerList(context, prefix, context.Request.QueryString["activation_code"]);
                }
                else
                {
                    // An image and its "/half" size are the same stored file.
                    var file = Path.Combine(DataFolder, (path.EndsWith("/half") ? path[..^"/half".Length] : path).TrimStart('/'));
                    if (File.Exists(file))
                    {
                        Answer(context, 200, "image/png", File.ReadAllBytes(file));
                    }
                    else
                    {
                        Answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found."));
                    }
                }
            }
        }

        /// <summary>
        /// Answers the cameras of the code, their image and logo URLs made absolute against the prefix; an unknown
        /// code answers 404.
        /// </summary>
        private static void AnswerList(HttpListenerContext context, Uri prefix, string activationCode)
        {
            var cameras = activationCode == null ? null : JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "cameras.json")))[activationCode];
            if (cameras == null)
            {
                var error = new JsonObject { ["status"] = "error", ["message"] = "Unknown activation code.", ["data"] = new JsonArray() };
                Answer(context, 404, "application/json", Encoding.UTF8.GetBytes(error.ToJsonString()));
                return;
            }

            foreach (var camera in cameras.AsArray())
            {
                camera["image_url"] = new Uri(prefix, (string)camera["image_url"]).ToString();
                camera["distributor_logo"] = new Uri(prefix, (string)camera["distributor_logo"]).ToString();
                foreach (var logo in camera["logos"].AsArray())
                {
                    logo["url"] = new Uri(prefix, (string)logo["url"]).ToString();
                }
            }

            var list = new JsonObject { ["status"] = "success", ["message"] = string.Empty, ["data"] = cameras.DeepClone() };
            Answer(context, 200, "application/json", Encoding.UTF8.GetBytes(list.ToJsonString()));
        }

        private static void Answer(HttpListenerContext context, int statusCode, string contentType, byte[] body)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }
}
