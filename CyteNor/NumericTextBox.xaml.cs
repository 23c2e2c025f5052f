/*
 * Restricts a TextBox to decimal input. Its dependency properties set the allowed sign, decimal
 * places, significant digits and value range. OnPropertyChanged keeps these settings consistent
 * with each other and with the NumberStyles used for parsing. OnPreviewTextInput builds the text
 * that a keystroke would produce and blocks it unless TextIsValid accepts it. The TextChanged
 * handler clears any text that still fails, such as text set by code or pasted. TextIsValid also
 * sets HasError for a value past a bound it still lets the user keep typing toward.
 */
using System.Collections.Generic;

namespace CyteNor
{
  using System.Globalization;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System;
  using ElriBex;

  public partial class NumericTextBox : TextBox
  {
    public static readonly DependencyProperty AllowDecimalProperty = DependencyProperty.Register("AllowDecimal", typeof(Boolean), typeof(NumericTextBox), new PropertyMetadata(true));

    public static readonly DependencyProperty MaxSignificantDigitsProperty = DependencyProperty.Register("MaxSignificantDigits", typeof(int?), typeof(NumericTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty DataPrecisionProperty = DependencyProperty.Register("DataPrecision", typeof(int?), typeof(NumericTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty AllowNegativeNumbersProperty = DependencyProperty.Register("AllowNegativeNumbers", typeof(Boolean), typeof(NumericTextBox), new PropertyMetadata(true));
    public static readonly DependencyProperty DecimalPlacesAllowedProperty = DependencyProperty.Register("DecimalPlacesAllowed", typeof(int), typeof(NumericTextBox), new PropertyMetadata(12));

    public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(decimal?), typeof(NumericTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(decimal?), typeof(NumericTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(Boolean), typeof(NumericTextBox), new PropertyMetadata(false));

    public bool AllowDecimal
    {
      get { return (bool)GetValue(AllowDecimalProperty); }
      set { SetValue(AllowDecimalProperty, value); }
    }

    public int? MaxSignificantDigits
    {
      get { return (int?)GetValue(MaxSignificantDigitsProperty); }
      set { SetValue(MaxSignificantDigitsProperty, value); }
    }

    public int? DataPrecision
    {
      get { return (int?)GetValue(DataPrecisionProperty); }
      set { SetValue(DataPrecisionProperty, value); }
    }

    public bool AllowNegativeNumbers
    {
      get { return (bool)GetValue(AllowNegativeNumbersProperty); }
      set { SetValue(AllowNegativeNumbersProperty, value); }
    }

    public int DecimalPlacesAllowed
    {
      get { return (int)GetValue(DecimalPlacesAllowedProperty); }
      set { SetValue(DecimalPlacesAllowedProperty, value); }
    }

    public decimal? MinValue
    {
      get { return (decimal?)GetValue(MinValueProperty); }
      set { SetValue(MinValueProperty, value); }
    }

    public decimal? MaxValue
    {
      get { return (decimal?)GetValue(MaxValueProperty); }
      set { SetValue(MaxValueProperty, value); }
    }

    public bool HasError
    {
      get { return (bool)GetValue(HasErrorProperty); }
      set { SetValue(HasErrorProperty, value); }
    }

    /// <summary>
    /// Yields the minimum-value message while HasError is set and an empty string otherwise.
    /// </summary>
    public string ValidationToolTipText
    {
      get
      {
        if (HasError)
        {
          return string.Format("The value must be greater than or equal to {0}", MinValue.ToString());
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// Parsing style handed to Decimal.TryParse; OnPropertyChanged adds or removes the
    /// decimal-point and leading-sign flags as AllowDecimal and AllowNegativeNumbers change.
    /// </summary>
    private NumberStyles _currentNumberStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
    public NumberStyles CurrentNumberStyle
    {
      get
      {
        return _currentNumberStyle;
      }

      set
      {
        _currentNumberStyle = value;
      }
    }

    /// <summary>
    /// Captured from the current culture when the control is constructed and used for all separator
    /// and sign tests in TextIsValid.
    /// </summary>
    private string _DecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
    private string _NegativeSign = NumberFormatInfo.CurrentInfo.NegativeSign;

    public NumericTextBox()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Parses with the current culture; empty or unparsable text gives null instead of an
    /// exception.
    /// </summary>
    public decimal? GetValue()
    {
      try
      {
        return Convert.ToDecimal(Text);
      }
      catch
      {
      }

      return null;
    }

    public bool SuppressTouchScreenPopUp { get; set; }
    
    /// <summary>
    /// Setting one property here can set others, which re-enters this method; for example,
    /// DataPrecision 3 sets AllowDecimal true and DecimalPlacesAllowed 3, which re-runs the
    /// DecimalPlacesAllowed branch.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      if (e.Property == AllowDecimalProperty)
      {
        if (AllowDecimal)
        {
          CurrentNumberStyle |= NumberStyles.AllowDecimalPoint;
        }
        else
        {
          CurrentNumberStyle &= ~NumberStyles.AllowDecimalPoint;
        }
      }
      else if (e.Property == DataPrecisionProperty)
      {
        if (!DataPrecision.HasValue || DataPrecision <= 0)
        {
          AllowDecimal = false;
        }
        else
        {
          AllowDecimal = true;
          DecimalPlacesAllowed = DataPrecision.Value;
        }
      }
      else if (e.Property == AllowNegativeNumbersProperty)
      {
        if (AllowNegativeNumbers)
        {
          CurrentNumberStyle |= NumberStyles.AllowLeadingSign;
        }
        else
        {
          CurrentNumberStyle &= ~NumberStyles.AllowLeadingSign;
        }
      }
      else if (e.Property == DecimalPlacesAllowedProperty)
      {
        // Negative values are clamped to 0, and 0 places turns AllowDecimal off.
        DecimalPlacesAllowed = DecimalPlacesAllowed >= 0 ? DecimalPlacesAllowed : 0;
        AllowDecimal = DecimalPlacesAllowed > 0;
      }
      else if (e.Property == MinValueProperty)
      {
        // A null MinValue makes the comparison false, so negatives are allowed; MinValue 0 or more
        // forbids them.
        AllowNegativeNumbers = !(MinValue >= 0);
      }
      else if (e.Property == MaxValueProperty)
      {
        // Negatives stay allowed if the maximum itself is negative; for example, MinValue 5 with
        // MaxValue -3 still allows the sign.
        AllowNegativeNumbers = MaxValue < 0 || !(MinValue >= 0);
      }

      if (MaxSignificantDigits.HasValue)
        SetTextBoxSize();
    }

    /// <summary>
    /// Blocking is done by setting Handled; when the selection is out of range, the exception is
    /// logged and the keystroke is let through unchecked.
    /// </summary>
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
      string text = "";

      try
      {
        if (this.SelectionLength == 0)
        {
          if (this.SelectionStart < 0)
          {
            this.SelectionStart = 0;
          }
          else if (this.SelectionStart > this.Text.Length)
          {
            this.SelectionStart = this.Text.Length;
          }

          text = this.Text.Insert(this.SelectionStart, e.Text);
        }
        else
        {
          // Replacing a selection: for text "1234" with "23" selected and "9" typed, the candidate
          // is "194".
          text = this.Text.Remove(this.SelectionStart, this.SelectionLength).Insert(this.SelectionStart, e.Text);
        }

        e.Handled = !TextIsValid(this, text);
      }
      catch (ArgumentOutOfRangeException aoore)
      {
        JalriLixLogger.WriteLine("NumericTextBox Exception: " + aoore.Message);
      }

      base.OnPreviewTextInput(e);
    }

    public static bool TextIsValid(NumericTextBox control, string text)
    {
      return TextIsValid(control, text, control.CurrentNumberStyle, CultureInfo.CurrentCulture);
    }

    public static bool TextIsValid(NumericTextBox control, string text, NumberStyles numberStyle, IFormatProvider formatProvider)
    {
      decimal result = 0;

      // A lone negative sign is accepted so the user can start typing a negative number.
      if (control.AllowNegativeNumbers && text == control._NegativeSign)
      {
        return true;
      }

      // A leading separator is padded so it parses, for example ".5" becomes "0.5"; the added zero
      // then counts toward the digit limit below.
      if (text.StartsWith(control._DecimalSeparator))
      {
        text = "0" + text;
      }

      if (text == control._NegativeSign + control._DecimalSeparator)
      {
        text = control._NegativeSign + "0" + control._DecimalSeparator;
      }

      if (!Decimal.TryParse(text, numberStyle, formatProvider, out result))
      {
        return false;
      }

      // Counts every character after the first separator; for example "1.234" gives 3 and is
      // rejected when DecimalPlacesAllowed is 2. When AllowDecimal is off, the style lacks
      // AllowDecimalPoint and TryParse has already failed.
      if (control.AllowDecimal && text.IndexOf(control._DecimalSeparator) > -1)
      {
        int count = 0;

        for (int i = text.IndexOf(control._DecimalSeparator) + 1; i < text.Length; i++)
        {
          count += 1;
        }

        if (count > control.DecimalPlacesAllowed)
        {
          return false;
        }
      }

      if (control.MaxSignificantDigits.HasValue && control.MaxSignificantDigits > 0)
      {
        // Counts the characters left after removing the separator and sign; for example "-12.5"
        // gives 3.
        int digitCount = text.Replace(control._DecimalSeparator, string.Empty).Replace(control._NegativeSign, string.Empty).Length;

        if (digitCount > control.MaxSignificantDigits.Value)
        {
          return false;
        }

        if (control.DataPrecision.HasValue && control.DataPrecision > 0)
        {
          // Integer digits are what remain after the decimal places; for example
          // MaxSignificantDigits 5 and DataPrecision 2 give 3, so the integer part must lie within
          // -999 to 999.
          int integerDigits = control.MaxSignificantDigits.Value - control.DataPrecision.Value;
          long integerPart = (long)result;
          long maximum = integerDigits > 0 ? long.Parse("".PadRight(integerDigits, '9')) : 0;
          long minimum = integerDigits > 0 ? long.Parse("-".PadRight(integerDigits + 1, '9')) : 0;

          if (integerPart > maximum || integerPart < minimum)
          {
            return false;
          }
        }
      }

      Nullable<bool> greaterThanMinimum = true;
      if (control.MinValue.HasValue)
      {
        // A positive minimum still accepts smaller values with HasError set, so "1" can be typed
        // on the way to a minimum of 10; a minimum of zero or less rejects values below it
        // outright.
        if (control.MinValue.GetValueOrDefault() > 0)
        {
          if (result < control.MinValue)
          {
            control.HasError = true;
            return true;
          }
        }

        control.HasError = false;
        greaterThanMinimum = result >= control.MinValue;
      }

      Nullable<bool> greaterThanMaximum = true;
      if (control.MaxValue.HasValue)
      {
        // The mirror case: a negative maximum accepts larger values with HasError set, so "-1" can
        // be typed on the way to -10.
        if (control.MaxValue.GetValueOrDefault() < 0)
        {
          if (result > control.MaxValue)
          {
            control.HasError = true;
            return true;
          }
        }

        control.HasError = false;
        greaterThanMaximum = result <= control.MaxValue;
      }

      return greaterThanMinimum == true && greaterThanMaximum == true;
    }

    /// <summary>
    /// Catches text that did not pass through OnPreviewTextInput; any failing value is cleared
    /// rather than trimmed.
    /// </summary>
    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (!TextIsValid(this, Text))
      {
        Text = "";
      }
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseDown(e);
    }


    /// <summary>
    /// Width follows the digit limit plus one character for a separator; for example 6 digits with
    /// decimals gives 7 characters and width 55, and more than 15 characters gives automatic width
    /// with a minimum of 130.
    /// </summary>
    private void SetTextBoxSize()
    {
      if (MaxSignificantDigits > 0)
      {
        HorizontalAlignment = HorizontalAlignment.Left;

        int characters = MaxSignificantDigits.Value;

        if (AllowDecimal)
        {
          characters += 1;
        }

        if (characters <= 3)
        {
          Width = 35;
        }
        else if (characters <= 7)
        {
          Width = 55;
        }
        else if (characters <= 10)
        {
          Width = 75;
        }
        else if (characters <= 15)
        {
          Width = 110;
        }
        else
        {
          MinWidth = 130;
          Width = Double.NaN;
        }
      }
    }

    /// <summary>
    /// Pads the text to DataPrecision decimal places; for example precision 2 turns "3.5" into
    /// "3.50". Text that does not parse is left unchanged.
    /// </summary>
    private void FormatText(NumericTextBox control)
    {
      if (control.AllowDecimal)
      {
        if (control.DataPrecision.HasValue && control.DataPrecision > 0)
        {
          decimal value;
          if (!Decimal.TryParse(control.Text, out value))
          {
            return;
          }

          string zeros = string.Empty;
          zeros = zeros.PadRight(control.DataPrecision.Value, '0');
          string format = "{0:0." + zeros + "}";

          control.Text = string.Format(format, value);
        }
      }
    }

    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
    }
  }
}
