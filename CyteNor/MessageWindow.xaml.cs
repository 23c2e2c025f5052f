/*
 * Shows a modal message window with one or two buttons and returns the chosen button's bool as the
 * dialog result. Every constructor funnels into CreateMessageWindow. That method rejects blank
 * text and any text already on screen by closing the window at once. It checks the static
 * CurrentMessages list, which is shared by all instances; the Closed handler removes the text
 * again. The static ShowDialog overloads skip showing a window that IsClosed reports as already
 * closed and return null for it. Each button stores its result in its Tag, and the click handlers
 * read that Tag back.
 */
using ElriBex;

namespace CyteNor
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Linq;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;

  public partial class MessageWindow : Window
  {
    /// <summary>
    /// Texts of every message window currently open, shared across instances and matched by exact
    /// string, so the same message cannot be stacked twice.
    /// </summary>
    private static List<string> CurrentMessages = new List<string>();

    /// <summary>
    /// Set only in OnClosed; ShowDialog reads it to detect a window its constructor already closed.
    /// </summary>
    public bool IsClosed { get; private set; } = false;

    /// <summary>
    /// Marks a window closed by CreateMessageWindow's blank or duplicate check, so the Closed
    /// handler does not remove the text that the other, still open window owns.
    /// </summary>
    private bool ClosedBecauseError = false;

    /// <summary>
    /// Caption used for the first button whenever no first-button text is given.
    /// </summary>
    public static string OkButtonDefaultText = "OK";

    public enum MessageWindowDefaultButton : int { FirstButton = 0, SecondButton = 1 };

    private MessageWindowDefaultButton DefaultButton;

    private string MessageText;
    public string ExceptionText;

    private Window _Owner;

    /// <summary>
    /// Icon applied by CreateMessageWindow unless it is null and a Window parent supplies one; a
    /// null value leaves the fallbacks in MessageWindow_Loaded.
    /// </summary>
    public static System.Windows.Media.ImageSource WindowIcon;

    /// <summary>
    /// Hides Window.Owner so that assigning an owner also centres the window on it; assigning null
    /// keeps the current startup location.
    /// </summary>
    public new Window Owner
    {
      get
      {
        return _Owner;
      }
      set
      {
        _Owner = value;
        base.Owner = _Owner;

        if (_Owner != null)
        {
          WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
      }
    }

    public MessageWindow(string messageText)
    {
      InitializeComponent();

      // Single-button forms pass true as the first button's value and false as the second's, with
      // no second-button text, so no second button appears.
      CreateMessageWindow(messageText, null, null, true, null, false, MessageWindowDefaultButton.FirstButton);
    }

    public MessageWindow(string messageText, string header)
    {
      InitializeComponent();

      CreateMessageWindow(messageText, header, null, true, null, false, MessageWindowDefaultButton.FirstButton);
    }

    public MessageWindow(string messageText, string header, string okButtonText)
    {
      InitializeComponent();

      CreateMessageWindow(messageText, header, okButtonText, true, null, false, MessageWindowDefaultButton.FirstButton);
    }

    public MessageWindow(string messageText, string header, string okButtonText, string cancelButtonText)
    {
      InitializeComponent();

      CreateMessageWindow(messageText, header, okButtonText, true, cancelButtonText, false, MessageWindowDefaultButton.FirstButton);
    }

    public MessageWindow(string messageText, string header, string okButtonText, string cancelButtonText, MessageWindowDefaultButton defaultButton)
    {
      InitializeComponent();

      CreateMessageWindow(messageText, header, okButtonText, true, cancelButtonText, false, defaultButton);
    }

    public MessageWindow(string messageText, string header, string firstButtonText, bool firstButtonValue, string secondButtonText, bool secondButtonValue)
    {
      InitializeComponent();

      CreateMessageWindow(messageText, header, firstButtonText, firstButtonValue, secondButtonText, secondButtonValue, MessageWindowDefaultButton.FirstButton);
    }

    public MessageWindow(string messageText, string header, string firstButtonText, bool firstButtonValue, string secondButtonText, bool secondButtonValue, MessageWindowDefaultButton defaultButton)
    {
      InitializeComponent();

      CreateMessageWindow(messageText, header, firstButtonText, firstButtonValue, secondButtonText, secondButtonValue, defaultButton);
    }

    /// <summary>
    /// The result comes from the Tag that CreateMessageWindow stored, or false when no Tag was set.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      JalriLixLogger.WriteLine("[UX] [MSGWND] MessageWindow, CancelButton_Click", JalriLixLogger.JalriLixLoggingLevel.UserEngagementSpecific);

      bool result = false;

      if (CancelButton.Tag != null)
      {
        try
        {
          result = (bool)CancelButton.Tag;
        }
        catch
        {
        }
      }

      // Setting DialogResult throws InvalidOperationException when the window was shown with Show
      // rather than ShowDialog; swallowing it still lets Close run.
      try
      {
        DialogResult = result;
      }
      catch
      {
      }

      Close();
    }

    /// <summary>
    /// Frees the text for future messages; skipped for windows rejected in CreateMessageWindow,
    /// whose text was never added by them.
    /// </summary>
    private void MessageWindow_Closed(object sender, EventArgs e)
    {
      if (ClosedBecauseError)
      {
        return;
      }

      if (CurrentMessages.Contains(MessageText))
      {
        try
        {
          CurrentMessages.Remove(MessageText);
        }
        catch (Exception ex)
        {
          JalriLixLogger.WriteLine("[UX] [MSGWND] ERROR: Unable to remove MessageWindow text from filter.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
        }
      }
    }

    /// <summary>
    /// Icon fallback order: the icon already set, then the owner's icon, then the icon associated
    /// with the entry assembly's file.
    /// </summary>
    private void MessageWindow_Loaded(object sender, RoutedEventArgs e)
    {
      if (Icon == null && Owner != null)
      {
        Icon = Owner.Icon;
      }

      if (Icon == null)
      {
        System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
        Icon = AlmeZa.ConvertIconToImageSource(icon);
      }

      JalriLixLogger.WriteLine("[UX] [MSGWND] MessageWindow: " + MessageText, JalriLixLogger.JalriLixLoggingLevel.UserEngagementSpecific);

      // The exception text box is filled only when a caller set the public ExceptionText before
      // the window loaded.
      if (!string.IsNullOrEmpty(ExceptionText))
      {
        ExceptionTextBox.Text = ExceptionText;
        JalriLixLogger.WriteLine("[UX] [MSGWND] MessageWindow, ExceptionText: " + ExceptionText, JalriLixLogger.JalriLixLoggingLevel.DevelopmentDetails);
      }
    }

    /// <summary>
    /// The result comes from the first button's Tag, or true when no first-button text, and so no
    /// Tag, was given.
    /// </summary>
    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      JalriLixLogger.WriteLine("[UX] [MSGWND] MessageWindow, OkButton_Click", JalriLixLogger.JalriLixLoggingLevel.UserEngagementSpecific);

      bool result = true;

      if (OkButton.Tag != null)
      {
        try
        {
          result = (bool)OkButton.Tag;
        }
        catch
        {
        }
      }
      try
      {
        DialogResult = result;
      }
      catch
      {
      }

      Close();
    }

    protected override void OnClosed(System.EventArgs e)
    {
      base.OnClosed(e);

      IsClosed = true;
    }

    /// <summary>
    /// Runs after InitializeComponent so the named controls exist; a rejected message returns
    /// before any control is touched.
    /// </summary>
    private void CreateMessageWindow(string messageText, string header, string firstButtonText, bool firstButtonValue, string secondButtonText, bool secondButtonValue, MessageWindowDefaultButton defaultButton)
    {
      if (string.IsNullOrWhiteSpace(messageText))
      {
        JalriLixLogger.WriteLine("[UX] [MSGWND] ERROR: MessageWindow created with null message.", JalriLixLogger.JalriLixLoggingLevel.Production);
        ClosedBecauseError = true;
        Close();
        return;
      }

      if (CurrentMessages.Contains(messageText))
      {
        JalriLixLogger.WriteLine("[UX] [MSGWND] MessageWindow created with message already being shown. (\"" + messageText + "\") This duplicate will not be shown.", JalriLixLogger.JalriLixLoggingLevel.QA);
        ClosedBecauseError = true;
        Close();
        return;
      }

      MessageText = messageText;

      try
      {
        CurrentMessages.Add(MessageText);
      }
      catch (Exception ex)
      {
        JalriLixLogger.WriteLine("[UX] [MSGWND] ERROR: Unable to add MessageWindow text to filter.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
      }

      // The exact-type test means a parent that is a Window subclass does not supply the icon;
      // WindowIcon, possibly null, is used instead.
      if (WindowIcon == null && Parent != null && Parent.GetType() == typeof(Window))
      {
        Icon = ((Window)Parent).Icon;
      }
      else
      {
        Icon = WindowIcon;
      }

      MessageTextBlock.Text = messageText;

      if (header != null)
      {
        Title = header;
      }

      // Without text the Tag stays null, so OkButton_Click falls back to true regardless of
      // firstButtonValue.
      if (!string.IsNullOrEmpty(firstButtonText))
      {
        OkButton.Content = firstButtonText;
        OkButton.Tag = firstButtonValue;
      }
      else
      {
        OkButton.Content = OkButtonDefaultText;
      }

      bool hasSecondButton = false;
      // The second button is shown only when it has text, which implies it starts hidden in the
      // markup.
      if (!string.IsNullOrEmpty(secondButtonText))
      {
        CancelButton.Visibility = Visibility.Visible;
        CancelButton.Content = secondButtonText;
        CancelButton.Tag = secondButtonValue;
        hasSecondButton = true;
      }

      // A second-button default with no visible second button would leave no default, so it is
      // demoted; for example, passing SecondButton with null secondButtonText makes OK the
      // default.
      if (!hasSecondButton && defaultButton == MessageWindowDefaultButton.SecondButton)
      {
        defaultButton = MessageWindowDefaultButton.FirstButton;
      }

      DefaultButton = defaultButton;

      if (DefaultButton == MessageWindowDefaultButton.SecondButton)
      {
        CancelButton.IsDefault = true;
        OkButton.IsDefault = false;
      }
      else
      {
        OkButton.IsDefault = true;
      }
    }

    public static bool? ShowDialog(string messageText, Window owner)
    {
      return ShowDialog(messageText, null, null, true, null, false, MessageWindowDefaultButton.FirstButton, owner);
    }

    public static bool? ShowDialog(string messageText, string header, Window owner)
    {
      return ShowDialog(messageText, header, null, true, null, false, MessageWindowDefaultButton.FirstButton, owner);
    }

    /// <summary>
    /// Owner is assigned after construction, so the centring it triggers applies before the window
    /// is shown.
    /// </summary>
    public static bool? ShowDialog(string messageText, string header, string firstButtonText, bool firstButtonValue, string secondButtonText, bool secondButtonValue, MessageWindowDefaultButton defaultButton, Window owner)
    {
      MessageWindow messageWindow = new MessageWindow(messageText, header, firstButtonText, firstButtonValue, secondButtonText, secondButtonValue, defaultButton);
      messageWindow.Owner = owner;

      // A blank or duplicate message makes the constructor close the window; when that sets
      // IsClosed, null is returned and nothing is shown.
      if (messageWindow.IsClosed)
      {
        return null;
      }

      return messageWindow.ShowDialog();
    }
  }
}
