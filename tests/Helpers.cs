using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 2)]

namespace jalriVan.Tests
{
    /// <summary>
    /// Runs once when the test assembly loads, before any test, so app code called in-process
    /// resolves LocalApplicationData to a fresh folder; on Linux .NET takes that folder from
    /// XDG_DATA_HOME.
    /// </summary>
    static class Setup
    {
        /// <summary>The app's data folder (LocalApplicationData) of in-process tests.</summary>
        [ModuleInitializer]
        internal static void DataFolder() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Phone.NewFolder());
    }

    /// <summary>Runs the app on the phone stand-in with touches piped in, as the README does.</summary>
    sealed class Phone
    {
        /// <summary>
        /// The configuration folder above the output folder: for a base directory of
        /// .../bin/Debug/net10.0/ this is Debug, whose name Program reuses so the stubs come from
        /// the same configuration.
        /// </summary>
        static readonly DirectoryInfo Bin = new DirectoryInfo(AppContext.BaseDirectory).Parent;
        /// <summary>
        /// Three levels above the configuration folder (bin, the test project, then its parent),
        /// where the stubs folder lies.
        /// </summary>
        static readonly string Root = Bin.Parent.Parent.Parent.FullName;

        /// <summary>
        /// Each Phone gets its own new folder, passed to the phone as --data and read back by
        /// Files.
        /// </summary>
        public string Data { get; } = NewFolder();
        public string Output { get; private set; }

        /// <summary>
        /// Named by a new GUID, so tests running together never share a folder; it exists before
        /// the path is returned.
        /// </summary>
        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jalriVan-tests", Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// For example Program("Phone") in a Debug build gives
        /// &lt;root&gt;/stubs/Phone/bin/Debug/net10.0/Phone.dll, so each stub must be built for the
        /// same configuration.
        /// </summary>
        public static string Program(string project) => Path.Combine(Root, "stubs", project, "bin", Bin.Name, "net10.0", project + ".dll");

        public static Process Start(string program, params string[] arguments)
        {
            // Input is UTF-8 without a byte order mark, so the first bytes the program reads
            // belong to the first touch.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = Encoding.UTF8 };
            start.ArgumentList.Add(program);
            // ArgumentList passes each argument whole, so paths and text with spaces arrive as one
            // argument.
            arguments.ToList().ForEach(start.ArgumentList.Add);
            return Process.Start(start);
        }

        /// <summary>Starts the phone on its data folder, types the touches and reads all it showed.</summary>
        public string Run(string touches, string link = null)
        {
            using (var phone = link == null ? Start(Program("Phone"), "--data", Data) : Start(Program("Phone"), "--data", Data, link))
            {
                // Both streams are drained from the start, before any input is written, so a
                // program writing a lot cannot stall on a full pipe while the test waits for it to
                // exit.
                var output = phone.StandardOutput.ReadToEndAsync();
                var errors = phone.StandardError.ReadToEndAsync();
                // Carriage returns are dropped so every touch ends in a bare newline; closing the
                // input then marks the end of the script.
                phone.StandardInput.Write(touches.Replace("\r", ""));
                phone.StandardInput.Close();
                // Waits up to three minutes; a phone still running fails the test here, before its
                // output is read.
                Assert.True(phone.WaitForExit(180000), "the phone did not stop");
                Output = output.Result;
                // Any error: line or anything on the error stream fails the test even when the
                // screens look right.
                Assert.DoesNotContain("error:", Output);
                Assert.Equal("", errors.Result);
                return Output;
            }
        }

        /// <summary>The screen the phone showed last.</summary>
        public string Screen => Output.Split("----\n", StringSplitOptions.RemoveEmptyEntries).Last(s => s.Trim().Length > 0);

        /// <summary>The screen shown after the last touch that starts so.</summary>
        public string After(string touch)
        {
            // Starts at the last echo of the touch ("> " and its start) and ends at the next ----
            // separator; an unechoed touch, or no separator after it, gives -1 and Substring
            // throws.
            string rest = Output.Substring(Output.LastIndexOf("> " + touch, StringComparison.Ordinal));
            return rest.Substring(0, rest.IndexOf("----", StringComparison.Ordinal));
        }

        /// <summary>
        /// File names only, sorted, so results do not depend on the order the folder lists them.
        /// </summary>
        public string[] Files(string pattern) => Directory.GetFiles(Data, pattern).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        /// <summary>
        /// Touches that fill and save the add-sender form and wait for its row; the defaults match
        /// the credentials DocumentServer accepts by default.
        /// </summary>
        public static string AddSender(string url, string name = "本社", string user = "u1", string password = "p1", string volume = "12345") =>
            $"tap 追加\ntype 送信先名 = {name}\ntype URL = {url}\ntype ユーザーID = {user}\ntype パスワード = {password}\ntype ボリューム番号 = {volume}\ntap 保存\nwait row {name}\n";
    }

    /// <summary>The document server stand-in on a free port of 127.0.0.1.</summary>
    sealed class DocumentServer : IDisposable
    {
        readonly Process server;
        /// <summary>
        /// Appended from the output event on another thread, so every read and write locks it.
        /// </summary>
        readonly StringBuilder log = new StringBuilder();

        public DocumentServer(string user = "u1", string password = "p1", string volume = "12345")
        {
            Port = FreePort();
            // The folder eb given here is the one Url names.
            server = Phone.Start(Phone.Program("Server"), "--port", Port.ToString(), "--folder", "eb", "--user", user, "--password", password, "--volume", volume);
            server.OutputDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            // Retries the connection every 100 ms; after the hundredth failure the filter stops
            // matching and the SocketException leaves the constructor, about ten seconds in.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) break;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        /// <summary>
        /// Binding to port 0 lets the system choose an unused loopback port; the listener is
        /// stopped again so the caller can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string Url => $"http://127.0.0.1:{Port}/eb/a_CM.html";

        /// <summary>What the server registered, a line each.</summary>
        public string Log { get { lock (log) return log.ToString(); } }

        /// <summary>
        /// Kill ends the server at once; it gets no chance to stop on its own.
        /// </summary>
        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }
    }

    static class Pictures
    {
        /// <summary>A white JPEG with a red top-left quarter, and an EXIF orientation when not 0.</summary>
        public static string Jpeg(string folder, string name, int width, int height, int orientation = 0)
        {
            byte[] jpeg;
            using (var bitmap = new SKBitmap(width, height))
            {
                using (var canvas = new SKCanvas(bitmap))
                using (var red = new SKPaint { Color = SKColors.Red })
                {
                    canvas.Clear(SKColors.White);
                    // The red rectangle fills the top-left quarter, e.g. 2000x1500 of 4000x3000,
                    // so where red lands shows how a picture was turned.
                    canvas.DrawRect(0, 0, width / 2, height / 2, red);
                }
                jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            }
            if (orientation != 0)
            {
                // APP1 "Exif": a big-endian TIFF whose first IFD holds one entry, Orientation (SHORT).
                byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, 0x4D, 0x4D, 0, 0x2A, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0 };
                // Spliced in right after the first two bytes, the JPEG's start marker, so it is
                // the first segment a reader meets.
                jpeg = jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray();
            }
            string file = Path.Combine(folder, name);
            File.WriteAllBytes(file, jpeg);
            return file;
        }

        public static string Qr(string folder, string name, string text)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 400, Margin = 2 } };
            var pixels = writer.Write(text);
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                // The bytes are copied as they are into a BGRA bitmap of the same width and
                // height, which holds only if the writer gives four bytes a pixel in that order.
                Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                string file = Path.Combine(folder, name);
                File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
                return file;
            }
        }

        public static string Size(string file)
        {
            using (var codec = SKCodec.Create(file))
            {
                // Reads the stored size from the header, without applying any EXIF orientation.
                return codec.Info.Width + "x" + codec.Info.Height;
            }
        }

        /// <summary>The colour at a fraction of the picture's width and height.</summary>
        public static SKColor At(string file, double x, double y)
        {
            using (var bitmap = SKBitmap.Decode(file))
            {
                // Fractions are truncated to pixels, e.g. 0.9 of 1238 is column 1114; a fraction
                // of 1 would fall outside the picture.
                return bitmap.GetPixel((int)(bitmap.Width * x), (int)(bitmap.Height * y));
            }
        }
    }
}
