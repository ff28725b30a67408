/*
 * Runs the camera backend's listener in-process on a free loopback port, once per test class
 * through the fixture, and waits until it answers before any test starts. The tests then call
 * ImageService.GetImagesAsync and HttpHelper.GetAsync against the fixture's ApiUrl. They check the
 * list's fields and absolute URLs, a JSON round trip of the cached list, the byte-for-byte "/half"
 * image, and the exceptions for an unknown code or a missing image.
 */
namespace LorveLin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>
    /// Starts the camera backend's replacement on a free 127.0.0.1 port and gives the ApiUrl that points at it.
    /// </summary>
    public class CameraBackendFixture
    {
        public CameraBackendFixture()
        {
            // Port 0 makes the OS pick a free port; it is released before the backend binds it, so
            // it is only likely to still be free.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
            socket.Stop();

            // Main loops forever, so it runs on a pool thread that is never awaited and lives
            // until the test process ends.
            Task.Run(() => CameraBackend.Program.Main(new[] { prefix }));
            using var client = new HttpClient();
            // Polls at most 100 times, 100 ms apart, about ten seconds; if the server never
            // answers, the constructor still returns and the tests fail on their own requests.
            for (int i = 0; i < 100 && !this.Answers(client, prefix); i++)
            {
                Thread.Sleep(100);
            }

            // The trailing "?" lets GetList append its query directly, giving for example
            // ".../ssvr/list?activation_code=global&mode=last".
            this.ApiUrl = prefix + "ssvr/list?";
        }

        public string ApiUrl { get; }

        private bool Answers(HttpClient client, string prefix)
        {
            try
            {
                // Any HTTP answer counts as up, including the 404 the root path gets, since the
                // data folder is not a file; a refused connection surfaces from .Result as an
                // AggregateException.
                client.GetAsync(prefix).Result.Dispose();
                return true;
            }
            catch (AggregateException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The network parts of the jobs, called as App and SettingsWindow call them.
    /// </summary>
    public class CameraBackendTests : IClassFixture<CameraBackendFixture>
    {
        private readonly CameraBackendFixture backend;

        public CameraBackendTests(CameraBackendFixture backend)
        {
            this.backend = backend;
        }

        private Task<ImageModel> GetList(string activationCode)
        {
            return ImageService.GetImagesAsync<ImageModel>($"{this.backend.ApiUrl}activation_code={activationCode}&mode=last");
        }

        [Fact]
        public async Task ListForCodeHoldsCamerasWithImageUrls()
        {
            var cameras = (await this.GetList("global")).Data;

            // Expected values come from the "global" entry of data/cameras.json.
            Assert.Equal(new[] { 101, 102, 201 }, cameras.Select(c => c.Cam_Id));
            Assert.Equal(new[] { "Acme Harbour - Gate", "Acme Harbour - Yard", "Birch Farm - Roof" }, cameras.Select(c => c.FullName));
            Assert.Equal(new[] { 1, 1, 2 }, cameras.Select(c => c.Customer_Id));
            Assert.Equal(new[] { "working", "late", "broken" }, cameras.Select(c => c.Status));
            // The backend resolves the relative image URL against its prefix, so it equals ApiUrl
            // with the list path swapped for "images/gate.png".
            Assert.Equal(this.backend.ApiUrl.Replace("ssvr/list?", "images/gate.png"), cameras[0].Image);
            Assert.Equal(new[] { "main", "top", "left", "below" }, cameras[0].Logos.Select(l => l.Position));
            Assert.EndsWith("/images/logo-main.png", cameras[0].Logos[0].Url);
            Assert.StartsWith("<p>", cameras[1].Live_Ticker);
        }

        [Fact]
        public async Task UnknownActivationCodeThrows()
        {
            // The backend answers 404 for a code missing from cameras.json.
            await Assert.ThrowsAsync<HttpRequestException>(() => this.GetList("unknown"));
        }

        [Fact]
        public async Task CachedListKeepsImageUrls()
        {
            var images = (await this.GetList("global")).Data;

            // As App writes Settings.Images and reads it back when the list can't be fetched.
            var cached = JsonSerializer.Deserialize<List<ImageItemModel>>(JsonSerializer.Serialize(images));

            Assert.Equal(images.Select(i => i.Image), cached.Select(i => i.Image));
            Assert.EndsWith("/images/gate.png", cached[0].Image);

            // Before any list was fetched, the cache holds the setting's default: no cameras.
            Assert.Empty(JsonSerializer.Deserialize<List<ImageItemModel>>(new LorveLin.Properties.Settings().Images));
        }

        [Fact]
        public async Task ImageHalfGivesPngAndMissingImageThrows()
        {
            var camera = (await this.GetList("global")).Data[0];

            // The backend strips "/half" and serves the stored file, so the bytes equal
            // data/images/gate.png.
            using var response = await HttpHelper.GetAsync(camera.Image + "/half", CancellationToken.None);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "images", "gate.png")), await response.Content.ReadAsByteArrayAsync());

            await Assert.ThrowsAsync<HttpRequestException>(() => HttpHelper.GetAsync(camera.Image.Replace("gate", "missing") + "/half", CancellationToken.None));
        }
    }
}
