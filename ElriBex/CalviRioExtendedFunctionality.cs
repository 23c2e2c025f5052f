/*
 * Static helpers for WPF code: loose conversion of arbitrary objects into bool, int, double,
 * DateTime and Thickness values, plus small UI utilities for combo box items, visual-tree
 * searches, text measurement and thickness scaling. Each TryParse method first writes a fallback
 * into its out value and returns false on a null input. Most of them then ask
 * CheckValueTypeForConversion whether the source type may be converted at all, and only after that
 * turn the value into text and parse it. Parse exceptions are caught, sometimes logged through
 * JalriLixLogger, and reported as a false return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;

namespace ElriBex
{
    public class CalviRioExtendedFunctionality:ZaltefenBaseClass
    {
        #region Public Functions
        /// <summary>
        /// Gatekeeper for the TryParse methods. It returns true when the source type equals the
        /// target, equals the target's nullable underlying type, or has the same upper-cased name.
        /// Otherwise only sources whose upper-cased type name is in the list below pass. Example: a
        /// DateTime value checked against DateTime? passes through Nullable.GetUnderlyingType,
        /// while a Guid source falls to the default case, is logged at Production level and
        /// rejected. A null type on either side is rejected.
        /// </summary>
        private static bool CheckValueTypeForConversion(Type convertFromType, Type convertToType)
        {
            if (convertFromType == null || convertToType == null)
                return false;

            if (convertFromType == convertToType || convertFromType == Nullable.GetUnderlyingType(convertToType))
                return true;

            // Upper-cased full names from Type.ToString, such as "SYSTEM.INT32"; equal names count
            // as convertible even when the Type objects themselves differ.
            string convertFromValueTypeName = convertFromType.ToString().ToUpperInvariant();
            string convertToValueTypeName = convertToType.ToString().ToUpperInvariant();
            if (convertFromValueTypeName == convertToValueTypeName)
                return true;

            // Only the source type decides the outcome here, not the target: any listed source is
            // accepted for every target, so a string is let through to the bool, double, int,
            // DateTime and Thickness parsers alike.
            switch (convertFromValueTypeName)
            {
                case "STRING":
                case "DOUBLE":
                case "INT":
                case "UINT":
                case "SYSTEM.STRING":
                case "SYSTEM.INT32":
                case "SYSTEM.DOUBLE":
                case "SYSTEM.UINT8":
                case "SYSTEM.UINT16":
                case "SYSTEM.UINT32":
                case "SYSTEM.UINT64":
                    break;

                default:
                    JalriLixLogger.WriteLine("[SQWPF] ERROR: Not handling value type " + convertFromValueTypeName + " in TryParse " + convertToType.ToString(), JalriLixLogger.JalriLixLoggingLevel.Production);
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an item that shows ItemDisplay but carries ItemValue in Tag, so selection
        /// handlers can read the value without parsing the displayed text. When comboBox is null
        /// the item is only returned, not added anywhere.
        /// </summary>
        public static ComboBoxItem CreateComboBoxItem(string ItemDisplay, object ItemValue, ComboBox comboBox)
        {
            ComboBoxItem comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = ItemDisplay;
            comboBoxItem.Tag = ItemValue;
            if (comboBox != null)
                comboBox.Items.Add(comboBoxItem);

            return comboBoxItem;
        }

        /// <summary>
        /// Inserts numberOfSpaces spaces between each pair of characters, with none before the
        /// first or after the last: "abc" with 2 gives "a  b  c". Blank text, single characters and
        /// counts below 1 come back unchanged.
        /// </summary>
        public static string ExpandText(string textToExpand, int numberOfSpaces)
        {
            if (String.IsNullOrWhiteSpace(textToExpand) || textToExpand.Length < 2 || numberOfSpaces < 1)
                return textToExpand;

            // The gap string is built once and reused at every character boundary.
            string spaceString = "";
            for (int i = 0; i < numberOfSpaces; i++)
            {
                spaceString += " ";
            }

            string outputText = "";
            int strLenth = textToExpand.Length;
            for (int i = 0; i < strLenth; i++)
            {
                // The conditional leaves the final character without a trailing gap.
                outputText += textToExpand.Substring(i, 1) + (i == (strLenth - 1) ? "" : spaceString);
            }

            return outputText;
        }

        /// <summary>
        /// Returns the first item of FindVisualChildren, which is the first descendant of the
        /// requested type in depth-first order, or null when none exists. Because the iterator is
        /// lazy, the walk stops at that first match.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj)
where childItem : DependencyObject
        {
            foreach (childItem child in FindVisualChildren<childItem>(obj))
            {
                return child;
            }

            return null;
        }

        /// <summary>
        /// Lazy recursive depth-first walk of the visual tree below depObj: each child is yielded
        /// before its own descendants, and then the walk moves on to the next sibling. depObj
        /// itself is never yielded, and a null root yields nothing. Only visual children reported
        /// by VisualTreeHelper are visited.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Substitutes the marker "[null]" for null, empty or whitespace-only strings; every other
        /// string passes through unchanged.
        /// </summary>
        public static string FormatStringToOutputNulls(string str)
        {
            return (String.IsNullOrWhiteSpace(str) ? "[null]" : str);
        }

        /// <summary>
        /// Measures text as a single unwrapped line with the given typeface and size, and reports
        /// whether it is wider than constrainingWidth. numberOfWraps estimates how many widths of
        /// that size the text spans. A NaN or non-positive width, or empty text, yields false with
        /// zero wraps.
        /// </summary>
        public static bool GetIsTextTrimmed(
            FontFamily fontFamily,
            FontStyle fontStyle,
            FontWeight fontWeight,
            FontStretch fontStretch,
            string text,
            FlowDirection flowDirection,
            double fontSize,
            double constrainingWidth,
            out int numberOfWraps)
        {
            numberOfWraps = 0;

            if (double.IsNaN(constrainingWidth) || constrainingWidth <= 0)
                return false;

            if (string.IsNullOrEmpty(text))
                return false;

            // The black brush only satisfies the FormattedText constructor; the width depends on
            // the text, culture, flow direction, typeface and size.
            Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);

            FormattedText formattedText = new FormattedText(
                text,
                Thread.CurrentThread.CurrentCulture,
                flowDirection,
                typeface,
                fontSize,
                new SolidColorBrush(Colors.Black));

            bool isTrimmed = (formattedText.Width > constrainingWidth);

            if (isTrimmed)
            {
                // Whole multiples are truncated, and a leftover above a tenth adds one. Width 250
                // against 100 gives 2.5, so 3 wraps; width 205 gives 2.05, so 2 wraps. The count
                // is only computed when the text is trimmed.
                double preRoundWraps = formattedText.Width / constrainingWidth;
                numberOfWraps = (int)preRoundWraps;
                if (preRoundWraps - numberOfWraps > 0.1)
                    numberOfWraps = numberOfWraps + 1;
            }

            return isTrimmed;
        }

        /// <summary>
        /// Multiplies each side by scaleFactor, so (2,4,2,4) at 1.5 becomes (3,6,3,6). A NaN
        /// factor, or exactly 1.0, returns the input untouched. Zero and negative factors are
        /// applied as given.
        /// </summary>
        public static Thickness ScaleThickness(Thickness thickness, double scaleFactor)
        {
            if (double.IsNaN(scaleFactor) || scaleFactor == 1.0)
                return thickness;

            return new Thickness()
            {
                Left = thickness.Left * scaleFactor,
                Top = thickness.Top * scaleFactor,
                Right = thickness.Right * scaleFactor,
                Bottom = thickness.Bottom * scaleFactor
            };
        }

        /// <summary>
        /// Same as the overload below, with false as the fallback result.
        /// </summary>
        public static bool TryParseBool(object value, out bool result)
        {
            return TryParseBool(value, false, out result);
        }

        /// <summary>
        /// Accepts a real bool directly, then text or numbers that bool.TryParse understands
        /// ("true", "False"), or the strings "1" and "0". An int 1 becomes "1" and therefore true.
        /// Anything else returns false.
        /// </summary>
        public static bool TryParseBool(object value, bool defaultValue, out bool result)
        {
            // The fallback is written first, so callers get defaultValue back when value is null
            // or its type is rejected.
            result = defaultValue;
            if (value == null)
                return false;

            // A boxed bool is read back through its own text, "True" or "False", which bool.Parse
            // accepts.
            if (value.GetType() == typeof(bool))
            {
                result = bool.Parse(value.ToString());
                return true;
            }
            else if (value.GetType() == typeof(bool) || value.GetType() == typeof(bool?))
            {
                return (bool)value;
            }

            if (!CheckValueTypeForConversion(value.GetType(), typeof(bool)))
                return false;

            try
            {
                string valueStr = value.ToString();
                // bool.TryParse ignores case and surrounding white space, so " TRUE " succeeds;
                // numeric text moves on to the "1" and "0" checks.
                if (bool.TryParse(valueStr, out result))
                    return true;
                else if (valueStr.ToUpperInvariant() == "1")
                {
                    result = true;
                    return true;
                }
                else if (valueStr.ToUpperInvariant() == "0")
                {
                    result = false;
                    return true;
                }
                else
                {
                    // Any other text makes bool.Parse throw, and the catch below turns that into a
                    // false return.
                    result = bool.Parse(valueStr);
                    return true;
                }
            }
            catch { /* ignore exception, try another method */ }

            return false;
        }

        /// <summary>
        /// Tries progressively looser parses and stops at the first that yields a date. The order
        /// is Convert.ToDateTime with the invariant culture, then with the current culture, then
        /// DateTime.TryParse, and finally manual reordering of three delimited components. Each
        /// failed step is logged at Verbose level. When all of them fail, result stays null and
        /// false is returned.
        /// </summary>
        public static bool TryParseDateTime(object value, out DateTime? result)
        {
            result = null;
            if (value == null)
                return false;

            // A DateTime source passes because DateTime? unwraps to DateTime in the check; strings
            // pass through the accepted source list.
            if (!CheckValueTypeForConversion(value.GetType(), typeof(DateTime?)))
                return false;

            string valueStr = value.ToString();

            try
            {
                // A boxed DateTime is returned as is; text is parsed with the format rules of the
                // given culture.
                DateTime outputValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                result = outputValue;
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("   Unable to convert with invariant culture: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                result = null;
            }

            if (result != null)
                return true;

            try
            {
                DateTime outputValue = Convert.ToDateTime(value, CultureInfo.CurrentCulture);
                result = outputValue;
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("   Unable to convert with current culture: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                result = null;
            }

            if (result != null)
                return true;

            try
            {
                DateTime outputValue;
                // Culture-sensitive parse with the current culture that reports failure instead of
                // throwing.
                if (DateTime.TryParse(valueStr, out outputValue))
                {
                    result = outputValue;
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("   Unable to TryParse: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                result = null;
            }

            if (result != null)
                return true;

            // Keeps only the text up to and including the first space, dropping a time part:
            // "13.05.2020 10:00" becomes "13.05.2020 ", with the space still on the end.
            if (valueStr.Contains(" "))
                valueStr = valueStr.Substring(0, valueStr.IndexOf(" ") + " ".Length);

            string[] dateComponents = null;
            string[] delimiters = { "/", ".", "-" };
            // Every delimiter is checked, and each later match overwrites dateComponents, so with
            // mixed separators the last listed one present wins. For example, "2020-05/13" ends up
            // split on "-" into two pieces.
            foreach (string delimiter in delimiters)
            {
                if (valueStr.Contains(delimiter))
                {
                    JalriLixLogger.WriteLine("   Date contains " + delimiter, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                    dateComponents = valueStr.Split(delimiter.ToCharArray()[0]);
                }                
            }
            // Only an exact three-way split is reordered. No delimiter at all, or two or four
            // pieces, lands in the else branch and returns false.
            if (dateComponents != null && dateComponents.Length == 3)
            {
                string value1 = dateComponents[0];
                string value2 = dateComponents[1];
                string value3 = dateComponents[2];
                // For each delimiter, the three pieces are rejoined in six orders and parsed with
                // the current culture. With pieces 13, 05 and 2020, the first string tried is
                // "05/13/2020". That makes up to eighteen attempts, and the first string the
                // current culture accepts is returned.
                foreach (string delimiter in delimiters)
                {
                    JalriLixLogger.WriteLine("   Delim for conversion: " + delimiter, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                    try
                    {
                        DateTime convertedDateTime = Convert.ToDateTime(value2 + delimiter + value1 + delimiter + value3);
                        result = convertedDateTime;
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("   Unable to convert (M D Y): " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                        result = null;
                    }

                    if (result != null)
                        return true;

                    try
                    {
                        DateTime convertedDateTime = Convert.ToDateTime(value1 + delimiter + value2 + delimiter + value3);
                        result = convertedDateTime;
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("   Unable to convert (D M Y): " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                        result = null;
                    }

                    if (result != null)
                        return true;

                    try
                    {
                        DateTime convertedDateTime = Convert.ToDateTime(value3 + delimiter + value2 + delimiter + value1);
                        result = convertedDateTime;
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("   Unable to convert (Y M D): " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                        result = null;
                    }

                    if (result != null)
                        return true;

                    try
                    {
                        DateTime convertedDateTime = Convert.ToDateTime(value3 + delimiter + value1 + delimiter + value2);
                        result = convertedDateTime;
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("   Unable to convert (Y D M): " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                        result = null;
                    }

                    if (result != null)
                        return true;

                    try
                    {
                        DateTime convertedDateTime = Convert.ToDateTime(value1 + delimiter + value3 + delimiter + value2);
                        result = convertedDateTime;
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("   Unable to convert (D Y M): " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                        result = null;
                    }

                    if (result != null)
                        return true;

                    try
                    {
                        DateTime convertedDateTime = Convert.ToDateTime(value2 + delimiter + value3 + delimiter + value1);
                        result = convertedDateTime;
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("   Unable to convert (M Y D): " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                        result = null;
                    }

                    if (result != null)
                        return true;
                }
            }
            else
            {
                JalriLixLogger.WriteLine("   Too many delimited values to convert into date: " + valueStr, JalriLixLogger.JalriLixLoggingLevel.Verbose);
            }

            return false;
        }

        /// <summary>
        /// The value is turned into text and parsed with the invariant culture, allowing
        /// floating-point forms and thousands separators, so "1,234.5" gives 1234.5 and "1e3" gives
        /// 1000. NaN serves as the failure marker, so text that parses to NaN is also reported as
        /// false.
        /// </summary>
        public static bool TryParseDouble(object value, out double result)
        {
            result = double.NaN;
            if (value == null)
                return false;

            if (!CheckValueTypeForConversion(value.GetType(), typeof(double)))
                return false;

            string valueStr = Convert.ToString(value, CultureInfo.InvariantCulture);

            try
            {
                double resultInt = double.NaN;
                double nanCheck = resultInt;
                if (double.TryParse(valueStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out resultInt))
                {
                    if (resultInt == nanCheck)
                    {
                        if (resultInt.ToString() == value.ToString())
                        {
                            result = resultInt;
                        }
                    }
                    else
                    {
                        result = resultInt;
                    }
                }
            }
            catch (Exception ex)
            {
                result = double.NaN;
            }

            // Success is judged by the result not being NaN, rather than by the TryParse return
            // value.
            if (!double.IsNaN(result))
                return true;

            return false;
        }

        /// <summary>
        /// Parses the value's text with int.TryParse under the current culture. On any failure,
        /// result keeps defaultValue and false is returned. A double 3.5 becomes "3.5" and is
        /// rejected rather than truncated.
        /// </summary>
        public static bool TryParseInt(object value, int defaultValue, out int result)
        {
            result = defaultValue;
            if (value == null)
                return false;

            // The check is against int? rather than int; an int source passes through the nullable
            // unwrap in the check.
            if (!CheckValueTypeForConversion(value.GetType(), typeof(int?)))
                return false;

            string valueStr = value.ToString();

            try
            {
                int resultInt = int.MinValue;
                int nanCheck = resultInt;
                // int.MinValue doubles as a sentinel. A parsed value equal to it is accepted only
                // when its text matches the input text exactly, so "-2147483648" succeeds while "
                // -2147483648" with spaces parses to the same number but is rejected.
                if (int.TryParse(value.ToString(), out resultInt))
                {
                    if (resultInt == nanCheck)
                    {
                        if (resultInt.ToString() == value.ToString())
                        {
                            result = resultInt;
                            return true;
                        }
                    }
                    else
                    {
                        result = resultInt;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                result = defaultValue;
            }

            return false;
        }

        /// <summary>
        /// Reads a WPF-style thickness from text: one number for all sides, "left,top" for a
        /// symmetric pair, or "left,top,right,bottom". For example, "5,10" yields Left 5, Top 10,
        /// Right 5, Bottom 10. Three pieces, an empty piece, or any piece double.TryParse rejects
        /// returns false with a null result. The numbers are parsed with the current culture,
        /// unlike in TryParseDouble.
        /// </summary>
        public static bool TryParseMargin(object value, out Thickness? result)
        {
            result = null;
            if (value == null)
                return false;

            if (!CheckValueTypeForConversion(value.GetType(), typeof(Thickness?)))
                return false;

            string horizontalAlignmentString = value.ToString();            

            if (string.IsNullOrEmpty(horizontalAlignmentString))
                return false;

            horizontalAlignmentString = horizontalAlignmentString.Trim();
            if (string.IsNullOrEmpty(horizontalAlignmentString))
                return false;

            double left = double.NaN;
            double top = double.NaN;
            double right = double.NaN;
            double bottom = double.NaN;

            if (horizontalAlignmentString.Contains(","))
            {
                string[] parts = horizontalAlignmentString.Split(',');
                // The piece count is checked before indexing, so parts[2] and parts[3] are only
                // touched in the four-piece case.
                if (!(parts.Length == 2 || parts.Length == 4))
                    return false;

                parts[0] = parts[0].Trim();
                parts[1] = parts[1].Trim();
                if (string.IsNullOrEmpty(parts[0]) || string.IsNullOrEmpty(parts[1]))
                    return false;

                if (!double.TryParse(parts[0].Trim(), out left) || double.IsNaN(left))
                    return false;

                if (!double.TryParse(parts[1], out top) || double.IsNaN(top))
                    return false;

                if (parts.Length == 2)
                {
                    right = left;
                    bottom = top;
                }
                else
                {
                    parts[2] = parts[2].Trim();
                    parts[3] = parts[3].Trim();

                    if (string.IsNullOrEmpty(parts[2]) || string.IsNullOrEmpty(parts[3]))
                        return false;

                    if (!double.TryParse(parts[2], out right) || double.IsNaN(right))
                        return false;

                    if (!double.TryParse(parts[3], out bottom) || double.IsNaN(bottom))
                        return false;
                }
            }
            else
            {
                if (!double.TryParse(horizontalAlignmentString, out left) || double.IsNaN(left))
                    return false;

                top = left;
                right = left;
                bottom = left;
            }


            if (!(double.IsNaN(left) || double.IsNaN(right) || double.IsNaN(top) || double.IsNaN(bottom)))
            {
                result = new Thickness(left, top, right, bottom);
            }

            if (result != null)
                return true;

            return false;
        }

        /// <summary>
        /// Works like TryParseInt, including the int.MinValue text check, but reports failure with
        /// a null result instead of a caller-supplied default.
        /// </summary>
        public static bool TryParseNullableInt(object value, out int? result)
        {
            result = null;
            if (value == null)
                return false;

            if (!CheckValueTypeForConversion(value.GetType(), typeof(int?)))
                return false;

            string valueStr = value.ToString();            

            try
            {
                int resultInt = int.MinValue;
                int nanCheck = resultInt;
                if (int.TryParse(value.ToString(), out resultInt))
                {
                    if (resultInt == nanCheck)
                    {
                        if (resultInt.ToString() == value.ToString())
                        {
                            result = resultInt;
                        }
                    }
                    else
                    {
                        result = resultInt;
                    }
                }
            }
            catch (Exception ex)
            {
                result = null;
            }

            if (result != null)
                return true;

            return false;
        }
        #endregion Public Functions
    }
}
