/*
 * Static helpers for a WPF instrument-configuration application: themed message boxes run on the
 * UI dispatcher, and formatting of sizes, versions and times. They also cover resource-string
 * lookup, culture setup, building an Instrument from a Modbus identity, packing an IPv4 address
 * into two 16-bit values, image letterboxing, hardware-code classification, DataContract XML
 * round-tripping and DPI-aware window placement. Most methods stand alone, but the error,
 * exception, PDF and restart helpers all end in ShowMessage, and ChannelsNumberFromCode builds on
 * TypeFromCode. Several helpers read the ApplicationModel singleton or the default thread culture,
 * so those must be set up before the helpers are called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using LiveCharts.Defaults;
using File = System.IO.File;
using Image = System.Drawing.Image;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Rectangle = System.Drawing.Rectangle;

namespace InstrumentManager.Helpers
{
    public static class IMUtilities
    {
        // Normalize Path
        public static string NormalizePath(string path)
        {
            return
                Path.GetFullPath(new Uri(path).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();;
        }

        // Show message
        // If no btn2 is given, Ok button will be used
        public static MessageBoxResult ShowMessage(string msg, string title = "",
            string btn1 = null, string btn2 = null, string btn3 = null, MessageBoxImage image = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxResult onCancel = MessageBoxResult.None)
        {
            MessageBoxResult result = MessageBoxResult.None;

            // The labels given pick the button set: only btn1 gives OK, btn2 gives Yes/No, and
            // btn2 plus btn3 gives Yes/No/Cancel; a btn3 without btn2 is ignored.
            MessageBoxButton buttons = MessageBoxButton.OK;
            if (!string.IsNullOrEmpty(btn2))
            {
                buttons = MessageBoxButton.YesNo;
                if (!string.IsNullOrEmpty(btn3))
                    buttons = MessageBoxButton.YesNoCancel;
            }

            // With no explicit default, Yes is the default when there are two or more buttons,
            // otherwise OK; result is preset to it so a failed Show still returns that default.
            if (defaultResult == MessageBoxResult.None)
                defaultResult = string.IsNullOrEmpty(btn2) ? MessageBoxResult.OK : MessageBoxResult.Yes;
            result = defaultResult;

            // Invoke the method in correct thread and wait for the result
            Application.Current.Dispatcher
                .Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // One style carries both the label texts and the theme brushes, so the same
                    // style serves OK, Yes/No and Yes/No/Cancel boxes; a missing brush resource
                    // yields a null setter value.
                    Style okStyle = new Style();
                    okStyle.Setters.Add(new Setter(MessageBox.ButtonRegionBackgroundProperty, Application.Current.TryFindResource("ContrastBrush") as SolidColorBrush));
                    okStyle.Setters.Add(new Setter(MessageBox.OkButtonContentProperty,
                        btn1 ?? Messages.Ok));
                    okStyle.Setters.Add(new Setter(Control.ForegroundProperty,
                        Application.Current.TryFindResource("HighlightForeground") as SolidColorBrush));
                    okStyle.Setters.Add(new Setter(Control.BackgroundProperty,
                        Application.Current.TryFindResource("HighlightBrush") as SolidColorBrush));

                    okStyle.Setters.Add(new Setter(MessageBox.YesButtonContentProperty,
                        btn1 ?? Messages.Yes));
                    okStyle.Setters.Add(new Setter(MessageBox.NoButtonContentProperty,
                        btn2 ?? Messages.No));
                    okStyle.Setters.Add(new Setter(MessageBox.CancelButtonContentProperty,
                        btn3 ?? Messages.Cancel));

                    // The Owner must be set, because <ResourceDictionary> object that contains the style (MergedDictionaries);
                    // can be null while Wpf.Toolkit.MessageBox class loads, so style cannot be applied at run-time (but at build-time).
                    // If that is the case, then no cancel button will be seen as it is not defined.

                    try
                    {
                        // OrderByDescending on IsActive puts the active window first, falling back
                        // to the first open window, or null when none is open.
                        var win = Application.Current.Windows.OfType<Window>().OrderByDescending(w => w.IsActive)
                            .FirstOrDefault();
                        result = MessageBox.Show(win, msg, title, buttons, image, defaultResult, okStyle);
                        // A dialog cancelled or closed without a button reports onCancel, when one is given.
                        if (onCancel != MessageBoxResult.None && (result == MessageBoxResult.Cancel || result == MessageBoxResult.None))
                            result = onCancel;
                    }
                    catch (Exception e)
                    {
                      // On failure result keeps the default or the value from Show, and the
                      // exception goes to the application handler instead of reaching the caller.
                      App.HandleException(e);
                    }

                }));

            return result;
        }

        public static MessageBoxResult ShowMessageError(string msg)
        {
            // Single OK button with the error icon and the Warnings.E title.
            return ShowMessage(msg, Warnings.E, Messages.Ok, null, null, MessageBoxImage.Error);
        }

        public static MessageBoxResult ShowMessageException(Exception ex, string details = null)
        {
            // Body is details (or Warnings.E), a blank line, the exception message, a blank line
            // and the inner message, which is empty when there is no inner exception.
            return ShowMessageError((String.IsNullOrEmpty(details) ? Warnings.E : details) + Environment.NewLine +
                                    Environment.NewLine +
                                    ex.Message + Environment.NewLine + Environment.NewLine + ex.InnerException?.Message);
        }

        // Convert bytes into a human readable string
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BytesToReadable(long bytes)
        {
            // Units step by powers of 1000, not 1024, and "#.##" keeps up to two decimals, e.g.
            // 1536 gives "1.54 Kb" and 2500000 gives "2.5 Mb".
            if (bytes < 1000)
                return String.Format("{0:#.##} bytes", bytes);
            if (bytes < 1000000)
                return String.Format("{0:#.##} Kb", (decimal)(bytes / 1e3));
            if (bytes < 1000000000)
                return String.Format("{0:#.##} Mb", (decimal)(bytes / 1e6));

            return String.Format("{0:#.##} Gb", (decimal)(bytes / 1e9));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string VersionToString(Version v)
        {
            return $"{v.Major}.{v.Minor}.{v.Build}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Version StringToVersion(string s)
        {
            // The last two characters become the build and the two before them the minor; the
            // second Insert uses the original length, which still points before the first
            // insertion. Example: "10203" becomes "102.003", then "1.002.003", which parses as
            // 1.2.3. Strings of four characters or fewer, or any result that fails to parse,
            // return null.
            if (s.Length > 4)
            {
                if (Version.TryParse(s.Insert(s.Length - 2, ".0").Insert(s.Length - 4, ".0"), out var version))
                    return version;
            }

            return null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMinutes(TimeSpan ts)
        {
            // Minutes are total minutes, not wrapped at an hour, e.g. 1 h 5 min 7 s gives "65:07".
            return $"{(int)ts.TotalMinutes:00}:{ts.Seconds:00}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSeconds(TimeSpan ts)
        {
            // Milliseconds can need three digits, e.g. 2.345 s gives "02:345" and 2.005 s gives
            // "02:05".
            return $"{(int)ts.TotalSeconds:00}:{ts.Milliseconds:00}";
        }


        /// <summary>
        /// Interpolates or extrapolates along the line through the two points, e.g. (0,0) and
        /// (10,20) at x = 2.5 give 5; a vertical line has no single y, so NaN is returned.
        /// </summary>
        public static double GetYInLine(ObservablePoint point0, ObservablePoint point1, double x)
        {
            if (point0.X == point1.X)
                return double.NaN;

            return ((x - point0.X) * (point1.Y - point0.Y)) / (point1.X - point0.X) + point0.Y;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ResxOrDefault(string key, Type resources)
        {
            if (key == null)
                return string.Empty;

            // A ResourceManager is built on every call from the given resources type; a missing or
            // empty entry returns the key itself.
            ResourceManager rm = new ResourceManager(resources);
            return !string.IsNullOrEmpty(rm.GetString(key))
                ? rm.GetString(key)
                : key;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ResxOrValue(string key, string value, Type resources)
        {
            if (key == null)
                return string.Empty;

            // Same lookup as ResxOrDefault, but the fallback is the supplied value; a null key
            // still gives an empty string even when a value is given.
            ResourceManager rm = new ResourceManager(resources);
            return !string.IsNullOrEmpty(rm.GetString(key))
                ? rm.GetString(key)
                : value;
        }

        #region Culture

        public static void SetGlobalCulture(CultureInfo culture)
        {
            // For wpf thread
            CultureInfo.DefaultThreadCurrentCulture = culture;
            // The defaults apply to threads that have not set their own culture, and
            // GetManualPdfPath reads DefaultThreadCurrentCulture, so this must run before it.
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            // For current thread
            Thread.CurrentThread.CurrentCulture = culture;
            // The calling thread may already have its own culture, so it is set explicitly as
            // well.
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        #endregion Culture

        #region Instrument

        public static Instrument GetInstrumentFromIdentity(ModbusIdentity ide)
        {
            // Searches the instrument list loaded in the application model.
            return GetInstrumentFromIdentity(ApplicationModel.Instance.InstrumentList, ide);
        }

        public static Instrument GetInstrumentFromIdentity(List<Instrument> instrumentsList, ModbusIdentity ide, SerialPort port = null)
        {
            // The first entry whose name matches and whose inclusive firmware range contains the
            // identity's version wins, so list order decides overlaps; it is cloned so the shared
            // template is not changed.
            Instrument instrument = instrumentsList.FirstOrDefault(p =>
                    p.Name == ide.InstrumentName && p.FirmwareFrom <= ide.FirmwareVersion && p.FirmwareTo >= ide.FirmwareVersion)
                ?.Clone();
            if (instrument == null)
                return null;
            // Becomes null when the identity's hardware code is not among the instrument's codes.
            instrument.SelectedHwCode = instrument.HwCodes.FirstOrDefault(p => p.Code == ide.HwCode); // setpoints and channels must get values
            instrument.Identity = ide;
            instrument.SerialNumber = ide.CompleteSerialNumber;
            instrument.SelectedFwVersion = ide.FirmwareVersion;
            instrument.SelectedApproval = ide.Approval;
            instrument.SelectedProgram = ide.ActiveProgram;
            // A given port is reused; otherwise one is created for the identity's port name, and
            // either way the baud rate is overwritten with the identity's.
            instrument.Serialport = port ?? SerialPortFactory.CreateSerialPort(ide.PortName);
            instrument.Serialport.BaudRate = ide.BaudRate;

            return instrument;
        }

        // Convert ABCD(uint) into an IP address
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string AbcdToIp(UInt16 ba, UInt16 dc)
        {
            byte b = (byte)ba;
            byte a = (byte)(ba >> 8);
            byte d = (byte)dc;
            byte c = (byte)(dc >> 8);
            return $"{b}.{a}.{d}.{c}";
        }

        // Convert an IP address into ABCD(uint)
        public static void IpToAbcd(string ipString, out int ba, out int dc)
        {
            ba = 0;
            dc = 0;

            if (ValidateIPv4(ipString))
            {
                byte[] ipbytes = ipString.Split('.').Select(p => byte.Parse(p)).ToArray();
                ba = ipbytes[0] + ipbytes[1] * 256;
                dc = ipbytes[2] + ipbytes[3] * 256;
            }
        }

        // Validate IpV4 string
        public static bool ValidateIPv4(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            return splitValues.All(r => byte.TryParse(r, out byte tempForParsing));
        }

        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            int nI = image.Width, nJ = image.Height;

            int nL = 0, nH = 0;
            float nRate = 0f;

            short XX = 0, YY = 0;

            // Letterboxing keeps the aspect ratio by using the smaller of the two scale ratios, so
            // the whole image fits.
            nRate = (float)width / (float)nI;

            float fTempRate = (float)height / (float)nJ;
            if (fTempRate < nRate)
                nRate = fTempRate;

            nL = (int)(nI * nRate);
            nH = (int)(nJ * nRate);
            // The scaled image is centered, e.g. 400x200 into 100x100 gives scale 0.25, a 100x50
            // image at (0, 25); offsets must fit in Int16 or Convert throws.
            YY = Convert.ToInt16(((height - nJ * nRate) / 2));
            XX = Convert.ToInt16(((width - nI * nRate) / 2));


            Bitmap nBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            nBitmap.MakeTransparent();
            // The source DPI is copied so the new bitmap keeps the same physical-size metadata.
            nBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            var graphics = Graphics.FromImage(nBitmap);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(image, new Rectangle(XX, YY, nL, nH),
                new Rectangle(0, 0, nI, nJ), GraphicsUnit.Pixel);
            // Only the Graphics object is released here; the caller owns and disposes the returned
            // bitmap.
            graphics.Dispose();

            return (nBitmap);
        }

        #region Hwcode

        // From HwCode to Type
        public static HwType TypeFromCode(int hwCode)
        {
            // Ranges are inclusive and any code outside them, including gaps such as 211-224 or
            // 615-619, falls through to Tlb; e.g. 625 is Multichannel, 705 is LCB and 100 is Tlb.
            switch (hwCode)
            {
                case int i when i >= 600 && i <= 614:
                    return HwType.Multichannel;
                case int i when i >= 620 && i <= 633:
                    return HwType.Multichannel;
                case int i when i >= 660 && i <= 661:
                    return HwType.Multichannel;
                case int i when i >= 201 && i <= 210:
                    return HwType.Wxxx;
                case int i when i >= 225 && i <= 247:
                    return HwType.Wxxx;
                case int i when i >= 401 && i <= 410:
                    return HwType.Wxxx;
                case int i when i >= 425 && i <= 510:
                    return HwType.Wxxx;
                case int i when i >= 525 && i <= 539:
                    return HwType.Wxxx;
                case int i when i >= 700 && i <= 713:
                    return HwType.LCB;
                case int i when i >= 720 && i <= 721:
                    return HwType.Wxxx;
                default:
                    return HwType.Tlb;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ChannelsNumberFromCode(int hwCode, Instrument instrument = null)
        {
            // Codes 620-633 always have 4 channels; other multichannel codes read the
            // SelectedChNumber parameter, where 1 gives 16 and any other value, or a missing
            // parameter, gives 8. Every non-multichannel type has one channel.
            if (TypeFromCode(hwCode) == HwType.Multichannel)
            {
                if (hwCode >= 620 && hwCode <= 633)
                    return 4;
                Parameter parameter = ParameterHelper.GetParameter(ParameterHelper.GetParameterListFromInstrument(instrument),
                        "SelectedChNumber");
                if (parameter?.CurrentValue == 1)
                    return 16;
                return 8;
            }

            return 1;
        }

        // From HwCode to presence of inputs and outputs
        public static bool AnyInOutFromCode(int hwCode)
        {
            // Only codes 660 and 661 report no inputs or outputs.
            return hwCode != 660 && hwCode != 661;
        }

        // From HwCode to availability of custom setpoints
        public static bool HasCustomSetpoints(int hwCode)
        {
            return hwCode >= 201 && hwCode <= 210;
        }

        #endregion Hwcode

        #endregion Instrument

        #region Utilities

        public static string Serialize(object obj)
        {
            // The stream is rewound before reading, otherwise ReadToEnd would start at the end and
            // return nothing; the runtime type is used, so a derived object serializes as itself.
            using (var memoryStream = new MemoryStream())
            using (StreamReader reader = new StreamReader(memoryStream))
            {
                new DataContractSerializer(obj.GetType()).WriteObject(memoryStream, obj);
                memoryStream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Any failure, such as malformed XML or the wrong target type, returns null, so callers
        /// cannot tell a bad input from an empty result.
        /// </summary>
        public static object Deserialize(string xml, Type toType)
        {
            try
            {
                using (Stream stream = new MemoryStream())
                {
                    byte[] data = Encoding.UTF8.GetBytes(xml);
                    stream.Write(data, 0, data.Length);
                    stream.Position = 0;
                    DataContractSerializer deserializer = new DataContractSerializer(toType);
                    return deserializer.ReadObject(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetParameterVerbose(Parameter parameter)
        {
            // The localized name comes from the Parameters resources, with the parameter's Comment
            // as the fallback.
            string name = ResxOrValue(parameter.Name, parameter.Comment, typeof(Parameters));

            // OpenedInstrument is only read for SelectedApproval, and must be set then.
            return parameter.Name == "SelectedApproval" && ApplicationModel.Instance.OpenedInstrument.SelectedIsLegal
                ? "Legal"
                : name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetManualPdfPath()
        {
            // The file name uses the two-letter language of the default thread culture, e.g.
            // "it_Manual.pdf"; that culture is null until SetGlobalCulture runs.
            string pdfPath = Path.Combine(Constants.Paths.Docs, CultureInfo.DefaultThreadCurrentCulture.TwoLetterISOLanguageName + "_Manual.pdf");
            if (!File.Exists(pdfPath))
            {
                // If the manual is unavailable in the user preferred language
                // then search mini and retry.
                pdfPath = Path.Combine(Constants.Paths.Docs, "Mini_Manual.pdf");
                return !File.Exists(pdfPath) ? null : pdfPath;
            }

            return pdfPath;
        }

        public static void ShowPdf(string pdf)
        {
            try
            {
                // On some user computer throws exception if no
                // app available to open .pdf

                if (!string.IsNullOrEmpty(pdf))
                    Process.Start(pdf);
            }
            catch (Exception e)
            {
                // A null or empty path, such as GetManualPdfPath's null result, simply opens
                // nothing.
                IMUtilities.ShowMessageException(e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetExceptionCaller(Exception ex)
        {
            // Frame 0 of an exception's trace is the method that threw it; an exception that was
            // never thrown has no frames and yields ". : ".
            StackTrace trace = new StackTrace(ex);
            MethodBase method = trace.GetFrame(0)?.GetMethod();
            return $"{method?.DeclaringType?.FullName}.{method?.ReflectedType?.Name} : {(method == null ? string.Empty : method.Name)}";
        }

        public static void AskAndRestart()
        {
            // Two labels make a Yes/No box, so Yes means restart now; the new process is started
            // from the main assembly before this one shuts down.
            if (IMUtilities.ShowMessage(Warnings.I022, Warnings.I015,
                    Messages.RestartNow, Messages.RestartLater) == MessageBoxResult.Yes)
            {
                Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
        }

        public static bool DoubleEquals(double first, double second)
        {
            // Compares values rounded to whole numbers with the default to-even rounding, so 2.4
            // and 2.5 are equal (both 2) but 3.5 becomes 4; CompareTo also treats NaN as equal to
            // NaN.
            return Math.Round(first).CompareTo(Math.Round(second)) == 0;
        }

        public static bool DoubleEquals(double first, double second, int decimals)
        {
            // decimals must be 0 to 15; e.g. 1.234 and 1.2349 at 2 decimals both round to 1.23.
            return Math.Round(first, decimals).CompareTo(Math.Round(second, decimals)) == 0;
        }

        #endregion Utilities

        #region Window

        public static void CenterWindowOnScreen(Window win, double newWidth, double newHeight)
        {
            var interopHelper = new WindowInteropHelper(win);
            var screen = System.Windows.Forms.Screen.FromHandle(interopHelper.Handle);

            // Calculate effect of screen DpI so that new width and height are relative to actual position on screen.
            // Using the TransformFromDevice property.
            var source = PresentationSource.FromVisual(win);
            // TransformFromDevice.M11 turns device pixels into WPF units (about 0.667 at 150%
            // scaling); with no presentation source yet, 1 is assumed.
            double screenDpiFactor = (source != null && source.CompositionTarget != null)
                ? source.CompositionTarget.TransformFromDevice.M11
                : 1;

            var wSize = screen.WorkingArea;
            var sWidth = (int)Math.Floor((wSize.Width * screenDpiFactor));
            var sHeight = (int)Math.Floor((wSize.Height * screenDpiFactor));

            // The working area excludes the taskbar; at 100% scaling a 1920-wide area and an
            // 800-wide window give Left = (1920 - 800) / 2 = 560 plus the area's left edge.
            win.Left = (((sWidth - newWidth * screenDpiFactor) / 2) + (wSize.Left * screenDpiFactor));
            win.Top = (((sHeight - newHeight * screenDpiFactor) / 2) + (wSize.Top * screenDpiFactor));
        }

        public static void RescaleWindowOnScreenAndCenter(Window win, double scaleX, double scaleY)
        {
            var interopHelper = new WindowInteropHelper(win);
            var screen = System.Windows.Forms.Screen.FromHandle(interopHelper.Handle);

            // Calculate effect of screen DpI so that new width and height are relative to actual position on screen.
            // Using the TransformFromDevice property.
            var source = PresentationSource.FromVisual(win);
            double screenDpiFactor = (source != null && source.CompositionTarget != null)
                ? source.CompositionTarget.TransformFromDevice.M11
                : 1;

            var wSize = screen.WorkingArea;
            var sWidth = (int)Math.Floor((wSize.Width * screenDpiFactor));
            var sHeight = (int)Math.Floor((wSize.Height * screenDpiFactor));

            // The size is a fraction of the working area, e.g. 0.5 by 0.5 of 1920x1040 at 100%
            // gives 960x520.
            double newWidth = sWidth * scaleX;
            double newHeight = sHeight * scaleY;
            win.Width = newWidth;
            win.Height = newHeight;

            // Width and Height are set first, then the same screen and DPI factor are used again
            // to center the window.
            CenterWindowOnScreen(win, newWidth, newHeight);
        }

        #endregion Window
    }
}
