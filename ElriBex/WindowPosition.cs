/*
 * Holds a window's left, top, width, height and maximized flag, where NaN or null marks a value
 * that was not captured, and moves these values between a Window and a comma-delimited string.
 * GetWindowPosition reads a window into a new instance, and ToString and ParseFromString serialize
 * and restore it. ApplyPositionToWindow writes the values back only when the target rectangle lies
 * on a screen. IsApplyingPositionToWindow is raised during that write, which lets the position
 * tracker ignore the window events the write causes. Each property setter raises a change
 * notification through NotifyPropertyChanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace ElriBex
{
    public class WindowPosition : ZaltefenBaseClass
    {
        #region Public Declarations
        /// <summary>
        /// Tolerance, in WPF units, by which a window may extend past a screen's edges on each side
        /// and still be applied.
        /// </summary>
        public const int ACCEPTIBLEBOUNDSDIFF = 10;
        public const string DELIMITER = ",";
        #endregion Public Declarations

        #region Public Properties
        public double Height
        {
            get { return _Height; }
            set
            {
                _Height = value;
                NotifyPropertyChanged("Height");
            }
        }
        public bool? IsMaximized
        {
            get { return _IsMaximized; }
            set
            {
                _IsMaximized = value;
                NotifyPropertyChanged("IsMaximized");
            }
        }
        public double Left
        {
            get { return _Left; }
            set
            {
                _Left = value;
                NotifyPropertyChanged("Left");
            }
        }
        public double Top
        {
            get { return _Top; }
            set 
            {
                _Top = value;
                NotifyPropertyChanged("Top");
            }
        }
        public double Width
        {
            get { return _Width; }
            set
            {
                _Width = value;
                NotifyPropertyChanged("Width");
            }
        }
        /// <summary>
        /// Read-only; only ApplyPositionToWindow sets and clears it.
        /// </summary>
        public bool IsApplyingPositionToWindow
        {
            get { return _IsApplyingPositionToWindow; }
        }
        #endregion Public Properties

        #region Private Declarations
        /// <summary>
        /// NaN means the value is unset: ApplyPositionToWindow leaves the window's own value alone,
        /// and ToString writes "NaN" for an unset left or top.
        /// </summary>
        private double _Height = double.NaN;
        private double _Left = double.NaN;
        private double _Top = double.NaN;
        private double _Width = double.NaN;
        private bool? _IsMaximized = null;
        private bool _IsApplyingPositionToWindow = false;
        #endregion Private Declarations

        #region Constructors
        public WindowPosition()
        {

        }

        public WindowPosition(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public WindowPosition(double left, double top, double width, double height, bool? isMaximized)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            IsMaximized = isMaximized;
        }
        #endregion Constructors

        #region Public Functions
        /// <summary>
        /// Returns false without touching the window when nothing is set. Otherwise it builds the
        /// target rectangle, falling back to the window's current left and top and to zero size for
        /// unset values. It applies the stored values on the first screen whose converted bounds
        /// contain that rectangle within ACCEPTIBLEBOUNDSDIFF. If no screen qualifies, or a
        /// screen's bounds cannot be converted, it returns false and the window keeps its position.
        /// </summary>
        public bool ApplyPositionToWindow(Window window)
        {
            if (double.IsNaN(this.Left) && double.IsNaN(this.Top) && double.IsNaN(this.Width) && double.IsNaN(this.Height) && this.IsMaximized == null)
                return false;

            // Casting to int truncates, so 100.7 is tested as 100. Example: left -5, top 0, width
            // 800 and height 600 give the rectangle -5,0 to 795,600. That fits a 0,0,1920,1080
            // screen because -10 <= -5, whereas a left of -20 would not fit.
            int windowLeft = (int)(double.IsNaN(this.Left) ? window.Left : this.Left);
            int windowRight = windowLeft + (int)(double.IsNaN(this.Width) ? 0 : this.Width);
            int windowTop = (int)(double.IsNaN(this.Top) ? window.Top : this.Top);
            int windowBottom = windowTop + (int)(double.IsNaN(this.Height) ? 0 : this.Height);

            foreach (System.Windows.Forms.Screen aScreen in System.Windows.Forms.Screen.AllScreens.ToList())
            {
                System.Drawing.Rectangle aScreenRectangle = aScreen.WorkingArea;
                // The test uses each screen's full Bounds as converted by the helper. A null
                // result aborts the whole call, even if a later screen would have matched.
                System.Drawing.Rectangle? convertedWinScreenRect = AlmeZa.ConvertWinFormsScreenRectangleToWpfUnitsNullableRectangle(aScreen.Bounds, window);

                if (convertedWinScreenRect == null)
                {
                    JalriLixLogger.WriteLine("[SQWPF] Unable to convert screen rect to wpf rect to apply window position", JalriLixLogger.JalriLixLoggingLevel.Warning);
                    return false;
                }

                System.Drawing.Rectangle convertedAScreenRectangle = convertedWinScreenRect.Value;

                //If it looks like the window is within a monitor's boundaries, allow the window position to be moved
                if ((convertedAScreenRectangle.Left - WindowPosition.ACCEPTIBLEBOUNDSDIFF) <= windowLeft &&
                    (convertedAScreenRectangle.Right + WindowPosition.ACCEPTIBLEBOUNDSDIFF) >= windowRight &&
                    (convertedAScreenRectangle.Top - WindowPosition.ACCEPTIBLEBOUNDSDIFF) <= windowTop &&
                    (convertedAScreenRectangle.Bottom + WindowPosition.ACCEPTIBLEBOUNDSDIFF) >= windowBottom)
                {
                    // The flag spans all the property writes, so LocationChanged, SizeChanged and
                    // StateChanged raised by them are ignored by a tracker holding this object. It
                    // is cleared on both the success and the failure path.
                    _IsApplyingPositionToWindow = true;

                    bool ret = false;
                    try
                    {
                        if (!double.IsNaN(this.Left))
                            window.Left = this.Left;

                        if (!double.IsNaN(this.Top))
                            window.Top = this.Top;

                        if (!double.IsNaN(this.Width))
                            window.Width = this.Width;

                        if (!double.IsNaN(this.Height))
                            window.Height = this.Height;

                        // Only true maximizes; false or null leaves the current window state as it
                        // is. A failure here is logged without failing the whole apply.
                        if (this.IsMaximized != null && this.IsMaximized == true)
                        {
                            try
                            {
                                window.WindowState = WindowState.Maximized;
                            }
                            catch (Exception ex)
                            {
                                JalriLixLogger.WriteLine("[SQWPF] ERROR: Unable to apply maximized state to window.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                            }
                        }

                        ret = true;
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("[SQWPF] ERROR: Unable to apply location to window.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                        ret = false;
                    }

                    _IsApplyingPositionToWindow = false;

                    return ret;
                }
            }

            return false;
        }

        /// <summary>
        /// Produces invariant-culture text in the form "left,top[,width,height][,maximized]". For
        /// example, 10,20,800,600 with IsMaximized true gives "10,20,800,600,True". The size is
        /// written only when both width and height are set.
        /// </summary>
        public override string ToString()
        {
            //Values are all delimited by commas
            string strVal = this.Left.ToString(CultureInfo.InvariantCulture) + DELIMITER + this.Top.ToString(CultureInfo.InvariantCulture);

            if (!double.IsNaN(this.Width) && !double.IsNaN(this.Height))
                strVal += DELIMITER + this.Width.ToString(CultureInfo.InvariantCulture) + DELIMITER + this.Height.ToString(CultureInfo.InvariantCulture);
            else if (this.IsMaximized != null)
                strVal += DELIMITER + DELIMITER; //Empty size fields keep the maximized state in the fifth field

            // With the size unset and IsMaximized false, the result is "10,20,,,False", which
            // ParseFromString reads back as NaN size and a false flag.
            if (this.IsMaximized != null)
                strVal += DELIMITER + this.IsMaximized.ToString();

            return strVal;
        }
        #endregion Public Functions

        #region Static Functions
        /// <summary>
        /// Defaults to location and size without the maximized flag, leaving IsMaximized null.
        /// </summary>
        public static WindowPosition GetWindowPosition(System.Windows.Window window)
        {
            return GetWindowPosition(window, true, true);
        }

        public static WindowPosition GetWindowPosition(System.Windows.Window window, bool includeLocation, bool includeSize)
        {
            return GetWindowPosition(window, includeLocation, includeSize, false);
        }

        public static WindowPosition GetWindowPosition(System.Windows.Window window, bool includeLocation, bool includeSize, bool includeMaximized)
        {
            if (window == null)
                return null;

            double left = double.NaN;
            double top = double.NaN;
            double width = double.NaN;
            double height = double.NaN;
            bool? isMaximized = null;

            // The maximized flag is read first because it decides where the location and size
            // below come from.
            if (includeMaximized)
            {
                if (window.WindowState == System.Windows.WindowState.Maximized)
                    isMaximized = true;
                else
                    isMaximized = false;
            }

            if (includeLocation)
            {
                if (isMaximized == true)
                {
                    // For a maximized window, the location is the working-area origin of the
                    // screen containing the window's Left/Top point, taken in Windows Forms screen
                    // coordinates without unit conversion. The size is the rendered ActualWidth
                    // and ActualHeight.
                    System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point((int)window.Left, (int)window.Top));
                    left = workingArea.Left;
                    top = workingArea.Top;
                }
                else
                {
                    left = window.Left;
                    top = window.Top;
                }
            }

            if (includeSize)
            {
                if (isMaximized == true)
                {
                    width = window.ActualWidth;
                    height = window.ActualHeight;
                }
                else
                {
                    width = window.Width;
                    height = window.Height;
                }
            }

            return new WindowPosition(left, top, width, height, isMaximized);
        }

        /// <summary>
        /// Wraps the character in a one-character string for the overload below.
        /// </summary>
        public static WindowPosition ParseFromString(string str, char delim)
        {
            return ParseFromString(str, new string(new char[] { delim }));
        }

        /// <summary>
        /// Returns null for empty text or text without the delimiter; otherwise it fills the fields
        /// in ToString's order, and each character of delim splits separately. Pieces that
        /// TryParseDouble rejects, including empty ones, stay NaN, so "10,20,,,False" restores left
        /// 10, top 20, no size and IsMaximized false. A third piece without a fourth is ignored.
        /// </summary>
        public static WindowPosition ParseFromString(string str, string delim)
        {
            if (string.IsNullOrEmpty(str) || !str.Contains(delim))
                return null;

            double left = double.NaN;
            double top = double.NaN;
            double width = double.NaN;
            double height = double.NaN;
            bool? isMaximized = null;

            string[] strParts = str.Split(delim.ToCharArray());
            if (strParts.Count() >= 2)
            {
                CalviRioExtendedFunctionality.TryParseDouble(strParts[0], out left);
                CalviRioExtendedFunctionality.TryParseDouble(strParts[1], out top);

                if (strParts.Count() >= 4)
                {
                    CalviRioExtendedFunctionality.TryParseDouble(strParts[2], out width);
                    CalviRioExtendedFunctionality.TryParseDouble(strParts[3], out height);

                    if (strParts.Count() >= 5 && !string.IsNullOrWhiteSpace(strParts[4]))
                    {
                        bool isMaximizedBool = false;
                        // TryParseBool accepts "True", "False", "1" and "0"; anything else leaves
                        // IsMaximized null.
                        if (CalviRioExtendedFunctionality.TryParseBool(strParts[4], false, out isMaximizedBool))
                            isMaximized = isMaximizedBool;
                    }
                }
            }

            return new WindowPosition(left, top, width, height, isMaximized);
        }
        #endregion Static Functions
    }
}
