/*
 * Keeps the mouse captured to one window in subtree mode and restores that capture when it is lost
 * to something inside the window. SetupMouseCapture must run first, because it stores the window
 * and callbacks in static fields shared by the other members and hooks the lost-capture handler.
 * When capture moves to a button, toggle button or slider thumb inside the window, recapture waits
 * until its click or drag completes. For a button with a context menu, it waits until the menu
 * closes. Capture lost outside the window is handed to the window's own handler. It also maps
 * resize directions to resize cursors.
 */
namespace ElriBex
{
    #region usings
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    #endregion

    public class ZaltefenMouse
    {
        #region enums
        /// <summary>
        /// Categories of control that may hold capture temporarily, as reported by
        /// GetMouseControlType.
        /// </summary>
        private enum MouseControlType
        {
            Unknown,
            Button,
            Thumb,
            ToggleButton
        }

        public enum MouseDownFunctions
        {
            Nothing,
            Moving,
            Resizing
        }

        public enum ResizeDirection
        {
            All = -1,
            None = 0,
            Left = 10,
            TopLeft = 13,
            Top = 12,
            TopRight = 14,
            Right = 11,
            BottomRight = 17,
            Bottom = 15,
            BottomLeft = 16
        }
        #endregion

        #region fields
        /// <summary>
        /// When true, RecaptureMouse returns at once, which stops every recapture path in this
        /// class.
        /// </summary>
        public static bool IgnoreMouseRecapture = false;
        public static MouseEventHandler RecaptureAfterButtonClickHandler;

        /// <summary>
        /// Set only by SetupMouseCapture; every capture and release call in this class targets it.
        /// </summary>
        private static Window MouseCaptureWindow;
        /// <summary>
        /// Called when capture is lost to something outside MouseCaptureWindow, or when nothing
        /// holds capture after the window released it.
        /// </summary>
        private static MouseEventHandler MouseCaptureWindowLostCaptureHandler;
        /// <summary>
        /// Optional callback invoked first on every lost-capture event, with a null sender, before
        /// any decision is made.
        /// </summary>
        private static MouseEventHandler MouseCaptureWindowOnLostMouseCaptureHandler;
        #endregion

        #region methods
        /// <summary>
        /// One-shot handler that unsubscribes itself from the clicked control. A Button with a
        /// ContextMenu moves recapture to the menu's Closed event, so capture returns only after
        /// the menu closes; otherwise capture returns to the window at once.
        /// </summary>
        private static void RecaptureMouseAfterButton_Click(object sender, RoutedEventArgs e)
        {
            bool useContextMenuClosedEvent = false;
            if (sender != null)
            {
                if (sender is System.Windows.Controls.Button || sender is System.Windows.Controls.Primitives.ToggleButton)
                {
                    if (sender is System.Windows.Controls.Button)
                    {
                        System.Windows.Controls.Button senderButton = (System.Windows.Controls.Button)sender;
                        senderButton.Click -= RecaptureMouseAfterButton_Click;
                        if (senderButton.ContextMenu != null)
                        {
                            useContextMenuClosedEvent = true;
                            senderButton.ContextMenu.Closed += RecaptureMouseAfterContextMenu_Closed;
                        }
                    }
                    else if (sender is System.Windows.Controls.Primitives.ToggleButton)
                    {
                        ((System.Windows.Controls.Primitives.ToggleButton)sender).Click -= RecaptureMouseAfterButton_Click;
                    }
                }
            }
            if (!useContextMenuClosedEvent)
            {
                RecaptureMouse(null);
            }
        }

