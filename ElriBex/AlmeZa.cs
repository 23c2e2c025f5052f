using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Rectangle = System.Drawing.Rectangle;

namespace ElriBex
{
    public static class AlmeZa
    {
        /// <summary>
        /// These are the fallbacks used when a parameter segment is missing or empty.
        /// </summary>
        private static Color DEFAULTCOLOR = Colors.Black;
        private static CornerRadius DEFAULTCORNERRADIUS = new CornerRadius(0);
        private static Thickness DEFAULTTHICKNESS = new Thickness(0);

        /// <summary>
        /// Converts a Base64 string representing an image into a WPF Image Source.
        /// </summary>
        /// <param name="base64String">Base64 string representing an image.</param>
        /// <returns>WPF Image Source.</returns>
        public static ImageSource ConvertBase64StringToImageSource(string base64String)
        {
            byte[] imageBytes = null;

            // The decoded bytes are used only when the call returns a non-empty string. Otherwise
            // null is returned.
            string decodedResults = ZaltefenEncryption.DecodeFromBase64(base64String, out imageBytes);

            if (!string.IsNullOrEmpty(decodedResults))
            {
                return ConvertByteArrayToImageSource(imageBytes);
            }

            return null;
        }
        
        /// <summary>
        /// Converts a Boolean value to a Corner Radius object.
        /// </summary>
        /// <param name="value">Boolean value to convert to Corner Radius.</param>
        /// <param name="parameter">Semicolon delimited list of the Corner Radii to convert if value is true and false respectively.
        /// Corner Radii are also expected to be a list of doubles. Each consecutive number is used as a child of the Corner Radius in 
        /// (1) Top Left, (2) Top Right, (3) Bottom Right, (4) Bottom Left order.
        /// </param>
        /// <returns>Corner Radius corresponding to the provided Boolean value.</returns>
        public static CornerRadius ConvertBoolToCornerRadius(bool value, string parameter)
        {
            CornerRadius cornerRadius;
            //Set default values
            CornerRadius firstCornerRadius = DEFAULTCORNERRADIUS;
            CornerRadius secondCornerRadius = DEFAULTCORNERRADIUS;

            //Attempt to process the parameters, if they exist
            if (!string.IsNullOrEmpty(parameter))
            {
                string cornerRadii = parameter.ToString();

                if (!string.IsNullOrEmpty(cornerRadii))
                {
                    // Only the first two segments are used, the first when the value is true and
                    // the second when it is false. A missing or empty segment keeps
                    // DEFAULTCORNERRADIUS.
                    string[] cornerRadiusArray = cornerRadii.Split(';');

                    int numOfCornerRadii = cornerRadiusArray.Length;

                    //Set the first corner radius
                    if (numOfCornerRadii > 0 && !string.IsNullOrEmpty(cornerRadiusArray[0]))
                    {
                        firstCornerRadius = ConvertStringToCornerRadius(cornerRadiusArray[0], ',');
                    }

                    //Set the second corner radius
                    if (numOfCornerRadii > 1 && !string.IsNullOrEmpty(cornerRadiusArray[1]))
                    {
                        secondCornerRadius = ConvertStringToCornerRadius(cornerRadiusArray[1], ',');
                    }
                }
            }

            //Convert the value given the Corner Radii
            if (value)
            {
                cornerRadius = firstCornerRadius;
            }
            else
            {
                cornerRadius = secondCornerRadius;
            }

            return cornerRadius;
        }

        /// <summary>
        /// Converts a Boolean value to a Solid Color Brush object.
        /// </summary>
        /// <param name="value">Boolean value to convert to Solid Color Brush.</param>
        /// <param name="parameter">Semicolon delimited list of the colors to convert to if value is true and false respectively.</param>
        /// <returns>Solid Color Brush corresponding to the provided Boolean value.</returns>
        public static SolidColorBrush ConvertBoolToSolidColorBrush(bool value, string parameter)
        {
            SolidColorBrush solidColorBrush;
            //Set default values
            Color firstColor = DEFAULTCOLOR;
            Color secondColor = DEFAULTCOLOR;

            //Attempt to process the parameters, if they exist
            if (!string.IsNullOrEmpty(parameter))
            {
                string colorList = parameter.ToString();

                if (!string.IsNullOrEmpty(colorList))
                {
                    // For example, "Red;Blue" gives a red brush for true and a blue one for false.
                    // With only "Red", false gives DEFAULTCOLOR.
                    string[] colorArray = colorList.Split(';');

                    int numOfColors = colorArray.Length;

                    //Set the first color
                    if (numOfColors > 0 && !string.IsNullOrEmpty(colorArray[0]))
                    {
                        firstColor = ConvertColorNameStringToColor(colorArray[0]);
                    }

                    //Set the second color
                    if (numOfColors > 1 && !string.IsNullOrEmpty(colorArray[1]))
                    {
                        secondColor = ConvertColorNameStringToColor(colorArray[1]);
                    }
                }
            }

            //Convert the value given the colors
            if (value)
            {
                solidColorBrush = new SolidColorBrush(firstColor);
            }
            else
            {
                solidColorBrush = new SolidColorBrush(secondColor);
            }

            return solidColorBrush;
        }

