/*
 * Maps bound Boolean values to two configurable values of any type for WPF bindings. A ready-made
 * subclass shows an element for true and collapses it for false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace ElriBex
{
    public sealed class ZaltefenBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public ZaltefenBooleanToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }

    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }
        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
          // Null or any non-bool value yields False.
          return value is bool && (bool)value ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
          // Only a value equal to True converts back to true, so with the visibility converter
          // both Hidden and Collapsed become false.
          return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }	
}