        private static void RecaptureMouseAfterContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (sender.GetType() == typeof(System.Windows.Controls.ContextMenu))
                {
                    ((System.Windows.Controls.ContextMenu)sender).Closed -= RecaptureMouseAfterContextMenu_Closed;
                }
            }
            RecaptureMouse(null);
        }

        /// <summary>
        /// Attached to Thumb.DragCompleted despite its name; it unsubscribes itself and recaptures
        /// once the slider drag ends.
        /// </summary>
        private static void RecaptureMouseAfterSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Thumb)
            {
                ((Thumb)sender).DragCompleted -= RecaptureMouseAfterSlider_LostFocus;
            }
            RecaptureMouse(null);
        }

        /// <summary>
        /// Decides what happens when capture leaves the window. It acts only when the event source
        /// is a Window that no longer holds capture.
        /// </summary>
        private static void ZaltefenMouse_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (MouseCaptureWindowOnLostMouseCaptureHandler != null)
            {
                MouseCaptureWindowOnLostMouseCaptureHandler(null, e);
            }
            var window = e.Source as Window;
            if (window == null) { return; }
            if (Mouse.Captured != window)
            {
                // Capture was released from the window itself: if nothing now holds capture, or
                // the new holder lies outside the window, the window's handler takes over.
                if (e.OriginalSource == window)
                {
                    if (Mouse.Captured == null || !window.IsAncestorOf(Mouse.Captured as DependencyObject))
                    {
                        //Invoke the windows LostMouseCapture handler
                        MouseCaptureWindowLostCaptureHandler(sender, e);
                    }
                    else if (window.IsAncestorOf(Mouse.Captured as DependencyObject))
                    {
                        //The new captured control is a child of the window we were trying to capture to.
                        //Recapture if it's a Button, ToggleButton, or Thumb (slider handle)
                        if (Mouse.Captured is Button || Mouse.Captured is ToggleButton || Mouse.Captured is Thumb)
                        {
                            MouseControlType mouseControlType = GetMouseControlType(Mouse.Captured.GetType());
                            switch (mouseControlType)
                            {
                                case MouseControlType.Button:
                                    ((Button)Mouse.Captured).Click += RecaptureMouseAfterButton_Click;
                                    break;
                                case MouseControlType.ToggleButton:
                                    ((ToggleButton)Mouse.Captured).Click += RecaptureMouseAfterButton_Click;
                                    break;
                                case MouseControlType.Thumb:
                                    ((Thumb)Mouse.Captured).DragCompleted += RecaptureMouseAfterSlider_LostFocus;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            RecaptureMouse(e);
                        }
                    }
                }
                else
                {
                    // Loss reported from a descendant of the window means capture left from inside
                    // the subtree, so the window takes it back; loss reported from elsewhere goes
                    // to the window's handler.
                    if (window.IsAncestorOf(e.OriginalSource as DependencyObject))
                    {
                        RecaptureMouse(e);
                    }
                    else
                    {
                        //Invoke the windows LostMouseCapture handler
                        MouseCaptureWindowLostCaptureHandler(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// IsAssignableFrom maps subclasses to their base category: a CheckBox or RadioButton, both
        /// ToggleButton subclasses, yields ToggleButton. Anything else yields Unknown, which the
        /// switch ignores.
        /// </summary>
        private static MouseControlType GetMouseControlType(Type type)
        {
            if (typeof(Button).IsAssignableFrom(type))
            {
                return MouseControlType.Button;
            }
            if (typeof(Thumb).IsAssignableFrom(type))
            {
                return MouseControlType.Thumb;
            }
            if (typeof(ToggleButton).IsAssignableFrom(type))
            {
                return MouseControlType.ToggleButton;
            }
            return MouseControlType.Unknown;
        }

        /// <summary>
        /// SubTree mode keeps capture on the window while its descendants still receive mouse
        /// input. The capture result is only logged, and marking e handled stops the lost-capture
        /// event from routing further.
        /// </summary>
        public static void RecaptureMouse(MouseEventArgs e)
        {
            if (IgnoreMouseRecapture)
            {
                return;
            }
            try
            {
                if (Mouse.Capture(MouseCaptureWindow, CaptureMode.SubTree))
                {
                    JalriLixLogger.WriteLine("Mouse captured", JalriLixLogger.JalriLixLoggingLevel.Verbose);
                }
                else
                {
                    JalriLixLogger.WriteLine("Failed to capture mouse", JalriLixLogger.JalriLixLoggingLevel.Verbose);
                }
                if (e != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception e2)
            {
                JalriLixLogger.WriteLine("Unabe to recapture mouse.  Exception: " + e2.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
            }
        }

        /// <summary>
        /// Leaves the cursor alone while the left button is down, so a resize cursor stays in place
        /// during a drag. Null lets the window fall back to its default cursor.
        /// </summary>
        public static void ResetCursor(Window window)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                window.Cursor = null;
            }
        }

        /// <summary>
        /// Opposite sides and opposite corners share a cursor: Left and Right give SizeWE, and
        /// TopLeft and BottomRight give SizeNWSE. None and unlisted values clear the cursor.
        /// </summary>
        public static void SetResizeCursor(Window window, ResizeDirection direction)
        {
            switch (direction)
            {
                case ResizeDirection.All:
                    window.Cursor = Cursors.SizeAll;
                    break;
                case ResizeDirection.Left:
                case ResizeDirection.Right:
                    window.Cursor = Cursors.SizeWE;
                    break;
                case ResizeDirection.Top:
                case ResizeDirection.Bottom:
                    window.Cursor = Cursors.SizeNS;
                    break;
                case ResizeDirection.TopLeft:
                case ResizeDirection.BottomRight:
                    window.Cursor = Cursors.SizeNWSE;
                    break;
                case ResizeDirection.TopRight:
                case ResizeDirection.BottomLeft:
                    window.Cursor = Cursors.SizeNESW;
                    break;
                default:
                    window.Cursor = null;
                    break;
            }
        }

        /// <summary>
        /// Each handler argument is optional, and null leaves the matching field or hook unchanged.
        /// Calling it again overwrites the stored window and callbacks, but hooks added earlier
        /// stay on their windows.
        /// </summary>
        public static void SetupMouseCapture(Window window, MouseEventHandler lostCaptureHandler, MouseEventHandler onLostMouseCaptureHandler, MouseButtonEventHandler mouseDownOutsideCaptureHandler)
        {
            MouseCaptureWindow = window;
            if (lostCaptureHandler != null)
            {
                MouseCaptureWindowLostCaptureHandler = lostCaptureHandler;
                Mouse.AddLostMouseCaptureHandler(window, ZaltefenMouse_LostMouseCapture);
            }
            if (onLostMouseCaptureHandler != null)
            {
                MouseCaptureWindowOnLostMouseCaptureHandler = onLostMouseCaptureHandler;
            }
            if (mouseDownOutsideCaptureHandler != null)
            {
                Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(window, mouseDownOutsideCaptureHandler);
            }
        }

        /// <summary>
        /// With temporarilyRemoveHandlers set, the lost-capture hook is removed around the release,
        /// so releasing does not run ZaltefenMouse_LostMouseCapture or the callbacks it forwards
        /// to; the hook is added back afterwards. Otherwise the release goes through the normal
        /// lost-capture handling.
        /// </summary>
        public static void UncaptureMouse(bool temporarilyRemoveHandlers)
        {
            JalriLixLogger.WriteLine("Uncapturing mouse " + (temporarilyRemoveHandlers ? "temporarily" : ""), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            if (temporarilyRemoveHandlers)
            {
                Mouse.RemoveLostMouseCaptureHandler(MouseCaptureWindow, ZaltefenMouse_LostMouseCapture);
            }
            // CaptureMode.None releases capture from the window.
            Mouse.Capture(MouseCaptureWindow, CaptureMode.None);
            if (temporarilyRemoveHandlers)
            {
                Mouse.AddLostMouseCaptureHandler(MouseCaptureWindow, ZaltefenMouse_LostMouseCapture);
            }
        }
        #endregion
    }
}
