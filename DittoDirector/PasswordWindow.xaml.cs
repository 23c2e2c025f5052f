/*
 * Shows a dialog that collects a moderator credential for a named room. The constructor uses the
 * security type to choose between four numeric code boxes (on-screen or one-time code) and a
 * password field. The code boxes are linked by their Tag values "1" to "4": typing moves focus
 * forward, and the arrow, Backspace and Delete keys move between boxes or clear them. GetPassword
 * sets Password and closes the window, while Cancel closes it with Password still null.
 */
using DittoDirectorNative;
using CyteNor;
using ElriBex;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DittoDirector
{
    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : Window
    {
        string PWText = null;
        public DTNRemoteSecurityType SecurityType = DTNRemoteSecurityType.None;
        public string RoomName = null;
        /// <summary>
        /// Stays null unless GetPassword accepts an entry, so a null value after closing means no
        /// credential was taken.
        /// </summary>
        public string Password = null;
        public bool SavePassword = false;

        public PasswordWindow(DTNRemoteSecurityType securityType, string roomName)
        {
            InitializeComponent();
            RoomName = roomName;
            SecurityType = securityType;
            // RoomName keeps the raw name, and only this local copy is converted for display in
            // the prompt.
            roomName = AlmeZa.ConvertSpecialChars(roomName);
            ApplyLocalization();
            Activated += PasswordWindow_Activated;

            // Any other security type, including None, falls through to the password field.
            if ((securityType == DTNRemoteSecurityType.OnScreenCode) || (securityType == DTNRemoteSecurityType.OneTimeCode))
            {
                Title = "Moderator Code";
                PromptText.Text = "Please enter the on-screen moderator code for " + roomName + " once it appears."; // English Only
                PasswordGrid.Visibility = Visibility.Collapsed;
                PINGrid.Visibility = Visibility.Visible;
            }
            else
            {
                Title = "Moderator Password";
                PromptText.Text = "Please enter the moderator password provided by your organization's Ditto admin."; // English Only
                PasswordGrid.Visibility = Visibility.Visible;
                PINGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            GetPassword();
        }

        private void PasswordField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                GetPassword();
            }
        }

        private void PasswordWindow_Activated(object sender, EventArgs e)
        {
            // Unsubscribes itself, so this handler runs only on the first activation.
            Activated -= PasswordWindow_Activated;
        }

        private void PINTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space and minus are swallowed so they never reach the numeric box.
            switch (e.Key)
            {
                case Key.Space: case Key.Subtract: case Key.OemMinus:
                    e.Handled = true;
                    return;
            }

            // Only these four keys get custom handling, and all other keys fall through to the
            // box's normal input.
            switch (e.Key)
            {
                case Key.Back: case Key.Delete: case Key.Left: case Key.Right:
                    break;
                default:
                    return;
            }

            // Exact type comparison, so a subclass of NumericTextBox is ignored here.
            if ((sender == null) || (sender.GetType() != typeof(NumericTextBox)))
            {
                return;
            }

            NumericTextBox tb = (NumericTextBox)sender;
            if (!tb.IsEnabled || (tb.Tag == null))
            {
                return;
            }

            string tagString = tb.Tag.ToString();
            NumericTextBox tbPrevious = null;
            NumericTextBox tbNext = null;

            // Box 1 has no previous box and box 4 has no next one, and an unrecognised tag leaves
            // both null.
            switch (tagString)
            {
                case "1":
                    tbNext = PIN2TextBox;
                    break;
                case "2":
                    tbPrevious = PIN1TextBox;
                    tbNext = PIN3TextBox;
                    break;
                case "3":
                    tbPrevious = PIN2TextBox;
                    tbNext = PIN4TextBox;
                    break;
                case "4":
                    tbPrevious = PIN3TextBox;
                    break;
            }

            switch (e.Key)
            {
                case Key.Back:
                    // In a box that still has text, Backspace is left unhandled so the box deletes
                    // its own character. Only an empty box jumps back and clears the previous box.
                    if (!string.IsNullOrWhiteSpace(tb.Text) || (tbPrevious == null))
                    {
                        return;
                    }
                    tbPrevious.Focus();
                    // While the box is disabled, PINTextBox_TextChanged returns early at its
                    // IsEnabled check, so clearing the text triggers no focus move.
                    tbPrevious.IsEnabled = false;
                    tbPrevious.Text = null;
                    tbPrevious.IsEnabled = true;
                    break;
                case Key.Delete:
                    tb.IsEnabled = false;
                    tb.Text = null;
                    tb.IsEnabled = true;
                    break;
                case Key.Left:
                    if (tbPrevious == null)
                    {
                        return;
                    }
                    tbPrevious.Focus();
                    break;
                case Key.Right:
                    if (tbNext == null)
                    {
                        return;
                    }
                    tbNext.Focus();
                    break;
            }

            // Reached only after a navigation or clear step, and it suppresses the key's default
            // action. The early returns above leave the key unhandled.
            e.Handled = true;
        }

        private void PINTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((sender == null) || (sender.GetType() != typeof(NumericTextBox)))
            {
                return;
            }

            NumericTextBox tb = (NumericTextBox)sender;
            if (!tb.IsEnabled || (tb.Tag == null))
            {
                return;
            }

            string tagString = tb.Tag.ToString();
            NumericTextBox tbNext = null;

            switch (tagString)
            {
                case "1":
                    tbNext = PIN2TextBox;
                    break;
                case "2":
                    tbNext = PIN3TextBox;
                    break;
                case "3":
                    tbNext = PIN4TextBox;
                    break;
            }

            // Once a box gets non-blank text, focus advances to the next box. Box 4 has no next
            // box, so focus stays there.
            if (!string.IsNullOrWhiteSpace(tb.Text))
            {
                if (tbNext == null)
                {
                    return;
                }
                tbNext.Focus();
            }
        }

        private void ApplyLocalization()
        {
        }

        private void GetPassword()
        {
            string pinPW = null;
            bool display = ((SecurityType == DTNRemoteSecurityType.OnScreenCode) || (SecurityType == DTNRemoteSecurityType.OneTimeCode));
            if (display)
            {
                // Empty boxes add nothing: for example "1", "2", "" and "4" give "124", which is
                // rejected below because it is shorter than four.
                pinPW = PIN1TextBox.Text + PIN2TextBox.Text + PIN3TextBox.Text + PIN4TextBox.Text;
            }
            else
            {
                pinPW = PasswordField.Password;
            }

            // A blank entry returns without closing, so the user can try again.
            if (string.IsNullOrWhiteSpace(pinPW))
            {
                return;
            }

            if (display)
            {
                // Only a minimum length of four is checked for codes. Passwords have no length
                // check.
                if (pinPW.Length < 4)
                {
                    return;
                }
            }

            Password = pinPW;

            Close();
        }
    }
}
