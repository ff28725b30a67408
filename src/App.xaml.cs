/*
 * Runs a multi-monitor slideshow screensaver. It fetches a filtered, shuffled list of camera
 * images and shows each one across a single window that spans every screen, with logos, a status
 * caption and an optional scrolling HTML ticker laid over it per screen. Startup reads the
 * settings and the command-line switch, and ShowScreenSaver then loads the list while building the
 * window, canvas and loading panels. DisplayImageAcrossAllScreens draws one slide, then either
 * pans a wide image with a DispatcherTimer whose MoveImage tick calls LoadNextImage, or waits the
 * configured duration and calls LoadNextImage itself, so each slide starts the next. The screens'
 * bounding box, the canvas, the current Image and its TranslateTransform are set up once and
 * reused by every slide; a key, click or mouse move closes the app.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using LorveLin.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;
using Size = System.Windows.Size;
using UserControl = System.Windows.Controls.UserControl;

namespace LorveLin
{
    public partial class App : Application
    {
        /// <summary>
        /// The borderless topmost window created once in LoadImageUrlsFromConfig; it spans the
        /// bounding box of every screen and is closed by the input handlers.
        /// </summary>
        private Window fullscreenWindow;
        /// <summary>
        /// Shift applied to the shared current image: positive to center a narrow image, negative
        /// while MoveImage pans a wide one. It is created once and stays attached to the same Image
        /// object, which is reused for every slide.
        /// </summary>
        private TranslateTransform imageTranslateTransform;
        /// <summary>
        /// Drives MoveImage; created lazily by StartAnimation and stopped before each new slide is
        /// drawn.
        /// </summary>
        private DispatcherTimer animationTimer;

        /// <summary>
        /// Tick period of the pan timer. MoveImage moves one unit per tick, so 20 ms gives about 50
        /// units a second; the value also divides the duration in the pan cutoff.
        /// </summary>
        private int animationIntervalInMilliseconds = 20;
        /// <summary>
        /// How long a slide that fits the screens stays up, in milliseconds; it also caps the pan
        /// length in MoveImage.
        /// </summary>
        private int imageDurationInMilliseconds;

        /// <summary>
        /// Current pan offset in device-independent units; MoveImage increments it and applies its
        /// negative to the transform.
        /// </summary>
        private double imageX;
        /// <summary>
        /// Width of the bounding box of all screens, set once in LoadImageUrlsFromConfig; several
        /// loops declare a local of the same name for a single screen.
        /// </summary>
        private double screenWidth;
        /// <summary>
        /// Displayed width of the current image after it is scaled to the full bounding-box height.
        /// </summary>
        private double imageWidth;

        private bool windowLoaded;

        /// <summary>
        /// Set true while loading and when the pan timer starts, and false in StopAnimation;
        /// CloseOnInput checks it before stopping the timer.
        /// </summary>
        private bool isAnimating;
        /// <summary>
        /// While true, MoveImage skips its tick and holds the pan where it is.
        /// </summary>
        private bool isUserInteracting;
        private string currentImageName = "Camera name";
        /// <summary>
        /// The filtered, shuffled list; LoadNextImage cycles through it by index.
        /// </summary>
        private List<ImageItemModel> images;
        /// <summary>
        /// Index into images; it wraps to 0 past the end. Zero also marks the first slide, which
        /// skips the fades and the one-second wait.
        /// </summary>
        private int currentImageIndex = 0;
        /// <summary>
        /// Holds the reason for the last failed download in GetImageBitmapByUrlAsync.
        /// </summary>
        private string lastErrorMessage = string.Empty;
        /// <summary>
        /// The single Image element that shows every slide; its Source is swapped instead of the
        /// element being recreated.
        /// </summary>
        private System.Windows.Controls.Image currentImage;

        /// <summary>
        /// Clamp in pixels for the customer and sponsor logos; narrower or shorter logos keep their
        /// own size.
        /// </summary>
        private int maxLogoWidth = 400;
        private int maxLogoHeight = 200;

        /// <summary>
        /// Height of the bounding box, which every main image is scaled to; totalHeight copies it
        /// for the window.
        /// </summary>
        private double screenHeight;
        private double totalHeight;
        /// <summary>
        /// Top-left corner of the bounding box in device-independent units; it is subtracted from
        /// each screen's position to get that screen's canvas coordinates.
        /// </summary>
        private double minX;
        private double minY;
        private double maxX;
        private double maxY;
        /// <summary>
        /// Cached from Screen.AllScreens on the first load, so monitors added later are not laid
        /// out.
        /// </summary>
        private Screen[] screens;
        private Random random = new Random();

        /// <summary>
        /// The single canvas that is the window's content; every slide clears and refills it.
        /// </summary>
        private Canvas canvas;
        /// <summary>
        /// Loading bar placed on each screen; the field keeps only the bar of the last screen.
        /// </summary>
        private ProgressBar spinner;
        private RotateTransform rotateTransform;
        /// <summary>
        /// Downloaded main image of the current slide, or null when the download failed.
        /// </summary>
        private WriteableBitmap bitmap;
        /// <summary>
        /// Distributor logo for the placeholder phase; null makes the placeholder fall back to the
        /// bundled logo.
        /// </summary>
        private WriteableBitmap logoBitmap;
        /// <summary>
        /// One logo per slot, chosen at random among the entries for that position; null leaves the
        /// slot empty.
        /// </summary>
        private WriteableBitmap customerBitmap;
        private WriteableBitmap topRightSponsorBitmap;
        private WriteableBitmap bottomLeftSponsorBitmap;
        private WriteableBitmap bottomCenterSponsorBitmap;
        /// <summary>
        /// Fades from 0.2 to full opacity, 500 ms for the main image and 300 ms for the
        /// placeholder; each is built once on first use.
        /// </summary>
        private DoubleAnimation fadeInImage;
        private DoubleAnimation fadeInPreImage;
        /// <summary>
        /// The current slide's ticker browsers, one per screen; they are disposed and cleared when
        /// the next slide is drawn.
        /// </summary>
        private List<WebView2> webViews = new List<WebView2>();
        /// <summary>
        /// Pointer position recorded by the first MouseMove; a later, different position closes the
        /// saver.
        /// </summary>
        private Point lastMousePosition;

        /// <summary>
        /// Ids parsed from the settings; an empty list means no filter on that field.
        /// </summary>
        private List<int> selectedCameraIds;
        private List<int> selectedCustomerIds;
        /// <summary>
        /// HTML page for the ticker, rebuilt for each slide that has ticker text and written to a
        /// temp file for the browsers.
        /// </summary>
        private string liveTicker = string.Empty;

        /// <summary>
        /// WebView2 environment with a per-user data folder, shared by every ticker browser.
        /// </summary>
        private CoreWebView2Environment cwv2Env;

        /// <summary>
        /// Parses the settings, then acts on the first argument: exactly "/s" in any case runs the
        /// saver, anything containing "/c", such as "/c:1234", opens the settings, and any other
        /// argument shuts down. With no argument it returns after parsing without showing anything.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // Save may store an empty duration, which would throw here on every start, the settings
            // dialog's too; the setting's default of 10 seconds holds then.
            imageDurationInMilliseconds = (int.TryParse(Settings.Default.ImageDurationInSeconds, out var seconds) ? seconds : 10) * 1000;

            // Ids are stored as a semicolon list. "3;7;" splits into "3", "7" and an empty entry,
            // which is dropped, giving [3, 7]. A non-numeric entry makes Convert.ToInt32 throw
            // during startup.
            selectedCameraIds = Settings.Default.SelectedCameraIds.Split(";").ToList().Where(i => !string.IsNullOrEmpty(i)).Select(i => Convert.ToInt32(i)).ToList();
            selectedCustomerIds = Settings.Default.SelectedCustomerIds.Split(";").ToList().Where(i => !string.IsNullOrEmpty(i)).Select(i => Convert.ToInt32(i)).ToList();
            if (e.Args.Length == 0) return;
            if (e.Args[0].ToLower() == "/s")
            {
                await ShowScreenSaver();
            }
            else if (e.Args[0].ToLower().Contains("/c"))
            {
                ShowSettings();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// Loads the list, which also builds the window and loading panels, and starts the first
        /// slide; from then on the chain of slides keeps itself going through LoadNextImage. An
        /// empty or null list shuts the app down.
        /// </summary>
        private async Task ShowScreenSaver()
        {
            images = await LoadImageUrlsFromConfig();

            if (images != null && images?.Count > 0)
            {
                await DisplayImageAcrossAllScreens(images[currentImageIndex]);
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// ShowDialog blocks until the settings window is closed.
        /// </summary>
        private void ShowSettings()
        {
            new SettingsWindow().ShowDialog();
        }
        /// <summary>
        /// Handles only a COMException with this one error code. It marks the exception handled,
        /// starts a new instance of the process with the same switches and shuts this instance
        /// down. Every other exception is left unhandled.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Check if exception is a COMException with the specific error code
            if (e.Exception is COMException comEx && comEx.ErrorCode == unchecked((int)0x88980406))
            {
                e.Handled = true;

                // GetCommandLineArgs puts the executable path first, so Skip(1) passes only the
                // switches, such as "/s", to the new process.
                Process.Start(Environment.ProcessPath, Environment.GetCommandLineArgs().Skip(1));
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Builds the shared WebView2 environment with its data under the local application data
        /// folder. It has to finish before a slide with a ticker calls EnsureCoreWebView2Async,
        /// which receives cwv2Env.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // Define a user data folder that your app owns:
            var userDataFolder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "LorveLin", "WebView2");
            // CreateDirectory leaves an existing folder as it is, so later starts reuse the same
            // folder.
            Directory.CreateDirectory(userDataFolder);

            cwv2Env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
        }

        /// <summary>
        /// Shows one slide in two phases. First each screen gets a grey panel with the distributor
        /// logo, or the bundled one, and the caption, faded in after the first slide. Then the
        /// method downloads the half-size main image and one random logo per position, clears the
        /// canvas, and lays out the image over the whole bounding box with per-screen overlays and
        /// the ticker. It ends by starting the pan or by waiting and calling LoadNextImage, so each
        /// call schedules the next.
        /// </summary>
        private async Task DisplayImageAcrossAllScreens(ImageItemModel imageItem)
        {
            // Halts the pan timer first. When MoveImage triggers a new slide, this line runs
            // before the first await, so the timer stops within that same tick.
            StopAnimation();

            // The ??= operator builds each fade once and reuses it for every later slide.
            fadeInImage ??= new DoubleAnimation()
            {
                From = 0.2,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(500)
            };

            fadeInPreImage ??= new DoubleAnimation()
            {
                From = 0.2,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(300)
            };

            // The bundled logo from the application package; it is used when the distributor logo
            // is missing and is always drawn at the bottom right.
            var bitmapAlvebex = ConvertToWriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/alvebex.png", UriKind.Absolute)));
            // Null on a failed download, which the ?? fallbacks below handle.
            logoBitmap = await GetImageBitmapByUrlAsync(imageItem.Distributor_logo);

            foreach (Screen screen in screens)
            {
                // Disposes the previous slide's ticker browsers; after the first pass the list is
                // empty, so later screens skip this.
                if (webViews?.Count > 0)
                {
                    foreach (WebView2 web in webViews)
                    {
                        web.Dispose();
                    }

                    webViews.Clear();
                }

                (float dpiX, float dpiY) = GetDpiScaling(screen);
                // Canvas coordinates of this screen: its pixel position scaled to
                // device-independent units, minus the box's top-left corner. For example, at 1.5
                // scaling a screen at x = 1920 px with minX 0 lands at 1280.
                double screenOffsetX = (screen.Bounds.Left / dpiX) - minX;
                double screenOffsetY = (screen.Bounds.Top / dpiY) - minY;
                double screenWidth = screen.Bounds.Width / dpiX;

                // Add image to the canvas
                Border imageBorder = new Border()
                {
                    Background = Brushes.Gray,
                    Width = screen.Bounds.Width / dpiX,
                    Height = screen.Bounds.Height / dpiY,
                };

                // Placeholder block. After the first slide it starts at 0.2 opacity so the fade
                // below brings it up; the very first slide shows it at full opacity at once.
                Grid imageGrid = new Grid
                {
                    Width = screenWidth,
                    Height = ((logoBitmap ?? bitmapAlvebex).Height / dpiY) + 100d,
                    Opacity = currentImageIndex > 0 ? 0.2 : 1
                };

                // Logo row above caption row, both sized to their content.
                imageGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                imageGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                Border logoBorder = new Border
                {
                    Width = (logoBitmap ?? bitmapAlvebex).PixelWidth,
                    Height = (logoBitmap ?? bitmapAlvebex).PixelHeight,
                    CornerRadius = new CornerRadius(10),
                    Opacity = 1,
                    Child = new System.Windows.Controls.Image
                    {
                        Source = logoBitmap ?? bitmapAlvebex,
                        Width = (logoBitmap ?? bitmapAlvebex).PixelWidth,
                        Height = (logoBitmap ?? bitmapAlvebex).PixelHeight,
                        Stretch = System.Windows.Media.Stretch.Uniform,
                    }
                };

                TextBlock nameTextBlock = new TextBlock
                {
                    Text = $"{imageItem.Customer_Name} - {imageItem.Name}",
                    FontSize = 28,
                    Foreground = System.Windows.Media.Brushes.White,
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 30, 0, 0),
                    Effect = new DropShadowEffect
                    {
                        Color = Colors.Black,
                        Direction = 315,
                        ShadowDepth = 1,
                        Opacity = 0.4,
                        BlurRadius = 1
                    }
                };

                Grid.SetRow(logoBorder, 0);
                Grid.SetRow(nameTextBlock, 1);

                imageGrid.Children.Add(logoBorder);
                imageGrid.Children.Add(nameTextBlock);

                canvas.Children.Add(imageBorder);

                Canvas.SetLeft(imageBorder, screenOffsetX);
                Canvas.SetTop(imageBorder, screenOffsetY);
                canvas.Children.Add(imageGrid);

                // Centers the block horizontally. The vertical position uses half the grid height:
                // a screen 1080 high and a grid 300 high give (1080 − 150) / 2 = 465 below the
                // screen's top.
                Canvas.SetLeft(imageGrid, screenOffsetX + ((screen.Bounds.Width / dpiX - imageGrid.Width) / 2d));
                Canvas.SetTop(imageGrid, screenOffsetY + ((screen.Bounds.Height / dpiY - (imageGrid.Height / 2d)) / 2d));
                if (currentImageIndex > 0)
                {
                    imageGrid.BeginAnimation(UIElement.OpacityProperty, fadeInPreImage);
                }
            }

            // Keeps the placeholder up for one second on later slides; the first slide goes
            // straight to downloading.
            if (currentImageIndex > 0)
            {
                await Task.Delay(1000);
            }

            // Takes the previous slide's image off the canvas and releases its bitmap before the
            // next download, then forces a collection to free that memory.
            if (currentImage != null)
            {
                canvas.Children.Remove(currentImage);
                currentImage.Source = null;
                CleanMemory();
            }

            // Requests the "/half" variant of the image URL.
            bitmap = await GetImageBitmapByUrlAsync(imageItem.Image + "/half");

            // When Logos is null none of the four logo fields is touched, so they keep the bitmaps
            // chosen for the previous slide.
            if (imageItem.Logos != null)
            {
                // Sorting by random keys and then taking the first entry with a matching position
                // picks one of that position's logos at random; each position shuffles separately.
                var customerLogo = imageItem.Logos.OrderBy(_ => random.Next()).FirstOrDefault(x => x.Position == "main")?.Url;
                if (customerLogo != null)
                {
                    customerBitmap = await GetImageBitmapByUrlAsync(customerLogo);
                }
                else
                {
                    customerBitmap = null;
                }

                var sponsorLogoTopRight = imageItem.Logos.OrderBy(_ => random.Next()).FirstOrDefault(x => x.Position == "top")?.Url;
                if (sponsorLogoTopRight != null)
                {
                    topRightSponsorBitmap = await GetImageBitmapByUrlAsync(sponsorLogoTopRight);
                }
                else
                {
                    topRightSponsorBitmap = null;
                }

                var sponsorLogoBottomLeft = imageItem.Logos.OrderBy(_ => random.Next()).FirstOrDefault(x => x.Position == "left")?.Url;
                if (sponsorLogoBottomLeft != null)
                {
                    bottomLeftSponsorBitmap = await GetImageBitmapByUrlAsync(sponsorLogoBottomLeft);
                }
                else
                {
                    bottomLeftSponsorBitmap = null;
                }

                var sponsorLogoBottomCenter = imageItem.Logos.OrderBy(_ => random.Next()).FirstOrDefault(x => x.Position == "below")?.Url;
                if (sponsorLogoBottomCenter != null)
                {
                    bottomCenterSponsorBitmap = await GetImageBitmapByUrlAsync(sponsorLogoBottomCenter);
                }
                else
                {
                    bottomCenterSponsorBitmap = null;
                }
            }

            // A failed download goes to the branch at the end, which waits five seconds and moves
            // on, leaving the placeholder on screen.
            if (bitmap != null)
            {
                currentImageName = imageItem.Name;

                // The Image element is made once and reused; BitmapCache keeps its rendered form
                // cached for the pan.
                if (currentImage == null)
                {
                    currentImage = new System.Windows.Controls.Image { Source = bitmap };
                    currentImage.CacheMode = new BitmapCache();
                    currentImage.Opacity = 0.2;
                }
                else
                {
                    currentImage.Source = bitmap;
                }

                // The caching hints let the cached rendering be reused while the scale stays
                // between half and double.
                RenderOptions.SetBitmapScalingMode(currentImage, BitmapScalingMode.Linear);
                RenderOptions.SetCachingHint(currentImage, CachingHint.Cache);
                RenderOptions.SetCacheInvalidationThresholdMinimum(currentImage, 0.5);
                RenderOptions.SetCacheInvalidationThresholdMaximum(currentImage, 2.0);

                // Scales the image to the full bounding-box height, keeping its aspect ratio. For
                // example, an image 8000 wide and 1000 high in a box 1080 high becomes 8640 wide,
                // rounded to a whole number.
                imageWidth = Math.Round(bitmap.Width * (screenHeight / bitmap.Height), 0);

                currentImage.Height = screenHeight;
                currentImage.Width = imageWidth;

                // A narrower image is centered: width 1500 in a box 3840 wide gives imageX 1170. A
                // wider one starts at its left edge and is panned later.
                if (imageWidth <= screenWidth)
                {
                    imageX = (screenWidth - imageWidth) / 2d;
                }
                else
                {
                    imageX = 0;
                }

                // The transform is attached only once, when the shared Image is first created, and
                // stays with it.
                if (imageTranslateTransform == null)
                {
                    imageTranslateTransform = new TranslateTransform();
                    currentImage.RenderTransform = imageTranslateTransform;
                }

                imageTranslateTransform.X = imageX;

                currentImage.BeginAnimation(UIElement.OpacityProperty, fadeInImage);

                // Removes the placeholder panels and logos; the fade started on currentImage above
                // carries on after it is added again.
                canvas.Children.Clear();

                CleanMemory();

                // A narrow image gets a black surround; the background goes back to dark grey
                // after the slide's duration.
                if (imageWidth <= screenWidth)
                {
                    canvas.Background = System.Windows.Media.Brushes.Black;
                }

                // The image sits at the box's top-left and spans all screens as one picture; the
                // overlays are added above it.
                canvas.Children.Add(currentImage);
                Canvas.SetLeft(currentImage, 0);
                Canvas.SetTop(currentImage, 0);

                if (!string.IsNullOrEmpty(imageItem.Live_Ticker))
                {
                    // The fallback ends in a semicolon because the value is spliced directly in
                    // front of the next CSS property below, so a supplied height is expected in
                    // the same form.
                    var liveTickerHeight = !string.IsNullOrEmpty(imageItem.Live_Ticker_Height) ? imageItem.Live_Ticker_Height : "16px;";
                    // Turns paragraph and div tags into spans so the whole ticker text stays on
                    // one line.
                    var liveTickerContent = imageItem.Live_Ticker.Replace("p>", "span>").Replace("<p ", "<span ").Replace("div>", "span>").Replace("<div ", "<span ");

                    // The number of copies of the text grows with the screen count, 50 per screen.
                    // The loop below starts at 1, so two screens give 99 copies.
                    var liveTickerCount = Screen.AllScreens.Count() * 50;
                    // Scroll duration in seconds: the bounding-box width divided by the screen
                    // count, halved and then divided by 0.5, which gives back the same value. For
                    // example, 3840 wide over 2 screens gives 1920 seconds per cycle.
                    int tickerDurationInSeconds = (int)Math.Floor((screenWidth / Screen.AllScreens.Count()) / 2d / 0.5);

                    var liveTickerFullContent = @"<style>
                            a {
                                color: inherit;
                                text-decoration: none;
                                font-family: inherit;
                            }

                            .ticker {
                              height: 100px;
                              padding: 15px 0;
                              box-sizing: border-box;
                              pointer-events: all;
                              display: flex;
                               font-size:" + liveTickerHeight + @"flex-direction: row;
                              font-family: latoregular;
                            box-sizing: border-box;
                            display: block;
                            color: #a4a7ab;
                          
                            line-height: 1;
                            white-space: nowrap;
                            backface-visibility: hidden;
                            -webkit-font-smoothing: subpixel-antialiased;
                            -moz-font-smoothing: subpixel-antialiased;

                              .content {
                                color: black;
                                  box-sizing: border-box;
                                  display: inline-block;
                                  color: #a4a7ab;
                                  line-height: 1;
                                  white-space: nowrap;
                                  backface-visibility: hidden;
                                  -webkit-font-smoothing: subpixel-antialiased;
                                  -moz-font-smoothing: subpixel-antialiased;
                                    position: absolute;
                                  bottom: 20px;
                                overflow: hidden;


                            > span * {
                                    display: inline-block !important;
                                    margin: 0 !important;
                                    padding: 0 !important;
                                    font-size: inherit !important;
                                }
                             
                            }


                            }

                          @keyframes live-ticker-rtl {
                              0% {
                                transform: perspective(1000px) translate3d(0, 0, 0px);
                              }
                              100% {
                                transform: perspective(1000px) translate3d(-50%, 0, 0px);
                              }
                            }

                            @keyframes live-ticker-ltr {
                              0% {
                                transform: perspective(1000px) translate3d(-50%, 0, 0px);
                              }
                              100% {
                                transform: perspective(1000px) translate3d(0%, 0, 0px);
                              }
                            }

                            .live-ticker-stop-animation {
                              animation-play-state: paused !important;
                            }

                            .live-ticker-overlay {
                              position: absolute;
                              left: 0;
                              right: 0;
                              bottom: 0;
                              height: 100px;
                              background-image: linear-gradient(to bottom, rgba(38, 41, 53, 0), rgba(39, 41, 53, 1));
                              opacity: 0.5;
                            }</style>";

                    // One ticker strip running the right-to-left keyframes, which move it left by
                    // half its width per cycle and repeat without end.
                    liveTickerFullContent += $"<div class='ticker' style='position: relative; width: 100vw; overflow: hidden; white-space: nowrap; font-weight: bold'><span class='content' style='display: inline-block; white-space: nowrap; animation: live-ticker-rtl {tickerDurationInSeconds}s linear infinite;'>";

                    for (int i = 1; i < liveTickerCount; i++)
                    {
                        liveTickerFullContent += "<span>" + liveTickerContent + "</span>";
                    }

                    liveTickerFullContent += "</span></div>";

                    // The page body is transparent so the image shows around the ticker, with the
                    // gradient overlay behind it.
                    liveTicker = $@"<html><head></head><body style='overflow: hidden;background: transparent;'><div class='live-ticker-overlay'></div><div>" + liveTickerFullContent + "</div></body></html>";
                }

                // Second phase, per screen: the caption with its status dot, the customer logo,
                // the top-right sponsor, the bottom logos and, if present, the ticker. Inside this
                // loop screenWidth and screenHeight are locals for one screen, not the box-wide
                // fields.
                foreach (Screen screen in screens)
                {
                    (float dpiX, float dpiY) = GetDpiScaling(screen);
                    double screenWidth = screen.Bounds.Width / dpiX;
                    double screenHeight = screen.Bounds.Height / dpiY;
                    // Same value as screenHeight; used as the screen's bottom edge measured from
                    // its own top.
                    double screenBottom = screen.Bounds.Height / dpiY;

                    TextBlock textBlock = new TextBlock
                    {
                        Text = currentImageName,
                        Foreground = Brushes.Black,
                        FontSize = 26,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new Thickness(5, 0, 0, 0),
                        Height = 40,
                        Opacity = 0.8,
                    };

                    textBlock.Effect = new DropShadowEffect
                    {
                        Color = Colors.White,
                        Direction = 315,
                        ShadowDepth = 1,
                        Opacity = 0.8,
                        BlurRadius = 40
                    };

                    // Caption row: a fixed 40-unit column for the status dot and an auto-sized
                    // column for the name.
                    Grid borderContainer = new Grid
                    {
                        Width = double.NaN,
                        Height = 200,
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    };

                    // Define row and column definitions
                    borderContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
                    borderContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });


                    // Create status circle
                    Ellipse statusCircle = new Ellipse
                    {
                        Width = 20,
                        Height = 20,
                        Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GetStatusColor(imageItem.Status))),
                        Stroke = Brushes.Gray,
                        StrokeThickness = 2,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new Thickness(10, 0, 0, 0)
                    };

                    // Calculate position relative to the current screen
                    var screenOffsetX2 = (screen.Bounds.Left / dpiX) - minX;
                    // Same per-screen offset as in the first phase.
                    double screenOffsetY2 = (screen.Bounds.Top / dpiY) - minY;
                    Border topLeftCustomerBorder = null;
                    Border topRightSponsorBorder = null;
                    Border bottomCenterSponsorBorder = null;
                    Border bottomLeftSponsorBorder = null;
                    Border bottomRightAlvebexBorder = null;
                    // Each corner logo's border gets 20 extra units of width on each side, beyond
                    // the logo's own width.
                    var transparentCircleSize = 20;

                    // Each screen is split into a top half and a bottom half, each with three
                    // equal columns: left, center and right.
                    Grid topGrid = new Grid
                    {
                        Width = screenWidth,
                        Height = screenHeight / 2d,
                    };

                    topGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(screenWidth / 3d) });
                    topGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(screenWidth / 3d) });
                    topGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(screenWidth / 3d) });

                    Grid bottomGrid = new Grid
                    {
                        Width = screenWidth,
                        Height = screenHeight / 2d,
                    };

                    bottomGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(screenWidth / 3d) });
                    bottomGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(screenWidth / 3d) });
                    bottomGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(screenWidth / 3d) });

                    if (customerBitmap != null)
                    {
                        // Width is the logo's pixel width clamped to 400, plus 40; a 600 px logo
                        // gives 440. Height is automatic below 200 px and fixed at 200 otherwise.
                        topLeftCustomerBorder = new Border
                        {
                            Width = (customerBitmap.PixelWidth < maxLogoWidth ? customerBitmap.PixelWidth : maxLogoWidth) + (2 * transparentCircleSize),
                            Height = customerBitmap.PixelHeight < maxLogoHeight ? double.NaN : maxLogoHeight,
                            CornerRadius = new CornerRadius(10),
                            Opacity = 1,
                            Child = new System.Windows.Controls.Image
                            {
                                Source = customerBitmap,
                                Width = customerBitmap.PixelWidth < maxLogoWidth ? customerBitmap.PixelWidth : maxLogoWidth,
                                Height = customerBitmap.PixelHeight < maxLogoHeight ? double.NaN : maxLogoHeight,
                                Stretch = System.Windows.Media.Stretch.Uniform,
                            },
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalAlignment = System.Windows.VerticalAlignment.Top
                        };
                    }

                    if (topRightSponsorBitmap != null)
                    {
                        topRightSponsorBorder = new Border
                        {
                            Width = (topRightSponsorBitmap.PixelWidth < maxLogoWidth ? topRightSponsorBitmap.PixelWidth : maxLogoWidth) + (2 * transparentCircleSize),
                            Height = topRightSponsorBitmap.PixelHeight < maxLogoHeight ? double.NaN : maxLogoHeight,
                            CornerRadius = new CornerRadius(10),
                            Opacity = 1,
                            Child = new System.Windows.Controls.Image
                            {
                                Source = topRightSponsorBitmap,
                                Width = topRightSponsorBitmap.PixelWidth < maxLogoWidth ? topRightSponsorBitmap.PixelWidth : maxLogoWidth,
                                Height = topRightSponsorBitmap.PixelHeight < maxLogoHeight ? double.NaN : maxLogoHeight,
                                Stretch = System.Windows.Media.Stretch.Uniform,
                            },
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                            VerticalAlignment = System.Windows.VerticalAlignment.Top
                        };
                    }

                    // The bundled logo is shown at the bottom right at half its pixel size, with
                    // 40 added to both dimensions of its border.
                    if (bitmapAlvebex != null)
                    {
                        bottomRightAlvebexBorder = new Border
                        {
                            Width = (bitmapAlvebex.PixelWidth / 2) + (2 * transparentCircleSize),
                            Height = (bitmapAlvebex.PixelHeight / 2) + (2 * transparentCircleSize),
                            CornerRadius = new CornerRadius(10),
                            Opacity = 1,
                            Child = new System.Windows.Controls.Image
                            {
                                Source = bitmapAlvebex,
                                Width = bitmapAlvebex.PixelWidth / 2,
                                Height = bitmapAlvebex.PixelHeight / 2,
                                Stretch = System.Windows.Media.Stretch.Uniform,
                            },
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom
                        };
                    }

                    if (bottomCenterSponsorBitmap != null)
                    {
                        bottomCenterSponsorBorder = new Border
                        {
                            Width = (bottomCenterSponsorBitmap.PixelWidth < maxLogoWidth ? bottomCenterSponsorBitmap.PixelWidth : maxLogoWidth) + (2 * transparentCircleSize),
                            Height = bottomCenterSponsorBitmap.PixelHeight < maxLogoHeight ? double.NaN : maxLogoHeight,
                            CornerRadius = new CornerRadius(10),
                            Opacity = 1,
                            Child = new System.Windows.Controls.Image
                            {
                                Source = bottomCenterSponsorBitmap,
                                Width = bottomCenterSponsorBitmap.PixelWidth < maxLogoWidth ? bottomCenterSponsorBitmap.PixelWidth : maxLogoWidth,
                                Height = bottomCenterSponsorBitmap.PixelHeight < maxLogoHeight ? double.NaN : maxLogoHeight,
                                Stretch = System.Windows.Media.Stretch.Uniform,
                            },
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom
                        };
                    }

                    if (bottomLeftSponsorBitmap != null)
                    {
                        bottomLeftSponsorBorder = new Border
                        {
                            Width = (bottomLeftSponsorBitmap.PixelWidth < maxLogoWidth ? bottomLeftSponsorBitmap.PixelWidth : maxLogoWidth) + (2 * transparentCircleSize),
                            Height = bottomLeftSponsorBitmap.PixelHeight < maxLogoHeight ? double.NaN : maxLogoHeight,
                            CornerRadius = new CornerRadius(10),
                            Opacity = 1,
                            Child = new System.Windows.Controls.Image
                            {
                                Source = bottomLeftSponsorBitmap,
                                Width = bottomLeftSponsorBitmap.PixelWidth < maxLogoWidth ? bottomLeftSponsorBitmap.PixelWidth : maxLogoWidth,
                                Height = bottomLeftSponsorBitmap.PixelHeight < maxLogoHeight ? double.NaN : maxLogoHeight,
                                Stretch = System.Windows.Media.Stretch.Uniform,
                            },
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom
                        };
                    }

                    Grid.SetColumn(statusCircle, 0);
                    Grid.SetColumn(textBlock, 1);

                    borderContainer.Children.Add(statusCircle);
                    borderContainer.Children.Add(textBlock);

                    if (topLeftCustomerBorder != null)
                    {
                        Grid.SetColumn(topLeftCustomerBorder, 0);
                        topGrid.Children.Add(topLeftCustomerBorder);
                    }

                    // The caption always takes the center column of the top half.
                    Grid.SetColumn(borderContainer, 1);
                    topGrid.Children.Add(borderContainer);

                    if (topRightSponsorBorder != null)
                    {
                        Grid.SetColumn(topRightSponsorBorder, 2);
                        topGrid.Children.Add(topRightSponsorBorder);
                    }

                    if (bottomLeftSponsorBorder != null)
                    {
                        Grid.SetColumn(bottomLeftSponsorBorder, 0);
                        bottomGrid.Children.Add(bottomLeftSponsorBorder);
                    }

                    if (bottomCenterSponsorBorder != null)
                    {
                        Grid.SetColumn(bottomCenterSponsorBorder, 1);
                        bottomGrid.Children.Add(bottomCenterSponsorBorder);
                    }

                    if (bottomRightAlvebexBorder != null)
                    {
                        Grid.SetColumn(bottomRightAlvebexBorder, 2);
                        bottomGrid.Children.Add(bottomRightAlvebexBorder);
                    }

                    canvas.Children.Add(topGrid);

                    // The top half is inset 10 units from the screen's top-left corner.
                    Canvas.SetLeft(topGrid, screenOffsetX2 + 10);
                    Canvas.SetTop(topGrid, screenOffsetY2 + 10);

                    canvas.Children.Add(bottomGrid);

                    Canvas.SetLeft(bottomGrid, screenOffsetX2);
                    // The bottom half is placed so its lower edge sits 15 units above the screen's
                    // bottom, and 55 units higher when a ticker takes the strip below. For
                    // example, height 1080 with a ticker gives 1080 − 540 − 15 − 55 = 470.
                    Canvas.SetTop(bottomGrid, (screenBottom + screenOffsetY2) - (screenHeight / 2d) - 15 - (!string.IsNullOrEmpty(imageItem.Live_Ticker) ? 55 : 0));

                    if (!string.IsNullOrEmpty(imageItem.Live_Ticker))
                    {
                        // One browser per screen, 100 units high and as wide as that screen; it
                        // stays collapsed until all screens are set up.
                        var webView = new WebView2()
                        {
                            Width = screenWidth,
                            Height = 100,
                            Visibility = Visibility.Visible,
                            DefaultBackgroundColor = System.Drawing.Color.Transparent
                        };

                        webView.Visibility = Visibility.Collapsed;

                        canvas.Children.Add(webView);
                        // Initialization must complete with the shared environment before Source
                        // is set.
                        await webView.EnsureCoreWebView2Async(cwv2Env);

                        // Every screen writes the same page to the same temp path, overwriting it,
                        // and then loads it by file URI.
                        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BribefenScreensaverLiveTickerTemp.html");

                        File.WriteAllText(path, liveTicker);

                        webView.Source = new Uri(path);
                        webViews.Add(webView);

                        Canvas.SetLeft(webView, screenOffsetX2);
                        Canvas.SetTop(webView, screenBottom + screenOffsetY2 - 100);
                    }
                }

                // Shown together so the tickers on all screens appear at the same moment.
                if (webViews?.Count > 0)
                {
                    foreach (WebView2 web in webViews)
                    {
                        web.Visibility = Visibility.Visible;
                    }
                }

                // Wide images are panned. After a half-second pause the timer starts, and
                // MoveImage calls LoadNextImage when the pan ends, so this call does not advance
                // the slide itself.
                if (imageWidth > screenWidth)
                {
                    await Task.Delay(500);
                    StartAnimation();
                }

                windowLoaded = true;

                // A fitting image stays up for the configured duration before the next slide
                // starts. Because LoadNextImage is not awaited, this call returns, and the
                // background reset below runs while the next slide's first phase is under way.
                if (imageWidth <= screenWidth)
                {
                    await Task.Delay(imageDurationInMilliseconds);

                    LoadNextImage();

                    canvas.Background = System.Windows.Media.Brushes.DarkGray;
                }
            }
            else
            {
                // if image doesn't exist
                await Task.Delay(5000);

                // Waits five seconds and then moves to the next item, so a run of failing
                // downloads keeps cycling through the list.
                LoadNextImage();
            }
        }

        /// <summary>
        /// A full collection, then a wait for finalizers, then a second collection so objects
        /// released by those finalizers are reclaimed too; it is called after large bitmaps are
        /// dropped.
        /// </summary>
        private static void CleanMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Started and not awaited, so each image's call ends instead of waiting on every image
        /// after it; an error still reaches the dispatcher as before.
        /// </summary>
        private async void LoadNextImage()
        {
            // Wraps to the start: with 5 images, index 4 goes to 0. images must be non-empty,
            // which ShowScreenSaver checks before the first slide.
            currentImageIndex = (currentImageIndex + 1) % images.Count;

            await DisplayImageAcrossAllScreens(images[currentImageIndex]);
        }

        /// <summary>
        /// Downloads a URL and decodes it into a WriteableBitmap, returning null and recording
        /// lastErrorMessage on any failure. The token source cancels after the timeout, 20 seconds
        /// by default, and that cancellation is reported as a timeout.
        /// </summary>
        private async Task<WriteableBitmap> GetImageBitmapByUrlAsync(string url, int timeoutMilliseconds = 20000)
        {
            try
            {
                using var cts = new CancellationTokenSource(timeoutMilliseconds);
                using var response = await HttpHelper.GetAsync(url, cts.Token);
                response.EnsureSuccessStatusCode();

                BitmapImage bitmap;
                // OnLoad decodes the whole image during EndInit, so the memory stream can be
                // disposed afterwards; Freeze makes the bitmap immutable.
                using (var stream = new MemoryStream(await response.Content.ReadAsByteArrayAsync()))
                {
                    bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    bitmap.Freeze();
                }

                return ConvertToWriteableBitmap(bitmap);
            }
            catch (TaskCanceledException)
            {
                lastErrorMessage = $"Timeout - image hasn't been downloaded successfully.";
                return null;
            }
            catch (Exception ex)
            {
                // Joins the outer message and, when present, the inner exception's message.
                lastErrorMessage = ex.Message + (ex.InnerException != null ? $", {ex.InnerException.Message}" : "");
                return null;
            }
        }

        /// <summary>
        /// Bitmaps wider than 16000 px are cut to their left 16000 columns at full height, so a
        /// 20000 px wide image loses its right 4000 columns. Both paths wrap the result in a new
        /// WriteableBitmap.
        /// </summary>
        private WriteableBitmap ConvertToWriteableBitmap(BitmapImage bitmap)
        {
            int maxWidth = 16000;

            if (bitmap.PixelWidth > maxWidth)
            {
                var croppedImage = new CroppedBitmap(bitmap, new Int32Rect(0, 0, maxWidth, bitmap.PixelHeight));

                return new WriteableBitmap(croppedImage);
            }
            else
            {
                return new WriteableBitmap(bitmap);
            }
        }

        /// <summary>
        /// Creates the timer once with MoveImage as its handler. Later calls only restart it when
        /// it is stopped, so the handler is never added twice.
        /// </summary>
        private void StartAnimation()
        {
            if (animationTimer == null)
            {
                animationTimer = new DispatcherTimer();
                animationTimer.Interval = TimeSpan.FromMilliseconds(animationIntervalInMilliseconds);
                animationTimer.Tick += MoveImage;
            }

            if (!animationTimer.IsEnabled)
            {
                isAnimating = true;

                animationTimer.Start();
            }
        }

        /// <summary>
        /// Each tick moves the image one unit left. The pan ends at 60% of the slide's tick count
        /// or at the image's right edge, whichever comes first. With 10000 ms at 20 ms, 10000 / 20
        /// = 500 by integer division, and 500 × 0.6 = 300 ticks: about six seconds and 300 units.
        /// An image 8640 wide in a box 3840 wide would reach its edge only at 4800.
        /// </summary>
        private void MoveImage(object sender, EventArgs e)
        {
            if (images == null || images.Count == 0)
                return;

            if (isUserInteracting) return;

            imageX += 1;

            if (imageX >= ((imageDurationInMilliseconds / animationIntervalInMilliseconds) * 0.6) || imageX >= imageWidth - screenWidth)
            {
                // LoadNextImage runs synchronously up to its first await and stops this timer, so
                // this is the slide's last tick; imageX is reset for the next slide.
                LoadNextImage();

                imageX = 0;
            }

            // Negated because a growing offset has to move the picture left.
            imageTranslateTransform.X = -imageX;
        }

        /// <summary>
        /// On a key press or mouse click it stops the pan, closes the window and ends the
        /// application.
        /// </summary>
        private void CloseOnInput(object sender, EventArgs e)
        {
            if (isAnimating)
            {
                StopAnimation();
            }

            fullscreenWindow.Close();

            Application.Current.Shutdown();
        }

        /// <summary>
        /// The first move only records where the pointer is; later events at that same spot are
        /// ignored, and any other position closes the saver. A pointer at exactly (0, 0) matches
        /// the unset default, so the next move is recorded instead of closing.
        /// </summary>
        private void CloseOnMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition((UIElement)sender);

            if (lastMousePosition == new Point(0, 0))
            {
                lastMousePosition = position;
            }

            if (position == lastMousePosition)
            {
                return;
            }

            StopAnimation();

            fullscreenWindow.Close();

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Leaves the timer alone when none exists or it is already stopped; the flag is cleared
        /// either way.
        /// </summary>
        private void StopAnimation()
        {
            if (animationTimer != null)
            {
                if (animationTimer.IsEnabled)
                {
                    animationTimer.Stop();
                }
            }

            isAnimating = false;
        }

        /// <summary>
        /// Builds the display surfaces and fetches the list. The first call measures all screens,
        /// creates the window and canvas and shows the window; later calls clear the canvas
        /// instead. Each screen then gets a grey panel with the bundled logo and a loading bar
        /// while the request runs.
        /// </summary>
        private async Task<List<ImageItemModel>> LoadImageUrlsFromConfig()
        {
            isAnimating = true;


            // Bounding box of all screens in device-independent units. Two 1920 × 1080 screens at
            // 96 dpi side by side give minX 0, maxX 3840, screenWidth 3840 and screenHeight 1080.
            if (screens == null)
            {
                screens = Screen.AllScreens;

                minX = double.MaxValue;
                minY = double.MaxValue;
                maxX = double.MinValue;
                maxY = double.MinValue;

                foreach (Screen screen in screens)
                {
                    (float dpiX, float dpiY) = GetDpiScaling(screen);
                    double left = screen.Bounds.Left / dpiX;
                    double top = screen.Bounds.Top / dpiY;
                    double right = screen.Bounds.Right / dpiX;
                    double bottom = screen.Bounds.Bottom / dpiY;

                    if (left < minX)
                        minX = left;
                    if (top < minY)
                        minY = top;
                    if (right > maxX)
                        maxX = right;
                    if (bottom > maxY)
                        maxY = bottom;
                }

                screenWidth = maxX - minX;
                screenHeight = maxY - minY;
                totalHeight = screenHeight;
            }

            if (fullscreenWindow == null)
            {
                // Normal state with an explicit position and size lets one window cover every
                // monitor, not maximize on a single one.
                fullscreenWindow = new Window
                {
                    WindowStyle = WindowStyle.None,
                    WindowState = WindowState.Normal,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    Topmost = true,
                    Left = minX,
                    Top = minY,
                    Width = screenWidth,
                    Height = totalHeight,
                    Background = Brushes.DarkGray
                };

                // Keys and clicks close at once; mouse moves go through the position check in
                // CloseOnMouseMove first.
                fullscreenWindow.PreviewKeyDown += CloseOnInput;
                fullscreenWindow.MouseMove += CloseOnMouseMove;
                fullscreenWindow.MouseDown += CloseOnInput;
            }

            if (canvas == null)
            {
                canvas = new Canvas();
                canvas.Background = System.Windows.Media.Brushes.DarkGray;
                fullscreenWindow.Content = canvas;
                fullscreenWindow.Show();
            }
            else
            {
                canvas.Children.Clear();
                CleanMemory();
            }

            foreach (Screen screen in screens)
            {
                (float dpiX, float dpiY) = GetDpiScaling(screen);
                double screenOffsetX = (screen.Bounds.Left / dpiX) - minX;
                double screenOffsetY = (screen.Bounds.Top / dpiY) - minY;
                BitmapImage alvebexBitmap = new BitmapImage(new Uri("pack://application:,,,/alvebex.png", UriKind.Absolute));

                // Add image to the canvas
                Border imageBorder = new Border()
                {
                    Background = Brushes.Gray,
                    Width = screen.Bounds.Width / dpiX,
                    Height = screen.Bounds.Height / dpiY,
                };

                spinner = new System.Windows.Controls.ProgressBar()
                {
                    Width = 200,
                    Height = 20,
                    Foreground = Brushes.White,
                    Background = Brushes.DarkGray,
                    BorderBrush = Brushes.White,
                    BorderThickness = new Thickness(2),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Margin = new Thickness(0, 50, 0, 0),
                    IsIndeterminate = true
                };

                // The grid is 30 units wider and 100 units taller than the logo, leaving room for
                // the loading bar under it.
                Grid imageGrid = new Grid
                {
                    Width = alvebexBitmap.Width / dpiX + 30d,
                    Height = alvebexBitmap.Height / dpiY + 100d,
                };

                imageGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                imageGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                Border logoBorder = new Border
                {
                    Width = alvebexBitmap.PixelWidth,
                    Height = alvebexBitmap.PixelHeight,
                    CornerRadius = new CornerRadius(10),
                    Opacity = 1,
                    Child = new System.Windows.Controls.Image
                    {
                        Source = alvebexBitmap,
                        Width = alvebexBitmap.PixelWidth,
                        Height = alvebexBitmap.PixelHeight,
                        Stretch = System.Windows.Media.Stretch.Uniform,
                    }
                };

                Grid.SetRow(logoBorder, 0);
                Grid.SetRow(spinner, 1);

                imageGrid.Children.Add(logoBorder);
                imageGrid.Children.Add(spinner);

                canvas.Children.Add(imageBorder);

                Canvas.SetLeft(imageBorder, screenOffsetX);
                Canvas.SetTop(imageBorder, screenOffsetY);
                canvas.Children.Add(imageGrid);

                Canvas.SetLeft(imageGrid, screenOffsetX + ((screen.Bounds.Width / dpiX - imageGrid.Width) / 2d));
                Canvas.SetTop(imageGrid, screenOffsetY + ((screen.Bounds.Height / dpiY - (imageGrid.Height / 2d)) / 2d));
            }

            try
            {
                // The request is the configured API URL followed directly by the activation code
                // and mode=last, so the stored URL is expected to end ready for the next
                // parameter.
                var urlsResult = await ImageService.GetImagesAsync<ImageModel>($"{Settings.Default.ApiUrl}activation_code={Settings.Default.ActivationCode}&mode=last");

                // Keeps items that match both filters, where an empty id list lets every value
                // through, then shuffles them with random sort keys.
                var images = urlsResult.Data.Where(i =>
                        (selectedCustomerIds.Count == 0 || selectedCustomerIds.Any(c => c == i.Customer_Id)) &&
                        (selectedCameraIds.Count == 0 || selectedCameraIds.Any(c => c == i.Cam_Id)))
                    .OrderBy(_ => random.Next()).ToList();

                // Caches the filtered list in the settings so that a later start can show it
                // without the service.
                Settings.Default.Images = JsonSerializer.Serialize(images);
                Settings.Default.Save();

                return images;
            }
            catch
            {
                // Any failure in the request, the filtering or the save falls back to the last
                // cached list.
                return JsonSerializer.Deserialize<List<ImageItemModel>>(Settings.Default.Images);
            }
        }

        /// <summary>
        /// Maps a status word to a hex color for the caption dot. Matching is case-sensitive, and
        /// null or any other value gets the fallback color.
        /// </summary>
        private static string GetStatusColor(string status)
        {
            switch (status)
            {
                case "working":
                    return "#5CB85C";
                case "broken":
                    return "#ED5563";
                case "late":
                    return "#F8B62D";
                case "idle":
                    return "#0080FF";
                default:
                    return "#BBBBBB";
            }
        }

        /// <summary>
        /// Scale factors relative to 96 dpi; 144 dpi gives 1.5. They are read from the desktop's
        /// device context, so the screen argument does not change them and every screen gets the
        /// same pair.
        /// </summary>
        private static (float dpiX, float dpiY) GetDpiScaling(Screen screen)
        {
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                float dpiX = graphics.DpiX;
                float dpiY = graphics.DpiY;
                // Dividing pixel bounds by these factors converts them to WPF device-independent
                // units.
                return (dpiX / 96f, dpiY / 96f);
            }
        }
    }
}
