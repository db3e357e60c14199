/*
 * Starts the Avalonia desktop app and, if an exception escapes the app's lifetime, appends it to a
 * crash log under the user's local application data folder. It also offers a topmost alert box
 * whose Exit button ends the process. The plain data classes describe each product kind: canvas,
 * frame, glassless, multi-opening and mount. The static Variables class holds process-wide state
 * that any window can read or change: the signed-in user's details, one list per product kind,
 * window references, unit and size limits, a thumbnail cache and price tables.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace ZalraFen
{
    class Program
    {
        /// <summary>
        /// Avalonia apps on Windows start Main on a single-threaded apartment thread, which
        /// COM-based features such as the clipboard and drag-and-drop need.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Only exceptions that propagate out of the desktop lifetime reach this catch; the
            // process then ends after the log is written, without showing anything to the user.
            try
            {
                // StartWithClassicDesktopLifetime blocks until the app shuts down, so everything
                // the UI does runs inside this call.
                BuildAvaloniaApp()
                    .StartWithClassicDesktopLifetime(args);
            }
            catch (Exception ex)
            {
                if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place")))
                {
                    // Directory.CreateDirectory does nothing if the folder already exists.
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place"));
                }
                // Each entry starts with a newline and the local time, followed by the message,
                // the stack trace and the inner exception; a null inner exception concatenates as
                // an empty string.
                File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place", "crash.txt"), "\n" + DateTime.Now.ToString() + " - Message: " + ex.Message + " - Stacktrace: " + ex.StackTrace + " - Inner: " + ex.InnerException);
            }
        }
        
        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();

        /// <summary>
        /// Because this is async void, callers cannot await it. It returns to the caller at the
        /// first await, while the box stays open.
        /// </summary>
        public static async void doMessage(string message)
        {
            // The box has a single custom button named "Exit" and prefixes the text with "App
            // Error: ". It stays on top, centred, and is sized to its content within 500 by 800.
            var messageBoxCustomWindow = MessageBoxManager.GetMessageBoxCustom(new MessageBoxCustomParams
            {
                ButtonDefinitions = new List<ButtonDefinition>
                {
                    new ButtonDefinition { Name = "Exit" },
                },
                ContentTitle = "Alert",
                ContentMessage = "App Error: " + message,
                Icon = Icon.Warning,
                WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                CanResize = false,
                MaxWidth = 500,
                MaxHeight = 800,
                SizeToContent = Avalonia.Controls.SizeToContent.WidthAndHeight,
                ShowInCenter = true,
                Topmost = true
            });
            // The message is also written to standard output, appended directly after the fixed
            // text with no separator.
            Console.WriteLine("Output errors here" + message);
            // ShowAsync completes with the name of the clicked button, so the comparison below
            // matches the ButtonDefinition name.
            var result = await messageBoxCustomWindow.ShowAsync();
            // Only a result of "Exit" ends the process; any other result, such as closing the
            // window another way, leaves the app running.
            if (result == "Exit")
            {
                Environment.Exit(0);
            }
        }
    }

    /// <summary>
    /// Sizes are held as decimal, while Zoom and OffsetX/OffsetY are double. The three MagickColor
    /// values use ImageMagick's colour type, not Avalonia's.
    /// </summary>
    public class PPCanvas
    {
        public Bitmap FinalImage { get; set; }
        public int Key { get; set; }
        public string Location { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public int Depth { get; set; }
        public int WrapType { get; set; }
        public int MouldingIndex { get; set; }
        public Boolean Sample { get; set; }
        public double Zoom { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public ImageMagick.MagickColor TopColour { get; set; }
        public ImageMagick.MagickColor BottomColour { get; set; }
        public ImageMagick.MagickColor MainColour { get; set; }
        public int onlineId { get; set; }
        public int uploaded { get; set; }
    }

    /// <summary>
    /// Has the same image, view and upload fields as PPCanvas, but replaces wrap and colour data
    /// with mat, glass and floating settings.
    /// </summary>
    public class PPFrame
    {
        public Bitmap FinalImage { get; set; }
        public int Key { get; set; }
        public string Location { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal MatWidth { get; set; }
        public int MouldingIndex { get; set; }
        public int MatColourIndex { get; set; }
        public int GlassType { get; set; }
        public Boolean Floating { get; set; }
        public Boolean Sample { get; set; }
        public double Zoom { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public int onlineId { get; set; }
        public int uploaded { get; set; }
    }

    /// <summary>
    /// A Borderwidth and BorderColourIndex take the place of the frame's mat fields, and PrintType
    /// and WireType the place of its glass settings.
    /// </summary>
    public class PPGlassless
    {
        public Bitmap FinalImage { get; set; }
        public int Key { get; set; }
        public string Location { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal Borderwidth { get; set; }
        public int MouldingIndex { get; set; }
        public int BorderColourIndex { get; set; }
        public int PrintType { get; set; }
        public int WireType { get; set; }
        public Boolean Sample { get; set; }
        public double Zoom { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public int onlineId { get; set; }
        public int uploaded { get; set; }
    }

    /// <summary>
    /// Positions each opening inside a PPMulti through XPos/YPos, with its own Zoom and offsets, so
    /// each opening is cropped separately.
    /// </summary>
    public class PPMultiOpening
    {
        public int Key { get; set; }
        public string Location { get; set; }
        public decimal XPos { get; set; }
        public decimal YPos { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public double Zoom { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public int onlineId { get; set; }
    }

    /// <summary>
    /// Carries both Key and SqlKey. It has no image Location of its own; image locations live on
    /// each element of Openings, which is null until assigned.
    /// </summary>
    public class PPMulti
    {
        public Bitmap FinalImage { get; set; }
        public int Key { get; set; }
        public int SqlKey { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal MatWidth { get; set; }
        public int MouldingIndex { get; set; }
        public int MatColourIndex { get; set; }
        public int GlassType { get; set; }
        public Boolean Floating { get; set; }
        public Boolean Sample { get; set; }
        public PPMultiOpening[] Openings { get; set; }
        public int onlineId { get; set; }
        public int uploaded { get; set; }
    }

    /// <summary>
    /// Used for three lists in Variables: MountList, BoxList and AccessoryList. The images list is
    /// null until assigned.
    /// </summary>
    public class PPMount
    {
        public int Key { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal OpeningWidth { get; set; }
        public decimal OpeningHeight { get; set; }
        public int MatColourIndex { get; set; }
        public int PrintType { get; set; }
        public int AssemblyType { get; set; }
        public int MountType { get; set; }
        public List<PPMountImage> images { get; set; }
        public int onlineId { get; set; }
        public int uploaded { get; set; }
    }

    /// <summary>
    /// Stores raw image bytes rather than a Bitmap, unlike the other product classes.
    /// </summary>
    public class PPMountImage
    {
        public byte[] ImageData { get; set; }
        public int Key { get; set; }
        public string Location { get; set; }
    }

    /// <summary>
    /// mouldingWidth is a double, and the image is kept as raw bytes in mouldingData.
    /// </summary>
    public class Moulding
    {
        public int mouldingCategory { get; set; }
        public string mouldingName { get; set; }
        public int mouldingTypeId { get; set; }
        public double mouldingWidth { get; set; }
        public byte[] mouldingData { get; set; }
    }

    /// <summary>
    /// Every member is static, so all windows share one copy for the life of the process.
    /// </summary>
    public class Variables
    {
        public static string configFile = "";
        /// <summary>
        /// UserId and onlineOrderId start at -1 rather than 0, while the string fields start empty.
        /// </summary>
        public static int UserId = -1;
        public static string UserEmail = "";
        public static string UserPassword = "";
        public static string UserSalt = "";
        public static string Last4 = "";
        public static string UserBusiness = "";
        public static string UserPhone = "";
        public static string AddressLine1 = "";
        public static string AddressLine2 = "";
        public static string AddressSuburb = "";
        public static string AddressState = "";
        public static string AddressPostcode = "";
        public static int onlineOrderId = -1;
        public static string CCTransactionId = "";

        /// <summary>
        /// Each list starts empty rather than null, so code can enumerate or add to it before any
        /// data is loaded.
        /// </summary>
        public static List<PPCanvas> CanvasList = new List<PPCanvas>();
        public static List<PPFrame> FrameList = new List<PPFrame>();
        public static List<PPGlassless> GlasslessList = new List<PPGlassless>();
        public static List<PPMulti> MultiList = new List<PPMulti>();
        public static List<PPMount> MountList = new List<PPMount>();
        public static List<PPMount> BoxList = new List<PPMount>();
        public static List<PPMount> AccessoryList = new List<PPMount>();
        /// <summary>
        /// These window references are null until assigned elsewhere.
        /// </summary>
        public static MainWindow MainWindow;
        public static ProductEdit.ProductEditor ProductEdit;
        public static Login.Login Login;
        public static ProductAdd.ProductAdder ProductAdd;
        public static ShoppingCart.ShoppingCart ShoppingCart;
        /// <summary>
        /// Starts as an empty array, so reading Length before mouldings are loaded gives 0 instead
        /// of throwing.
        /// </summary>
        public static Moulding[] MouldingList = Array.Empty<Moulding>();
        public static Avalonia.Styling.ThemeVariant CurrentTheme;
        //1 inch = 2.54cm
        public static Boolean InInches = false;
        /// <summary>
        /// Defaults to false, so the app starts in its online mode.
        /// </summary>
        public static Boolean OFFLINE = false;

        /// <summary>
        /// The two DPI minimums differ: frames need 240, canvases only 150.
        /// </summary>
        public static double minimumCanvasDpi = 150; //dpi
        public static double minimumFrameDpi = 240; //dpi
        public static int thumbnailSize = 1000; //px
        /// <summary>
        /// All sizes here are in centimetres; for example 152.4 × 101.6 cm is 60 × 40 in. This
        /// matches maximumFrameWidth and maximumFrameHeight.
        /// </summary>
        public static Avalonia.Size GlassSize = new Avalonia.Size(152.4, 101.6);
        /// <summary>
        /// 5.08 cm is 2 in.
        /// </summary>
        public static double multiFrameMatWidthForPrice = 5.08;
        public static double minimumCanvasSize = 20.32; //cm, 8in
        public static double minimumFrameSize = 10.16; //cm, 4in
        public static double minimumGlasslessSize = 10.16; //cm, 4in
        public static double maximumCanvasWidth = 203.2; //cm, 80in
        public static double maximumCanvasHeight = 152.4; //cm, 60in
        public static double maximumFrameWidth = 152.4; //cm, 60in
        public static double maximumFrameHeight = 101.6; //cm, 40in
        /// <summary>
        /// Unlike its neighbours, this value is a whole number of centimetres with no inch
        /// equivalent; 2 cm is about 0.79 in.
        /// </summary>
        public static double minimumMatWidth = 2; //cm
        public static double maximumGlasslessWidth = 203.2; //cm, 80in
        public static double maximumGlasslessHeight = 101.6; //cm, 40in
        /// <summary>
        /// Holds a System.Configuration Configuration object; it is null until assigned.
        /// </summary>
        public static Configuration _config;

        /// <summary>
        /// A two-level lookup: a string key, then an int key. The indexer throws
        /// KeyNotFoundException on a missing key, so an inner dictionary must exist before a Bitmap
        /// can be stored under it.
        /// </summary>
        public static Dictionary<string, Dictionary<int, Bitmap>> thumbCache = new Dictionary<string, Dictionary<int, Bitmap>>();

        /// <summary>
        /// The price classes are plain property bags that allPrices groups together.
        /// </summary>
        public class mountPrice
        {
            public double one { get; set; }
            public double twentyfive { get; set; }
            public double onehundred { get; set; }
        }

        public class framePrice
        {
            public double mouldingS { get; set; }
            public double mouldingP { get; set; }
            public double floating { get; set; }
            public double glassS { get; set; }
            public double glassP { get; set; }
            public double glassN { get; set; }
            public double mattW { get; set; }
            public double mattB { get; set; }
            public double mattI { get; set; }
            public double foam { get; set; }
            public double misc { get; set; }
        }

        public class framedCanvasPrice
        {
            public double mouldingS { get; set; }
            public double mouldingP { get; set; }
        }

        public class glasslessPrice
        {
            public double mouldingS { get; set; }
            public double mouldingP { get; set; }
            public double foam { get; set; }
            public double misc { get; set; }
            public double laminate { get; set; }
            public double canvas { get; set; }
        }

        /// <summary>
        /// Each entry pairs a size string with four double bounds.
        /// </summary>
        public class canvasPriceSizes
        {
            public String size { get; set; }
            public double smallest { get; set; }
            public double largest { get; set; }
            public double lowend { get; set; }
            public double highend { get; set; }
        }

        /// <summary>
        /// Null until assigned, and separate from allPrices.canvas, which holds the same element
        /// type.
        /// </summary>
        public static canvasPriceSizes[] canvasPrices;
        public class prices
        {
            public mountPrice mount { get; set; }
            public framePrice frame { get; set; }

            public framedCanvasPrice framedCanvas { get; set; }
            public glasslessPrice glassless { get; set; }
            public canvasPriceSizes[] canvas { get; set; }
        }
        /// <summary>
        /// Null until assigned, so reading allPrices.frame or any other member before that throws
        /// NullReferenceException.
        /// </summary>
        public static prices allPrices;
    }
}
