/*
 * Answers Xamarin.Forms' platform calls for a simulated Android phone, posting main-thread work,
 * timers and animation ticks to the shared MainLoop.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// What a renderer platform gives Xamarin.Forms on an Android phone: the main thread, timers,
    /// named font sizes and the natural size of each control on a 360x640 screen.
    /// </summary>
    public sealed class Platform : IPlatformServices
    {
        readonly MainLoop _loop;

        Platform(MainLoop loop)
        {
            _loop = loop;
        }

        public static void Init(MainLoop loop)
        {
            Device.PlatformServices = new Platform(loop);
            Device.Info = new PhoneInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <summary>
        /// Always Dark, unlike Android, which reports the phone's own theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(_loop);

        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small:
                case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default, where Android looks up its named system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        /// <summary>
        /// Throws, where Android hands out the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine("browser: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// The size a control asks for, as the phone would draw it.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            Size size;
            switch (view)
            {
                case Label label:
                    double fontSize = label.FontSize > 0 ? label.FontSize : 14;
                    // Guessed from the character count, not measured by a native view as on
                    // Android: "Hello" at size 14 asks for 5 × 14 × 0.55 = 38.5 by 18.2 before
                    // clipping.
                    size = new Size((label.Text ?? "").Length * fontSize * 0.55, fontSize * 1.3);
                    break;
                case Button button:
                    size = new Size((button.Text ?? "").Length * 9 + 32, 44);
                    break;
                case Switch _:
                    size = new Size(52, 32);
                    break;
                case Slider _:
                    size = new Size(200, 40);
                    break;
                case ActivityIndicator _:
                    size = new Size(40, 40);
                    break;
                case WebView _:
                    size = new Size(300, 300);
                    break;
                case SKCanvasView _:
                    size = new Size(0, 0);
                    break;
                default:
                    size = new Size(48, 48);
                    break;
            }
            size = new Size(Math.Min(size.Width, widthConstraint), Math.Min(size.Height, heightConstraint));
            return new SizeRequest(size);
        }

        sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// Animation ticks, every 16 ms on the main thread.
        /// </summary>
        sealed class LoopTicker : Ticker
        {
            readonly MainLoop _loop;
            Timer _timer;

            public LoopTicker(MainLoop loop)
            {
                _loop = loop;
            }

            protected override void EnableTimer()
            {
                // Fixed 16 ms timer instead of the display's frames, and each tick claims exactly
                // 16 ms have passed.
                _timer = new Timer(_ => _loop.Post(() => SendSignals(16)), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
