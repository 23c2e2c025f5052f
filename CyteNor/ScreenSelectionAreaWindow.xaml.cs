/*
 * Shows a fixed-size window over ScreenBoundsRectangle in which the user moves and resizes a
 * selection area (grdInterior), framed by four border rectangles whose widths and heights place
 * the area inside the window. Every change, from the constructor, from dragging the interior and
 * from dragging a resize border, goes through ResizeBorderBackground. That method keeps the area
 * within InternalBoundsRectangle and the interior's minimum size, and records the result in the
 * Last* fields. Interior moves use plain mouse-move tracking against the system drag threshold.
 * Border resizes run a modal DragDrop.DoDragDrop loop whose QueryContinueDrag callbacks recompute
 * the size from the cursor's screen position. Select leaves the final rectangle in the public
 * Last* fields in screen coordinates, while Cancel or Escape sets them to NaN.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Point = System.Windows.Point;
using ZaltefenMouse = ElriBex.ZaltefenMouse;

namespace CyteNor
{
    /// <summary>
    /// Interaction logic for ScreenSelectionAreaWindow.xaml
    /// </summary>
    public partial class ScreenSelectionAreaWindow : Window
    {
        // constants
        public const double DEFAULTINTERNALHEIGHT = 400;
        public const double DEFAULTINTERNALWIDTH = 400;

        /// <summary>
        /// Most recent selection. ResizeBorderBackground writes window-relative values while
        /// editing, SelectButton_Click rewrites left and top in screen coordinates before closing,
        /// and ClearLastPosition sets all four to NaN on cancel.
        /// </summary>
        public double LastHeight = double.NaN;
        public double LastLeft = double.NaN;
        public double LastTop = double.NaN;
        public double LastWidth = double.NaN;

        /// <summary>
        /// Re-entrancy guard for the QueryContinueDrag handlers. While it is true, further
        /// callbacks return without recomputing the selection.
        /// </summary>
        public bool InProcessOfManuallySettingValue = false;
        /// <summary>
        /// Area the selection must stay inside. ResizeBorderBackground compares it directly with
        /// left and top, which it treats as offsets from the window's own top-left corner.
        /// </summary>
        public Rectangle InternalBoundsRectangle;
        public ZaltefenMouse.MouseDownFunctions MouseDownFunction;
        public Rectangle ScreenBoundsRectangle;

        /// <summary>
        /// Mask window created by CreateDragAreaMask. It is non-null only between
        /// CreateDragAreaMask and DestroyDragAreaMask.
        /// </summary>
        private Window DragAreaMaskWindow = null;
        private bool DragCaptureOnlyHeight;
        private bool DragCaptureOnlyWidth;
        /// <summary>
        /// Direction of the current border drag. The GiveFeedback handler reads it to choose the
        /// cursor.
        /// </summary>
        private ZaltefenMouse.ResizeDirection DragDirection;
        private bool DragHeightCanChangeTop;
        /// <summary>
        /// Last cursor position handled by a QueryContinueDrag callback, so repeated callbacks with
        /// an unmoved cursor do no work.
        /// </summary>
        private System.Drawing.Point DragLastCurrentMousePoint;
        /// <summary>
        /// Cursor position when the drag started. Every delta is measured from it, not from the
        /// previous callback.
        /// </summary>
        private System.Drawing.Point DragMousePoint;
        /// <summary>
        /// Selection geometry captured at drag start. Each callback applies the total mouse delta
        /// to these values, so small integer-rounding errors do not accumulate.
        /// </summary>
        private double DragOriginalHeight;
        private double DragOriginalLeft;
        private double DragOriginalTop;
        private double DragOriginalWidth;
        /// <summary>
        /// Per-direction flags set by SetDragResize. They say whether a delta is negated, which
        /// axis is ignored, and whether the top or left edge moves along with the size.
        /// ResizeBorderBackground also reads the two CanChange flags when enforcing minimum sizes.
        /// </summary>
        private bool DragUseInverseHeightDifference;
        private bool DragUseInverseWidthDifference;
        private bool DragWidthCanChangeLeft;

        /// <summary>
        /// IsMouseDown is set by a left press on the interior. IsMouseDragging becomes true only
        /// after the pointer passes the system drag threshold.
        /// </summary>
        private bool IsMouseDown = false;
        private bool IsMouseDragging = false;
        /// <summary>
        /// Right and bottom edges of the last applied selection. ResizeBorderBackground uses them
        /// as fixed anchors when it clamps a left or top edge.
        /// </summary>
        private double LastBottom;
        private double LastRight;
        /// <summary>
        /// Pointer position inside grdInterior when dragging began. It is subtracted from each new
        /// pointer position so the grabbed point stays under the cursor.
        /// </summary>
        private Point MouseDragOffset = new Point(0, 0);
        /// <summary>
        /// Press position relative to grd. It is compared against the drag threshold in
        /// Window_MouseMove.
        /// </summary>
        private Point StartPoint;

        public ImageSource WindowIcon
        {
            set { Icon = value; }
        }

        /********************* Constructor **********************/
        public ScreenSelectionAreaWindow(Rectangle screenBoundsRectangle, Rectangle internalBoundsRectangle, Rectangle? initialSelectionRectangle)
        {
            // InitializeComponent must run first, because the code below reads
            // grdInterior.MinWidth and MinHeight from the XAML.
            InitializeComponent();
            ScreenBoundsRectangle = screenBoundsRectangle;
            InternalBoundsRectangle = internalBoundsRectangle;

            Top = ScreenBoundsRectangle.Top;
            Left = ScreenBoundsRectangle.Left;
            // Setting min and max to the same value fixes the window to exactly the screen bounds,
            // so the border rectangles can be sized against ScreenBoundsRectangle.
            MinHeight = MaxHeight = ScreenBoundsRectangle.Height;
            MinWidth = MaxWidth = ScreenBoundsRectangle.Width;

            // Widens the internal bounds to at least the interior's minimum size, so the clamps in
            // ResizeBorderBackground can always fit a minimum-size selection.
            if (InternalBoundsRectangle.Width < grdInterior.MinWidth)
            {
                InternalBoundsRectangle.Width = (int)grdInterior.MinWidth;
            }
            if (InternalBoundsRectangle.Height < grdInterior.MinHeight)
            {
                InternalBoundsRectangle.Height = (int)grdInterior.MinHeight;
            }

            Rectangle selectionRectangle;
            if (!initialSelectionRectangle.HasValue)
            {
                // With no initial selection, centres a 400 by 400 area in the internal bounds.
                // Width / 2 is integer division on the Rectangle's int. For bounds (0, 0, 1920,
                // 1080) this gives left 960 - 200 = 760 and top 540 - 200 = 340.
                double left = InternalBoundsRectangle.Left + (InternalBoundsRectangle.Width / 2) - (DEFAULTINTERNALWIDTH / 2);
                double top = InternalBoundsRectangle.Top + (InternalBoundsRectangle.Height / 2) - (DEFAULTINTERNALHEIGHT / 2);
                double width = DEFAULTINTERNALWIDTH;
                double height = DEFAULTINTERNALHEIGHT;
                selectionRectangle = new Rectangle((int)left, (int)top, (int)width, (int)height);
            }
            else
            {
                selectionRectangle = initialSelectionRectangle.Value;
            }
            // These seed LastRight and LastBottom, which ResizeBorderBackground reads as anchors
            // if the first call has to clamp the left or top edge.
            LastLeft = selectionRectangle.Left;
            LastTop = selectionRectangle.Top;
            LastRight = selectionRectangle.Right;
            LastBottom = selectionRectangle.Bottom;
            ResizeBorderBackground(selectionRectangle.X, selectionRectangle.Y, selectionRectangle.Width, selectionRectangle.Height);
        }

        /********************* Events **********************/
        private void BottomResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.Bottom);
        }

        private void BottomResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        /// <summary>
        /// Control.MousePosition gives the cursor in screen device pixels. SetDragResize converts
        /// it to device-independent units before storing it.
        /// </summary>
        private void BottomResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
            SetDragResize(mousePoint, ZaltefenMouse.ResizeDirection.Bottom);
        }

        private void BottomLeftResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.BottomLeft);
        }

        private void BottomLeftResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void BottomLeftResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
            SetDragResize(mousePoint, ZaltefenMouse.ResizeDirection.BottomLeft);
        }

        private void BottomRightResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.BottomRight);
        }

        private void BottomRightResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void BottomRightResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
            SetDragResize(mousePoint, ZaltefenMouse.ResizeDirection.BottomRight);
        }

        /// <summary>
        /// The buttons sit inside the interior. Entering one drops the move cursor, and leaving one
        /// restores the SizeAll cursor of the interior around it.
        /// </summary>
        private void btnCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void btnCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.All);
        }

        private void btnSelect_MouseEnter(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void btnSelect_MouseLeave(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.All);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // NaN Last* values are the result the window leaves after a cancel, instead of a
            // rectangle.
            ClearLastPosition();
            Close();
        }

        private void grdInterior_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.All);
        }

        /// <summary>
        /// SetResizeCursor maps None to a null cursor, so the window's default cursor shows outside
        /// the interior.
        /// </summary>
        private void grdInterior_MouseLeave(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.None);
        }

        private void grdInterior_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reacts only when the press lands on the grid itself, not on a child such as a
            // button, and only to the left button. Marking it handled stops the press from
            // travelling further.
            if (e.Source == grdInterior && e.ChangedButton == MouseButton.Left)
            {
                IsMouseDown = true;
                StartPoint = e.GetPosition(grd);
                MouseDownFunction = ZaltefenMouse.MouseDownFunctions.Moving;
                e.Handled = true;
            }
        }

        private void LeftResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.Left);
        }

        private void LeftResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void LeftResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
            SetDragResize(mousePoint, ZaltefenMouse.ResizeDirection.Left);
        }

        private void RightResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.Right);
        }

        private void RightResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void RightResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
            SetDragResize(mousePoint, ZaltefenMouse.ResizeDirection.Right);
        }

        /// <summary>
        /// While DoDragDrop runs, OLE would normally show drag-and-drop cursors. Turning off the
        /// defaults keeps the resize cursor for DragDirection on screen instead.
        /// </summary>
        private void ScreenSelectionAreaWindow_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            SetResizeCursor(DragDirection);
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        private void ScreenSelectionAreaWindow_DragMove_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Computes the new position from the total delta since DragMousePoint and the geometry
            // captured by SetDragMove, keeping the captured width and height.
            if (InProcessOfManuallySettingValue) { return; }

            try
            {
                System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
                // QueryContinueDrag fires repeatedly even when the cursor has not moved. An
                // unchanged position returns before the guard is set.
                if ((DragLastCurrentMousePoint.X == mousePoint.X) && (DragLastCurrentMousePoint.Y == mousePoint.Y)) { return; }
                InProcessOfManuallySettingValue = true;
                DragLastCurrentMousePoint = mousePoint;

                double verticalDifference = mousePoint.Y - DragMousePoint.Y;
                double horizontalDifference = mousePoint.X - DragMousePoint.X;
                double newTop = DragOriginalTop - verticalDifference;
                double newLeft = DragOriginalLeft - horizontalDifference;
                ResizeBorderBackground(newLeft, newTop, DragOriginalWidth, DragOriginalHeight);
            }
            catch (Exception ex) { ElriBex.JalriLixLogger.WriteLine("Unable to move sceen selection area.  Exception: " + ex.Message, ElriBex.JalriLixLogger.JalriLixLoggingLevel.Error); }
            // Cleared after the try/catch so that a logged exception does not leave the guard set,
            // which would block every later callback.
            InProcessOfManuallySettingValue = false;
        }

        private void ScreenSelectionAreaWindow_DragResize_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (InProcessOfManuallySettingValue) { return; }

            // Unlike the move handler, this converts the cursor from device pixels to
            // device-independent units. For example, at 150% display scaling TransformFromDevice
            // scales by 1/1.5, so pixel x 900 becomes 600, matching DragMousePoint and the WPF
            // sizes.
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;

            Matrix adjustedDpi = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point transformedPoint = adjustedDpi.Transform(new Point(mousePoint.X, mousePoint.Y));
            System.Drawing.Point adjustedMousePoint = new System.Drawing.Point((int)transformedPoint.X, (int)transformedPoint.Y);

            if ((DragLastCurrentMousePoint.X == adjustedMousePoint.X) && (DragLastCurrentMousePoint.Y == adjustedMousePoint.Y)) { return; }
            InProcessOfManuallySettingValue = true;

            DragLastCurrentMousePoint = adjustedMousePoint;

            // Worked case for the Top border: the height delta is inverted and the top can change.
            // The cursor moving up 30 gives a delta of -30, inverted to 30, so a 400-high area at
            // top 340 becomes 430 high at top 310 and its bottom stays put.
            double verticalDifference = adjustedMousePoint.Y - DragMousePoint.Y;
            double horizontalDifference = adjustedMousePoint.X - DragMousePoint.X;
            if (DragUseInverseHeightDifference) { verticalDifference *= -1; }
            if (DragUseInverseWidthDifference) { horizontalDifference *= -1; }

            // Single-axis borders zero the other delta, so sideways drift while dragging the
            // bottom edge does not change the width.
            if (DragCaptureOnlyHeight) { horizontalDifference = 0; }
            if (DragCaptureOnlyWidth) { verticalDifference = 0; }

            double newHeight = DragOriginalHeight + verticalDifference;
            double newWidth = DragOriginalWidth + horizontalDifference;
            double newTop = DragOriginalTop;
            double newLeft = DragOriginalLeft;
            if (DragHeightCanChangeTop) { newTop -= verticalDifference; }
            if (DragWidthCanChangeLeft) { newLeft -= horizontalDifference; }
            // Any size below the minimum, or beyond the internal bounds, is corrected inside
            // ResizeBorderBackground, not here.
            ResizeBorderBackground(newLeft, newTop, newWidth, newHeight);
            InProcessOfManuallySettingValue = false;
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Converts the window-relative border sizes back to screen coordinates by adding the
            // window's screen origin. Width and height come from the laid-out interior.
            LastLeft = LeftRect.Width + ScreenBoundsRectangle.Left;
            LastTop = TopRect.Height + ScreenBoundsRectangle.Top;
            LastHeight = grdInterior.ActualHeight;
            LastWidth = grdInterior.ActualWidth;
            Close();
        }

        private void TopResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.Top);
        }

        private void TopResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void TopResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
            SetDragResize(mousePoint, ZaltefenMouse.ResizeDirection.Top);
        }

        private void TopLeftResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.TopLeft);
        }

        private void TopLeftResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void TopLeftResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
            SetDragResize(mousePoint, ZaltefenMouse.ResizeDirection.TopLeft);
        }

        private void TopRightResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetResizeCursor(ZaltefenMouse.ResizeDirection.TopRight);
        }

        private void TopRightResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetCursor();
        }

        private void TopRightResizeBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Point mousePoint = System.Windows.Forms.Control.MousePosition;
            SetDragResize(mousePoint, ZaltefenMouse.ResizeDirection.TopRight);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClearLastPosition();
                Close();
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends an interior move. Border resizes end instead when DoDragDrop returns inside
            // SetDragResize.
            StopDragging();
            e.Handled = true;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown)
            {
                if (!IsMouseDragging)
                {
                    // Dragging starts only once the pointer has moved past the system minimum drag
                    // distance on either axis, so a plain click on the interior does not shift it.
                    if ((Math.Abs(e.GetPosition(grd).X - StartPoint.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                        (Math.Abs(e.GetPosition(grd).Y - StartPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
                    {
                        IsMouseDragging = true;
                        MouseDragOffset = Mouse.GetPosition(grdInterior);
                    } 
                }
                if (IsMouseDragging)
                {
                    Point mousePoint = Mouse.GetPosition(grd);
                    if (MouseDownFunction == ZaltefenMouse.MouseDownFunctions.Moving)
                    {
                        // Passing NaN for width and height tells ResizeBorderBackground to keep
                        // the current size and to push the area back inside the bounds rather than
                        // shrink it.
                        ResizeBorderBackground(mousePoint.X - MouseDragOffset.X, mousePoint.Y - MouseDragOffset.Y, double.NaN, double.NaN);
                    }
                }
            }
            else
            {
                // With no button held, any leftover mode is cleared, so a later mouse move cannot
                // act as a move.
                MouseDownFunction = ZaltefenMouse.MouseDownFunctions.Nothing;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /********************* Methods **********************/
        private void ClearLastPosition()
        {
            LastTop = double.NaN;
            LastLeft = double.NaN;
            LastHeight = double.NaN;
            LastWidth = double.NaN;
        }

        private bool CreateDragAreaMask()
        {
            // Returns false when a mask already exists, and SetDragMove then gives up. Because min
            // and max sizes were set equal, MinWidth and MinHeight equal the window size here.
            if (DragAreaMaskWindow != null) { return false; }
            DragAreaMaskWindow = MaskWindow.CreateMaskWindow(Left, Top, MinWidth, MinHeight, true);
            return true;
        }

        private void DestroyDragAreaMask()
        {
            // Safe to call when no mask exists: it only closes and clears a mask that
            // CreateDragAreaMask created.
            if (DragAreaMaskWindow == null) { return; }
            DragAreaMaskWindow.Close();
            DragAreaMaskWindow = null;
        }

        private void OutputInfo()
        {
        }
        
        /// <summary>
        /// Resizes the borders of this window to accommodate the new position and size of the selection area.
        /// </summary>
        public void ResizeBorderBackground(double left, double top, double width, double height)
        {
            // A NaN left or top leaves everything unchanged. A NaN width or height switches to
            // move mode, which keeps the current interior size.
            if ((double.IsNaN(top)) || (double.IsNaN(left))) { return; }
            bool useHeightAndWidth = true;
            if ((double.IsNaN(height)) || (double.IsNaN(width)))
            {
                width = grdInterior.ActualWidth;
                height = grdInterior.ActualHeight;
                useHeightAndWidth = false;
            }

            // A left edge past the bounds is pulled back. When resizing, the width is recomputed
            // so the right edge stays at LastRight. For example, with LastRight 600, a left of -20
            // and bounds starting at 0, the result is left 0 and width 600.
            if (left < InternalBoundsRectangle.Left)
            {
                left = InternalBoundsRectangle.Left;
                if (useHeightAndWidth)
                {
                    width = LastRight - left;
                }
            }

            if (top < InternalBoundsRectangle.Top)
            {
                top = InternalBoundsRectangle.Top;
                if (useHeightAndWidth)
                {
                    height = LastBottom - top;
                }
            }

            // Below the minimum width, a left-edge resize recomputes left so the right edge stays
            // fixed. Other cases restore LastLeft. DragWidthCanChangeLeft keeps its value from the
            // last SetDragResize, and is false if no resize has happened yet.
            if (width < grdInterior.MinWidth)
            {
                width = grdInterior.MinWidth;
                if (DragWidthCanChangeLeft)
                {
                    left = LastRight - width;
                }
                else
                {
                    left = LastLeft;
                }
            }

            if (width > InternalBoundsRectangle.Width)
            {
                width = InternalBoundsRectangle.Width;
            }

            // Overflowing the right bound shrinks the width when resizing, but slides the area
            // left when moving, so a move never changes the size.
            if (left + width > InternalBoundsRectangle.Right)
            {
                if (useHeightAndWidth)
                {
                    width = InternalBoundsRectangle.Right - left;
                }
                else
                {
                    left = InternalBoundsRectangle.Right - width;
                }
            }

            // The same minimum, maximum and overflow rules as for width, applied to height, top,
            // LastBottom and DragHeightCanChangeTop.
            if (height < grdInterior.MinHeight)
            {
                height = grdInterior.MinHeight;
                if (DragHeightCanChangeTop)
                {
                    top = LastBottom - height;
                }
                else
                {
                    top = LastTop;
                }
            }

            if (height > InternalBoundsRectangle.Height)
            {
                height = InternalBoundsRectangle.Height;
            }
           
            if (top + height > InternalBoundsRectangle.Bottom)
            {
                if (useHeightAndWidth)
                {
                    height = InternalBoundsRectangle.Bottom - top;
                }
                else
                {
                    top = InternalBoundsRectangle.Bottom - height;

                }
            }

            // The four border rectangles fill the window around the interior. For example, with
            // screen width 1920, left 760 and width 400, the right border is 1920 - 400 - 760 =
            // 760. Negative results are clamped to 0.
            Thickness borderSizes = new Thickness(0, 0, 0, 0);
            borderSizes.Left = Math.Max(left, 0);
            borderSizes.Top = Math.Max(top, 0);
            borderSizes.Right = Math.Max(ScreenBoundsRectangle.Width - width - borderSizes.Left, 0);
            borderSizes.Bottom = Math.Max(ScreenBoundsRectangle.Height - height - borderSizes.Top, 0);

            LeftRect.Width = borderSizes.Left;
            TopRect.Height = borderSizes.Top;
            RightRect.Width = borderSizes.Right;
            BottomRect.Height = borderSizes.Bottom;

            grdInterior.Width = (width < 0) ? 0 : width;
            grdInterior.Height = (height < 0) ? 0 : height;
            // When the interior is narrower than both buttons plus the spacer and margins, the
            // buttons stack vertically and the spacer collapses. The button widths come from the
            // previous layout pass.
            if (grdInterior.Width < (spButtons.Margin.Left + btnCancel.ActualWidth + rectSpacer.Width + btnSelect.ActualWidth + spButtons.Margin.Right))
            {
                spButtons.Orientation = System.Windows.Controls.Orientation.Vertical;
                rectSpacer.Visibility = Visibility.Collapsed;
            }
            else
            {
                spButtons.Orientation = System.Windows.Controls.Orientation.Horizontal;
                rectSpacer.Visibility = Visibility.Visible;
            }

            // Forces a layout pass so grdInterior.ActualWidth and ActualHeight reflect the new
            // size before anything reads them, including the NaN move path here and the drag-start
            // code.
            UpdateLayout();
            
            // The stored edges become the anchors that the next call's clamps work against.
            LastLeft = left;
            LastTop = top;
            LastWidth = width;
            LastHeight = height;
            LastRight = left + width;
            LastBottom = top + height;
        }

        /// <summary>
        /// Begins a whole-area drag driven by DoDragDrop. It returns immediately if a mask window
        /// already exists.
        /// </summary>
        private void SetDragMove(System.Drawing.Point mousePoint)
        {
            if (!(CreateDragAreaMask()))
            {
                return;
            }

            // Original position is stored in screen coordinates by adding the window origin,
            // unlike SetDragResize, which stores plain border sizes.
            DragOriginalLeft = LeftRect.Width + ScreenBoundsRectangle.Left;
            DragOriginalTop = TopRect.Height + ScreenBoundsRectangle.Top;
            DragOriginalHeight = grdInterior.ActualHeight;
            DragOriginalWidth = grdInterior.ActualWidth;
            DragMousePoint = mousePoint;

            DragDirection = ZaltefenMouse.ResizeDirection.All;
            DragUseInverseHeightDifference = false;
            DragUseInverseWidthDifference = false;
            DragCaptureOnlyHeight = false;
            DragCaptureOnlyWidth = false;
            DragHeightCanChangeTop = true;
            DragWidthCanChangeLeft = true;
            Activate();

            // Seeding the last point with the start point means the first callback does nothing
            // until the cursor actually moves.
            DragLastCurrentMousePoint = DragMousePoint;
            GiveFeedback += new GiveFeedbackEventHandler(ScreenSelectionAreaWindow_GiveFeedback);
            QueryContinueDrag += new QueryContinueDragEventHandler(ScreenSelectionAreaWindow_DragMove_QueryContinueDrag);

            DataObject moveData = new DataObject("WindowMove", "WindowMove");
            // DoDragDrop blocks, pumping QueryContinueDrag and GiveFeedback callbacks, until the
            // drag ends. The handlers are therefore attached only for its duration and detached
            // straight after it returns.
            DragDrop.DoDragDrop(this, moveData, DragDropEffects.None);

            // Removing a newly created delegate works because delegate equality compares the
            // target and the method, not the instance.
            GiveFeedback -= new GiveFeedbackEventHandler(ScreenSelectionAreaWindow_GiveFeedback);
            QueryContinueDrag -= new QueryContinueDragEventHandler(ScreenSelectionAreaWindow_DragMove_QueryContinueDrag);
            ResetCursor();
            DestroyDragAreaMask();
        }

        private void SetDragResize(System.Drawing.Point mousePoint, ZaltefenMouse.ResizeDirection resizeDirection)
        {
            // All and None are not border directions, so no resize drag starts for them.
            if ((resizeDirection == ZaltefenMouse.ResizeDirection.All) || (resizeDirection == ZaltefenMouse.ResizeDirection.None)) { return; }

            Matrix adjustedDpi = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point transformedPoint = adjustedDpi.Transform(new Point(mousePoint.X, mousePoint.Y));
            
            // Resize geometry is window-relative, matching the coordinate space
            // ResizeBorderBackground works in.
            DragOriginalLeft = LeftRect.Width;
            DragOriginalTop = TopRect.Height;
            DragOriginalHeight = grdInterior.ActualHeight;
            DragOriginalWidth = grdInterior.ActualWidth;
            DragMousePoint = new System.Drawing.Point((int)transformedPoint.X, (int)transformedPoint.Y);

            DragDirection = resizeDirection;
            DragUseInverseHeightDifference = false;
            DragUseInverseWidthDifference = false;
            DragCaptureOnlyHeight = false;
            DragCaptureOnlyWidth = false;
            DragHeightCanChangeTop = false;
            DragWidthCanChangeLeft = false;
            // BottomRight has no case and keeps every flag false: both deltas apply unchanged and
            // the top-left corner stays fixed. Left-side and top-side directions invert their
            // delta and move that edge, so dragging outward grows the area.
            switch (resizeDirection)
            {
                case ZaltefenMouse.ResizeDirection.Bottom:
                    DragCaptureOnlyHeight = true;
                    break;
                case ZaltefenMouse.ResizeDirection.BottomLeft:
                    DragUseInverseWidthDifference = true;
                    DragWidthCanChangeLeft = true;
                    break;
                case ZaltefenMouse.ResizeDirection.Left:
                    DragUseInverseWidthDifference = true;
                    DragCaptureOnlyWidth = true;
                    DragWidthCanChangeLeft = true;
                    break;
                case ZaltefenMouse.ResizeDirection.TopLeft:
                    DragUseInverseHeightDifference = true;
                    DragUseInverseWidthDifference = true;
                    DragHeightCanChangeTop = true;
                    DragWidthCanChangeLeft = true;
                    break;
                case ZaltefenMouse.ResizeDirection.Top:
                    DragUseInverseHeightDifference = true;
                    DragCaptureOnlyHeight = true;
                    DragHeightCanChangeTop = true;
                    break;
                case ZaltefenMouse.ResizeDirection.TopRight:
                    DragUseInverseHeightDifference = true;
                    DragHeightCanChangeTop = true;
                    break;
                case ZaltefenMouse.ResizeDirection.Right:
                    DragCaptureOnlyWidth = true;
                    break;
            }
            Activate();

            DragLastCurrentMousePoint = DragMousePoint;
            GiveFeedback += new GiveFeedbackEventHandler(ScreenSelectionAreaWindow_GiveFeedback);
            QueryContinueDrag += new QueryContinueDragEventHandler(ScreenSelectionAreaWindow_DragResize_QueryContinueDrag);

            DataObject resizeData = new DataObject("WindowResize", "WindowResize");
            // Runs the modal resize loop. Every QueryContinueDrag callback until release goes to
            // the DragResize handler.
            DragDrop.DoDragDrop(this, resizeData, DragDropEffects.None);
            GiveFeedback -= new GiveFeedbackEventHandler(ScreenSelectionAreaWindow_GiveFeedback);
            QueryContinueDrag -= new QueryContinueDragEventHandler(ScreenSelectionAreaWindow_DragResize_QueryContinueDrag);
            ResetCursor();
            // No mask is created for a resize, so this only has an effect if one already exists.
            DestroyDragAreaMask();
        }

        private void SetResizeCursor(ZaltefenMouse.ResizeDirection direction)
        {
            // All shows the move cursor. The switch maps the eight border directions, and any
            // other value, such as None, clears the window cursor.
            if (direction == ZaltefenMouse.ResizeDirection.All)
            {
                Cursor = Cursors.SizeAll;
                return;
            }

            switch (direction)
            {
                case ZaltefenMouse.ResizeDirection.Bottom:
                    Cursor = Cursors.SizeNS;
                    break;
                case ZaltefenMouse.ResizeDirection.BottomLeft:
                    Cursor = Cursors.SizeNESW;
                    break;
                case ZaltefenMouse.ResizeDirection.BottomRight:
                    Cursor = Cursors.SizeNWSE;
                    break;
                case ZaltefenMouse.ResizeDirection.Left:
                    Cursor = Cursors.SizeWE;
                    break;
                case ZaltefenMouse.ResizeDirection.Right:
                    Cursor = Cursors.SizeWE;
                    break;
                case ZaltefenMouse.ResizeDirection.Top:
                    Cursor = Cursors.SizeNS;
                    break;
                case ZaltefenMouse.ResizeDirection.TopLeft:
                    Cursor = Cursors.SizeNWSE;
                    break;
                case ZaltefenMouse.ResizeDirection.TopRight:
                    Cursor = Cursors.SizeNESW;
                    break;
                default:
                    Cursor = null;
                    break;
            }
        }

        public void ResetCursor()
        {
            // The cursor is left alone while the left button is held, so leaving a border mid-drag
            // does not drop the resize cursor.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                Cursor = null;
            }
        }

        private void StopDragging()
        {
            // Resets all interior-move state. Border resizes use the Drag* fields instead, which
            // are reinitialised on each drag start.
            IsMouseDown = false;
            IsMouseDragging = false;
            MouseDownFunction = ZaltefenMouse.MouseDownFunctions.Nothing;
        }
    }
}