        /// <summary>
        /// Converts a Boolean value to a Thickness object.
        /// </summary>
        /// <param name="value">Boolean value to convert to Thickness.</param>
        /// <param name="parameter">Semicolon delimited list of the Thickness' to convert if value is true and false respectively.
        /// Thicknesses are also expected to be a list of doubles. Each consecutive number is used as a child of the Thickness in 
        /// (1) Left, (2) Top, (3) Right, (4) Bottom order.
        /// </param>
        /// <returns>Thickness corresponding to the provided Boolean value.</returns>
        public static Thickness ConvertBoolToThickness(bool value, string parameter)
        {
            Thickness thickness = DEFAULTTHICKNESS;
            //Set default values
            Thickness firstThickness = DEFAULTTHICKNESS;
            Thickness secondThickness = DEFAULTTHICKNESS;

            //Attempt to process the parameters, if they exist
            if (!string.IsNullOrEmpty(parameter))
            {
                string thicknesses = parameter.ToString();

                if (!string.IsNullOrEmpty(thicknesses))
                {
                    // Only the first two segments are used. A missing or empty segment keeps
                    // DEFAULTTHICKNESS.
                    string[] thicknessArray = thicknesses.Split(';');

                    int numOfThicknesses = thicknessArray.Length;

                    //Set the first thickness
                    if(numOfThicknesses > 0 && !string.IsNullOrEmpty(thicknessArray[0]))
                    {
                        firstThickness = ConvertStringToThickness(thicknessArray[0], ',');
                    }

                    //Set the second thickness
                    if (numOfThicknesses > 1 && !string.IsNullOrEmpty(thicknessArray[1]))
                    {
                        secondThickness = ConvertStringToThickness(thicknessArray[1], ',');
                    }
                }
            }

            //Convert the value given the Thicknesses
            if (value)
            {
                thickness = firstThickness;
            }
            else
            {
                thickness = secondThickness;
            }            

            return thickness;
        }

        /// <summary>
        /// Converts a Byte Array into an Image Source.
        /// </summary>
        /// <param name="bytes">Byte Array.</param>
        /// <returns>WPF Image Source.</returns>
        public static ImageSource ConvertByteArrayToImageSource(byte[] bytes)
        {
            // The MemoryStream is not disposed, because it serves as the frame's source. A null
            // array throws from the MemoryStream constructor.
            return BitmapFrame.Create(new MemoryStream(bytes));
        }

        public static ImageSource ConvertByteArrayWithDimensionsToImageSource(byte[] bytes, int width, int height)
        {
            // Only a zero width or height is rejected here.
            if (bytes == null || width == 0 || height == 0)
            {
                return null;
            }

            double dpi = 96;

            // Bgr32 uses 4 bytes per pixel, so the stride is 4 * width and bytes must hold at
            // least width * height * 4. For example, 100x50 needs a stride of 400 and 20000 bytes.
            // A DPI of 96 keeps the pixel size equal to the size in device-independent units.
            WriteableBitmap wbmp = new WriteableBitmap(width, height, dpi, dpi, PixelFormats.Bgr32, null);

            wbmp.WritePixels(new Int32Rect(0, 0, width, height), bytes, 4 * width, 0);

            return wbmp;
        }

        /// <summary>
        /// Converts a Common Color Name to a Color object
        /// For a list of Colors, see: https://msdn.microsoft.com/en-us/library/system.drawing.color(v=vs.110).aspx
        /// </summary>
        /// <param name="colorName">Color in the form of a String.</param>
        /// <returns>Color object.</returns>
        public static Color ConvertColorNameStringToColor(string colorName)
        {
            // An unknown name gives a color with all ARGB channels zero, which is fully
            // transparent. It does not fall back to DEFAULTCOLOR.
            System.Drawing.Color color = System.Drawing.Color.FromName(colorName);
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Converts a Date Time Value to a Readable Time String.
        /// Format: (MM/DD/YYYY hh:mm:ss.ffff tt )
        /// </summary>
        /// <param name="dateTime">Date and time to convert to a string.</param>
        /// <returns>String representation of the converted date and time.</returns>
        public static string ConvertDateTimeToString(DateTime dateTime)
        {
            return ConvertDateTimeToString(dateTime, false, false, true);
        }

        /// <summary>
        /// Converts a Date Time Value to a Readable Time String.
        /// Format: (MM/DD/YYYY hh:mm:ss.ffff tt )
        /// </summary>
        /// <param name="dateTime">Date and time to convert to a string.</param>
        /// <param name="use24HourTime">Converts the time to a 24 hour time standard as opposed to 12 hour time standard.</param>
        /// <param name="includeMilliseconds">Includes Milliseconds in the time string.</param>
        /// <param name="includeAmPm">Includes AM and PM in the time string.</param>
        /// <returns>String representation of the converted date and time.</returns>
        public static string ConvertDateTimeToString(DateTime dateTime, bool use24HourTime, bool includeMilliseconds, 
            bool includeAmPm)
        {
            string dateTimeString = "MM/dd/yyyy ";

            if (use24HourTime)
            {
                dateTimeString += "HH:";
            }
            else
            {
                dateTimeString += "hh:";
            }

            if (includeMilliseconds)
            {
                dateTimeString += "mm:ss.fff";
            }
            else
            {
                dateTimeString += "mm:ss";
            }

            if (includeAmPm)
            {
                dateTimeString += " tt";
            }

            // InvariantCulture keeps "/" and ":" literal and AM/PM fixed, whatever the current
            // culture. "fff" gives three fractional digits. Without includeAmPm, 12-hour output is
            // ambiguous: 13:05:09 prints as "01:05:09".
            return dateTime.ToString(dateTimeString, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a Date Time Value to a Sortable Time String.
        /// Format: (YYYY-MM-DD HH:mm:ss.fffff)
        /// </summary>
        /// <param name="dateTime">Date and time to convert to a string.</param>
        /// <returns>String representation of the converted date and time.</returns>
        public static string ConvertDateTimeToSortableString(DateTime dateTime)
        {
            // Every field is fixed-width, so ordering the strings alphabetically matches
            // chronological order for four-digit years. The five fractional digits come from the
            // "fffff" format.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fffff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a Date Time Value to a Unix Time String.
        /// </summary>
        /// <param name="dateTime">Date and time to convert to a string.</param>
        /// <returns>String representation of the converted Unix time.</returns>
        public static string ConvertDateTimeToUnixTimeString(DateTime dateTime)
        {
            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ToUniversalTime treats an Unspecified kind as local time.
            TimeSpan diff = dateTime.ToUniversalTime() - origin;
            // The cast truncates toward zero, so fractional seconds are dropped in both directions
            // around 1970. For example, 90.9 seconds after the origin gives "90".
            long currentEpochTime = (long)diff.TotalSeconds;

            return currentEpochTime.ToString();
        }

        /// <summary>
        /// Converts a WinForms Icon Object to a WPF Image Source.
        /// </summary>
        /// <param name="icon">WinForms Icon Object.</param>
        /// <returns>WPF Image Source.</returns>
        public static ImageSource ConvertIconToImageSource(System.Drawing.Icon icon)
        {
            if (icon == null) return null;

            IntPtr hBitmap;
            using (System.Drawing.Bitmap bitmap = icon.ToBitmap())
            {
                // GetHbitmap creates a GDI object that this method owns. The Bitmap can be
                // disposed straight away because the handle is independent of it.
                hBitmap = bitmap.GetHbitmap(); //Get pointer to 32bpp HBITMAP
            }
            ImageSource wpfBitmap;
            try
            {
                wpfBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero,
                    Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The handle is freed in finally, so it is released even if the conversion throws.
                // The BitmapSource keeps its own copy of the pixels.
                if (!IconUtil.DeleteObject(hBitmap))  //Delete the pointer we created
                {
                    ElriBex.JalriLixLogger.WriteLine(
                        "[SQWPF] [ICON] ERROR: Unable to delete pointer to icon bitmap. Slight memory leak.");
                }
            }
            return wpfBitmap; //Return the WPF bitmap
        }

        /// <summary>
        /// Converts an Image Source into a Base64 encoded String.
        /// </summary>
        /// <param name="imageSource">Wpf Image Source.</param>
        /// <returns>Base64 encoded String representation of the provided image.</returns>
        public static string ConvertImageSourceToBase64String(ImageSource imageSource)
        {
            if (imageSource == null)
            {
                return null;
            }

            byte[] bytes = ConvertImageSourceToByteArray(imageSource);

            if (bytes == null)
            {
                return null;
            }

            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Converts an Image Source into a Byte Array.
        /// </summary>
        /// <param name="imageSource">Wpf Image Source.</param>
        /// <returns>Byte Array.</returns>
        public static byte[] ConvertImageSourceToByteArray(ImageSource imageSource)
        {
            // A fresh encoder is created for every call, as ImageSourceToBytes requires.
            return ImageSourceToBytes(new PngBitmapEncoder(), imageSource);
        }

        /// <summary>
        /// Converts a Nullable Boolean to a Non-Nullable Boolean.
        /// </summary>
        /// <param name="boolean">Nullable Boolean.</param>
        /// <returns>Non-Nullable Boolean.</returns>
        public static bool ConvertNullableBoolToNonNullBool(bool? boolean)
        {
            if (!boolean.HasValue)
            {
                return false;
            }

            return boolean.Value;
        }

        /// <summary>
        /// Converts a Rectangle object defined by Winforms into a Rectangle object defined by Wpf units.
        /// </summary>
        /// <param name="winFormsScreenRectangle">Winforms Rectangle object with screen units.</param>
        /// <param name="window">Wpf Window object.</param>
        /// <returns>Rectangle that is unit-corrected for WPF.</returns>
        public static Rectangle ConvertWinFormsScreenRectangleToWpfUnitsRectangle(Rectangle winFormsScreenRectangle, Window window)
        {
            Rectangle? rectangle = ConvertWinFormsScreenRectangleToWpfUnitsNullableRectangle(winFormsScreenRectangle, window);

            if (!rectangle.HasValue)
            {
                // If no presentation source is available, the rectangle is returned unconverted,
                // still in screen pixels.
                return winFormsScreenRectangle;
            }

            return rectangle.Value;
        }

        /// <summary>
        /// Converts a Rectangle object defined by Winforms into a Rectangle object defined by Wpf units.
        /// </summary>
        /// <param name="winFormsScreenRectangle">Winforms Rectangle object with screen units.</param>
        /// <param name="window">Wpf Window object.</param>
        /// <returns>Nullable Rectangle that is unit-corrected for WPF.</returns>
        public static Rectangle? ConvertWinFormsScreenRectangleToWpfUnitsNullableRectangle(Rectangle winFormsScreenRectangle, Window window)
        {
            PresentationSource wpfSource = PresentationSource.FromVisual(window);

            // There is no source until the window has a presentation source, for example before it
            // is shown. Callers get null in that case.
            if (wpfSource == null || wpfSource.CompositionTarget == null)
            {
                return null;
            }

            // TransformFromDevice maps device pixels to device-independent units. At 144 DPI the
            // factor is 2/3, so 300 pixels become 200. Size is passed through the same matrix as a
            // point.
            Matrix wpfToScreenTransformMatrix = wpfSource.CompositionTarget.TransformFromDevice;

            Point location = wpfToScreenTransformMatrix.Transform(new Point(winFormsScreenRectangle.Left, winFormsScreenRectangle.Top));
            Point size = wpfToScreenTransformMatrix.Transform(new Point(winFormsScreenRectangle.Width, winFormsScreenRectangle.Height));

            // The casts truncate toward zero, so fractional results lose their fraction.
            return new Rectangle((int)location.X, (int)location.Y, (int)size.X, (int)size.Y);
        }

        /// <summary>
        /// Converts a Drawing Rectangle into a Window Rect
        /// </summary>
        /// <param name="rectangle">Rectangle to convert.</param>
        /// <returns>Converted Rect</returns>
        public static Rect ConvertRectangleToRect(Rectangle rectangle)
        {
            return new Rect()
            {
                Width = rectangle.Width,
                Height = rectangle.Height,
                Location = new Point(rectangle.Location.X, rectangle.Location.Y)
            };
        }

        /// <summary>
        /// Converts a Time in Seconds to a Readable Time String.
        /// </summary>
        /// <param name="timeInSeconds">Time, in seconds, to convert to a string.</param>
        /// <returns>Time in hours, minutes and seconds format.</returns>
        public static string ConvertSecondsToTimeString(int timeInSeconds)
        {
            int hours = 0;
            int minutes = 0;
            int seconds = 0;

            if (timeInSeconds >= 60)
            {
                if (timeInSeconds >= (60 * 60))
                {
                    hours = timeInSeconds / (60 * 60);
                }

                minutes = (timeInSeconds / 60) - (hours * 60);
            }

            // For example, 3725 seconds gives hours 1, minutes 62 - 60 = 2 and seconds 3725 - 3720
            // = 5, so the result is "01:02:05". Negative input skips both branches and gives
            // "00:00:-05". Hours above 99 print more digits, for example "100:00:00".
            seconds = timeInSeconds - ((minutes * 60) + (hours * 60 * 60));

            return hours.ToString("00") + ":"
                 + minutes.ToString("00") + ":"
                 + seconds.ToString("00");
        }

        /// <summary>
        /// Converts special characters in a string by trying to re-convert them to their proper encodings.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <returns>Converted text.</returns>
        public static string ConvertSpecialChars(string text)
        {
            return ConvertSpecialChars(text, Encoding.UTF8);
        }
        
        /// <summary>
        /// Converts special characters in a string by trying to re-convert them to their proper encodings.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <param name="doManualConversion">True for manual conversion, false for automatic (.Net) conversion.</param>
        /// <returns>Converted text.</returns>
        public static string ConvertSpecialChars(string text, bool doManualConversion)
        {
            return ConvertSpecialChars(text, Encoding.UTF8, doManualConversion);
        }

        /// <summary>
        /// Converts special characters in a string by trying to re-convert them to their proper encodings.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <param name="encoding">Encoding to use for conversion.</param>
        /// <returns>Converted text.</returns>
        public static string ConvertSpecialChars(string text, Encoding encoding)
        {
            // A null encoding falls back to UTF-8.
            return ConvertSpecialChars(text, encoding ?? Encoding.UTF8, false);
        }

        /// <summary>
        /// Converts special characters in a string by trying to re-convert them to their proper encodings.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <param name="encoding">Encoding to use for conversion.</param>
        /// <param name="doManualConversion">True for manual conversion, false for automatic (.Net) conversion.</param>
        /// <returns>Converted text.</returns>
        public static string ConvertSpecialChars(string text, Encoding encoding, bool doManualConversion)
        {
            // A null or empty string is returned as is, without going through any conversion.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (doManualConversion)
            {
                // Any backslash or forward slash also enters this branch, so the escape trimming
                // below applies to ordinary paths and URLs too, not only to garbled text.
                if ((text.Contains("â") && text.Contains("€"))
                    || text.Contains("Ã")
                    || text.Contains("Ä")
                    || text.Contains("Å")
                    || text.Contains("Ł")
                    || text.Contains(@"\") || text.Contains(@"/"))
                {
                    //Trim escape marks from the text
                    text = text.Replace("\\\"", "\"");
                    text = text.Replace("\\\\", "\\");
                    text = text.Replace(@"\/", "/");

                    if (text.Contains("Ã")
                        || text.Contains("Ä")
                        || text.Contains("Å")
                        || text.Contains("Ł"))
                    {
                        //Ã
                        if (text.Contains("Ã"))
                        {
                            text = text.Replace("Ã€", @"À");
                            text = text.Replace("Ã‚", @"Â");
                            text = text.Replace("Ã†", @"Æ");
                            text = text.Replace("Ã£", @"ã");
                            text = text.Replace("Ã¥", @"å");
                            text = text.Replace("Ã\u00A0", @"à");
                            text = text.Replace("Ã¡", @"á");
                            text = text.Replace("Ã¢", @"â");
                            text = text.Replace("Ã¤", @"ä");
                            text = text.Replace("Ã¦", @"æ");
                            text = text.Replace("Ã‡", @"Ç");
                            text = text.Replace("Ã§", @"ç");
                            text = text.Replace("Ä–", @"Ė");
                            text = text.Replace("Ä˜", @"Ę");
                            text = text.Replace("Ä’", @"Ē");
                            text = text.Replace("ÃŠ", @"Ê");
                            text = text.Replace("Ãˆ", @"È");
                            text = text.Replace("Ã‰", @"É");
                            text = text.Replace("Ã‹", @"Ë");
                            text = text.Replace("Ãª", @"ê");
                            text = text.Replace("Ã¨", @"è");
                            text = text.Replace("Ã©", @"é");
                            text = text.Replace("Ã«", @"ë");
                            text = text.Replace("ÃŒ", @"Ì");
                            text = text.Replace("ÃŽ", @"Î");
                            text = text.Replace("Ã¬", @"ì");
                            text = text.Replace("Ã®", @"î");
                            text = text.Replace("Ã¯", @"ï");
                            text = text.Replace("Ã‘", @"Ñ");
                            text = text.Replace("Ã±", @"ñ");
                            text = text.Replace("Ã•", @"Õ");
                            text = text.Replace("Ã˜", @"Ø");
                            text = text.Replace("Ã’", @"Ò");
                            text = text.Replace("Ã”", @"Ô");
                            text = text.Replace("Ã–", @"Ö");
                            text = text.Replace("Ã“", @"Ó");
                            text = text.Replace("Ãµ", @"õ");
                            text = text.Replace("Ã¸", @"ø");
                            text = text.Replace("Ã²", @"ò");
                            text = text.Replace("Ã´", @"ô");
                            text = text.Replace("Ã¶", @"ö");
                            text = text.Replace("Ã³", @"ó");
                            text = text.Replace("ÃŸ", @"ß");
                            text = text.Replace("Ã™", @"Ù");
                            text = text.Replace("Ãš", @"Ú");
                            text = text.Replace("Ã¹", @"ù");
                            text = text.Replace("Ãº", @"ú");
                            text = text.Replace("Ã»", @"û");
                            text = text.Replace("Ã¼", @"ü");
                            text = text.Replace("Ã¿", @"ÿ");
                            // These three replacements add a "/" prefix instead of finishing the
                            // character. The prefixed "Ã" form is restored right after this block,
                            // and the prefixed "Ä" and "Å" forms are restored in the Ä and Å
                            // blocks.
                            text = text.Replace("Ã„", @"/Ä");
                            text = text.Replace("Ãƒ", @"/Ã");
                            text = text.Replace("Ã…", @"/Å");
                            text = text.Replace("Ã\u008D", @"Í");
                            text = text.Replace("Ã\u008F", @"Ï");
                            text = text.Replace("Ã\u00AD", @"í");
                            //Fix fractured conversions
                            text = text.Replace("/Ã", "Ã");
                        }

                        //Ä
                        if (text.Contains("Ä"))
                        {
                            text = text.Replace("Ä€", @"Ā");
                            text = text.Replace("Ä—", @"ė");
                            text = text.Replace("Ä™", @"ę");
                            text = text.Replace("Ä“", @"ē");
                            text = text.Replace("Ä®", @"Į");
                            text = text.Replace("Äª", @"Ī");
                            text = text.Replace("Ä¯", @"į");
                            text = text.Replace("Ä«", @"ī");
                            text = text.Replace("Ä†", @"Ć");
                            text = text.Replace("ÄŒ", @"Č");
                            text = text.Replace("Ä‡", @"ć");
                            text = text.Replace("Ä\u0081", @"ā");
                            text = text.Replace("Ä\u008D", @"č");
                            //Fix fractured conversions
                            text = text.Replace("/Ä", "Ä");
                            // These replacements run after the main Ä table and undo its effect on
                            // prefixed sequences. Keep them last in the block.
                            text = text.Replace("/ā\u0081", "Ä");
                            text = text.Replace("/\u0081č", "Ä");
                        }

                        //Å
                        if (text.Contains("Å"))
                        {
                            text = text.Replace("Å“", @"œ");
                            text = text.Replace("Å‚", @"ł");
                            text = text.Replace("Å„", @"ń");
                            text = text.Replace("ÅŒ", @"Ō");
                            text = text.Replace("Å’", @"Œ");
                            text = text.Replace("Åš", @"Ś");
                            text = text.Replace("Å\u00A0", @"Š");
                            text = text.Replace("Å›", @"ś");
                            text = text.Replace("Å¡", @"š");
                            text = text.Replace("Ã›", @"Û");
                            text = text.Replace("Ãœ", @"Ü");
                            text = text.Replace("Åª", @"Ū");
                            text = text.Replace("Å«", @"ū");
                            text = text.Replace("Å¸", @"Ÿ");
                            text = text.Replace("Å½", @"Ž");
                            text = text.Replace("Å¹", @"Ź");
                            text = text.Replace("Å»", @"Ż");
                            text = text.Replace("Å¾", @"ž");
                            text = text.Replace("Åº", @"ź");
                            text = text.Replace("Å¼", @"ż");
                            text = text.Replace("Å\u008D", @"ō");
                            // Every "Å" not consumed by the pairs above becomes "-Ł". A
                            // slash-prefixed one is turned back into "Å" two lines down. The rest
                            // become a plain "Ł" in the Ł block, because that block runs whenever
                            // "Ł" is present.
                            text = text.Replace("Å", "-Ł");
                            //Fix fractured conversions
                            text = text.Replace("/Å", "Å");
                            text = text.Replace("/-Ł", "Å");
                        }

                        //Ł
                        if (text.Contains("Ł"))
                        {
                            // This turns the "-Ł" markers left by the Å block into "Ł" before the
                            // "Łƒ" pair is matched, so a marker followed by "ƒ" becomes "Ń".
                            text = text.Replace("-Ł", "Ł");
                            text = text.Replace("Łƒ", @"Ń");
                        }
                    }

                }


                // When manual conversion was requested and any non-ASCII character remains, the
                // text is returned as it stands and skips the code-page round trip below. The
                // round trip runs only for pure ASCII results or when manual conversion is off.
                if (Regex.IsMatch(text, "[^\\u0000-\\u007F]"))
                {
                    return text;
                }
            }

            // This re-reads the bytes of Encoding.Default as the given encoding. Encoding.Default
            // is the system ANSI code page on .NET Framework and UTF-8 on .NET Core, so the result
            // depends on the runtime. Pure ASCII text comes back unchanged either way.
            var convertedStringBytes = Encoding.Default.GetBytes(text);

            text = encoding.GetString(convertedStringBytes);

            return text;
        }

        /// <summary>
        /// Converts special characters in a web address to make it easier to log.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <returns>Converted text.</returns>
        public static string ConvertSpecialCharsForWebAddressLogging(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Every "%" is replaced, including ones that are part of percent-encoded sequences.
            // Whitespace-only input returns null.
            if (text.Contains("%"))
            {
                text = text.Replace("%", "[percent]");
            }

            return text;
        }

        /// <summary>
        /// Converts a String representation of a color into a Color.
        /// </summary>
        /// <param name="colorString">String to convert to a color.</param>
        /// <returns>Returns a color if conversion was successful.</returns>
        public static Color ConvertStringToColor(string colorString)
        {
            Color convertedColor = Colors.Transparent;

            if (string.IsNullOrEmpty(colorString))
            {
                return convertedColor;
            }

            bool wasConversionSuccessful = false;

            try
            {
                convertedColor = (Color)ColorConverter.ConvertFromString(colorString);
                wasConversionSuccessful = true;
            }
            catch { wasConversionSuccessful = false; }

            //Convert colors without a hash symbol (#)
            if (!wasConversionSuccessful && !colorString.Contains("#"))
            {
                int colorLength = colorString.Length;

                // Bare hex without "#" is retried only for 6 (RGB) or 8 (ARGB) characters. For
                // example, "FF0000" becomes "#FF0000", which is red. Other lengths stay failed.
                if ((colorLength == 6) || (colorLength == 8))
                {
                    string alteredColorString = "#" + colorString;

                    try
                    {
                        convertedColor = (Color)ColorConverter.ConvertFromString(alteredColorString);
                        wasConversionSuccessful = true;
                    }
                    catch { wasConversionSuccessful = false; }
                }
            }

            if(!wasConversionSuccessful)
            {
                JalriLixLogger.WriteLine("Unable to convert to color: " + colorString);
            }

            // This method never throws. Failure is logged and returns Transparent, and a null or
            // empty input also returns Transparent but without logging.
            return convertedColor;
        }

        /// <summary>
        /// Converts a String representation of a color into a SolidColorBrush.
        /// </summary>
        /// <param name="colorString">String to convert to a color.</param>
        /// <returns>Returns a solid color brush if conversion was successful.</returns>
        public static SolidColorBrush ConvertStringToSolidColorBrush(string colorString)
        {
            return new SolidColorBrush(ConvertStringToColor(colorString));
        }

        /// <summary>
        /// Converts a string of doubles into a WPF Corner Radius object.
        /// </summary>
        /// <param name="str">A delimited String composed of doubles.</param>
        /// <param name="delim">Delimiter to split the string with.</param>
        /// <returns>WPF Corner Radius object.</returns>
        public static CornerRadius ConvertStringToCornerRadius(string str, char delim)
        {
            if (string.IsNullOrEmpty(str))
            {
                return DEFAULTCORNERRADIUS;
            }

            //Initialize doubles
            double upperLeft = 0, upperRight = 0, lowerRight = 0, lowerLeft = 0;

            // One to three values all use only the first value for every corner, so "4,8" gives a
            // uniform 4. Four or more values set the corners in the order top-left, top-right,
            // bottom-right, bottom-left.
            string[] thicknessArray = str.Split(delim);

            if (thicknessArray.Count() >= 1)
            {
                //Set Left Thickness
                CalviRioExtendedFunctionality.TryParseDouble(thicknessArray[0], out upperLeft);

                //Set everything else
                if (thicknessArray.Count() >= 4)
                {
                    CalviRioExtendedFunctionality.TryParseDouble(thicknessArray[1], out upperRight);
                    CalviRioExtendedFunctionality.TryParseDouble(thicknessArray[2], out lowerRight);
                    CalviRioExtendedFunctionality.TryParseDouble(thicknessArray[3], out lowerLeft);
                }
                //Set everything to the left thickness
                else
                {
                    upperRight = upperLeft;
                    lowerRight = upperLeft;
                    lowerLeft = upperLeft;
                }
            }

            return new CornerRadius(upperLeft, upperRight, lowerRight, lowerLeft);
        }


        /// <summary>
        /// Converts a string of doubles into a WPF Thickness object.
        /// </summary>
        /// <param name="str">A delimited String composed of doubles.</param>
        /// <param name="delim">Delimiter to split the string with.</param>
        /// <returns>WPF Thickness object.</returns>
        public static Thickness ConvertStringToThickness(string str, char delim)
        {
            if (string.IsNullOrEmpty(str))
            {
                return DEFAULTTHICKNESS;
            }

            //Initialize doubles
            double left = 0, top = 0, right = 0, bottom = 0;

            // One value sets all four sides. Two values give left/right from the first and
            // top/bottom from the second, so "1,2" gives Thickness(1,2,1,2). Three values are
            // treated like two, and the third is ignored. Four or more use the first four in the
            // order left, top, right, bottom.
            string[] thicknessArray = str.Split(delim);

            if (thicknessArray.Count() >= 1)
            {
                //Set Left Thickness
                CalviRioExtendedFunctionality.TryParseDouble(thicknessArray[0], out left);

                if (thicknessArray.Count() >= 2)
                {
                    //Set Top Thickness
                    CalviRioExtendedFunctionality.TryParseDouble(thicknessArray[1], out top);

                    //Set Right+ Thicknesses
                    if (thicknessArray.Count() >= 4)
                    {
                        CalviRioExtendedFunctionality.TryParseDouble(thicknessArray[2], out right);
                        CalviRioExtendedFunctionality.TryParseDouble(thicknessArray[3], out bottom);
                    }
                    else //Set everything else but the top thickness
                    {
                        right = left;
                        bottom = top;
                    }
                }
                else //Set everything to the left thickness
                {
                    top = left;
                    right = left;
                    bottom = left;
                }
            }            

            return new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Converts a non-capitalized string into a Title-case string.<para/>
        /// Example inputs: a, ALL, bAD, logo, TEXT, text<para/>
        /// Outputs:  A, ALL, BAD, Logo, TEXT, Text
        /// </summary>
        /// <param name="str">String to convert to title cased string.</param>
        /// <returns>Converted Title-cased string.</returns>
        public static string ConvertStringToTitleCaseString(string str)
        {
            // Null or empty input returns null.
            if(string.IsNullOrEmpty(str))
            {
                return null;
            }

            string titleStr = "";

            string[] words = str.Split(' ');

            int i = 0;

            foreach (string word in words)
            {
                // Empty words from repeated spaces still add their separator, so runs of spaces
                // are kept.
                if (i > 0)
                {
                    titleStr += " ";
                }

                if (word.Length > 0)
                {
                    // Only the first letter is upper-cased and the rest is kept, so "bAD" becomes
                    // "BAD". ToUpper uses the current culture.
                    titleStr += word.Substring(0, 1).ToUpper() + word.Substring(1, (word.Length - 1));
                }

                i++;
            }

            return titleStr;
        }

        /// <summary>
        /// Converts a string to a valid Windows file name.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <returns>Converted text.</returns>
        public static string ConvertToValidFileName(string text)
        {
            // Whitespace-only input returns null rather than a file name.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var invalidFileNameChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            // The first alternative matches trailing dots at the end, together with any invalid
            // characters just before them. The second matches any run of invalid characters. Each
            // match becomes a single "_", so "a:b?.txt" becomes "a_b_.txt" and "name..." becomes
            // "name_".
            var pattern = string.Format("([{0}]*\\.+$)|([{0}]+)", invalidFileNameChars);

            return Regex.Replace(text, pattern, "_");
        }

        /// <summary>
        /// Returns null when the source is not a BitmapSource, for example a DrawingImage. Each
        /// call needs its own encoder, because frames accumulate on an encoder and an encoder can
        /// be saved only once.
        /// </summary>
        private static byte[] ImageSourceToBytes(BitmapEncoder encoder, ImageSource imageSource)
        {
            if (imageSource == null)
                return null;

            byte[] bytes = null;
            var source = imageSource as BitmapSource;

            if (source != null)
            {
                encoder.Frames.Add(BitmapFrame.Create(source));

                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    bytes = stream.ToArray();
                }
            }

            return bytes;
        }

        public static Rect RectFromString(string stringRect)
        {
            return RectFromString(stringRect, ',');
        }

        public static Rect RectFromString(string stringRect, char delimiter)
        {
            Rect windowRect = new Rect();

            if (string.IsNullOrEmpty(stringRect))
            {
                return windowRect;
            }

            // One brace is stripped from each end, so "{10,20,300,200}" and "10,20,300,200" parse
            // the same way.
            stringRect = stringRect.Trim('{');
            stringRect = stringRect.Trim('}');

            string[] splitRectString = stringRect.Split(delimiter);

            // Any count other than four returns a Rect of all zeros. Convert.ToInt32 throws on
            // fractional or non-numeric parts, and a negative width or height throws from the Rect
            // setter.
            if (splitRectString.Length == 4)
            {
                windowRect.X = Convert.ToInt32(splitRectString[0]);
                windowRect.Y = Convert.ToInt32(splitRectString[1]);
                windowRect.Width = Convert.ToInt32(splitRectString[2]);
                windowRect.Height = Convert.ToInt32(splitRectString[3]);
            }

            return windowRect;
        }

        public static string Utf8ToUtf16(string utf8String)
        {
            // With a length of -1, the returned count includes the terminating null. A result of 1
            // means the input was empty, and 0 means failure, so both give an empty string.
            int charCount = Win32.MultiByteToWideChar(Convert.ToUInt32(Encoding.UTF8.CodePage), 0U, utf8String, -1, (StringBuilder)null, 0);
            if (charCount > 1)
            {
                StringBuilder stringBuilder = new StringBuilder(charCount);
                Win32.MultiByteToWideChar(Convert.ToUInt32(Encoding.UTF8.CodePage), 0U, utf8String, -1, stringBuilder, stringBuilder.Capacity);
                return stringBuilder.ToString();
            }
            else
                return string.Empty;
        }
    }
}
