/*
 * Holds WPF value converters used by control templates and bindings. Four of them turn values into
 * visuals: a nullable bool into one of three brushes, a boolean into Hidden or Visible, a double
 * into a scaled number, and a height into a top margin. The other three fill placeholders in a
 * text passed as ConverterParameter. The sources are a comma-separated value, an integer list
 * parsed by Int32CollectionConverter, or an equipment number together with such a list. Every
 * ConvertBack throws NotImplementedException, so all seven work in one direction only.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using AlarmCenter.DataCenter;
using System.Windows.Media;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// Expects ConverterParameter to be an object array of at least three brushes, in true, false,
    /// null order.
    /// </summary>
    public class FillBoolNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a boxed bool, including null or the string "True", leaves this
            // null and so selects the third brush.
            bool? _value = null;
            if (value is bool)
            {
                _value = System.Convert.ToBoolean(value);
            }
            // The cast throws InvalidCastException if the parameter is not an object array. A null
            // parameter passes the cast, and the converter then returns null.
            object[] param = (object[])parameter;
            if (param != null)
            {
                Brush trueValue = param[0] as Brush;
                Brush falseValue = param[1] as Brush;
                // An entry that is not a Brush becomes null through the as cast, so that state
                // yields no brush.
                Brush nullValue = param[2] as Brush;

                if (_value == true)
                {
                    return trueValue;
                }
                else if (_value == false)
                {
                    return falseValue;
                }
                else
                {
                    return nullValue;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Both value and parameter must be boxed doubles, because the unboxing casts fail on anything
    /// else, including a string parameter. For example, value 200 with parameter 0.5 returns 100.
    /// </summary>
    public class DoubleScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            double control = (double)value;
            double scale = (double)parameter;
            return control * scale;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns a top-only margin of 3% of the bound height. For example, a height of 200 gives
    /// Thickness(0, 6, 0, 0).
    /// </summary>
    public class Height2MarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            double height = (double)value;
            return new Thickness(0, height * 0.03, 0, 0);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// True maps to Hidden, which keeps the element's layout space, and false maps to Visible.
    /// </summary>
    public class BaseHideConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToBoolean accepts bools, numbers (any nonzero value is true) and the strings
            // "True" and "False"; null converts to false and so gives Visible. Any other input
            // throws, the exception is swallowed, and the converter returns null.
            try
            {
                bool i = System.Convert.ToBoolean(value);
                if (i)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Parses the bound value's text as an Int32Collection. It then returns whatever
    /// GWControlStatic.SubstituteBrireraNi makes of the ConverterParameter text and that list.
    /// </summary>
    public class BrireraNiConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.Int32Collection myQueryNoCollection = new System.Windows.Media.Int32Collection();
            // A null value leaves the collection empty. A conversion that yields something other
            // than an Int32Collection also leaves it empty.
            if (value != null)
            {
                System.Windows.Media.Int32CollectionConverter myconvert = new System.Windows.Media.Int32CollectionConverter();
                myQueryNoCollection = myconvert.ConvertFromString(value.ToString()) as System.Windows.Media.Int32Collection;
                if (myQueryNoCollection == null)
                {
                    myQueryNoCollection = new System.Windows.Media.Int32Collection();
                }
            }

            // ToString is called on the parameter directly, so ConverterParameter must be set.
            string tip = parameter.ToString();
            tip = GWControlStatic.SubstituteBrireraNi(tip, myQueryNoCollection);
            return tip;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Splits the bound value on commas and replaces placeholders in the ConverterParameter text
    /// with items from that list.
    /// </summary>
    public class BrireraTiConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string[] mLstTxList = value == null ? new string[] { } : value.ToString().Split(new char[] { ',' });

            string tooltip = parameter.ToString();
            // Each pass takes the first occurrence of GWControlStatic.BrireraTi through the next
            // '%' as the placeholder. The number is read from the part between its first two '%'
            // characters, after skipping BrireraTi.Length - 1 characters, and is used as a 1-based
            // index. For example, with value "a,b,c", number 2 gives index 1 and selects "b",
            // while number 4 is out of range.
            while (tooltip.Contains(GWControlStatic.BrireraTi))
            {
                int bk = tooltip.IndexOf(GWControlStatic.BrireraTi);
                int bk1 = tooltip.IndexOf('%', bk + 1);
                if (bk1 == -1)
                {
                    // A prefix with no later '%' ends the loop and leaves the rest of the text
                    // unchanged.
                    break;
                }
                string repStr = tooltip.Substring(bk, bk1 - bk + 1);
                string[] strSplit = repStr.Split(new char[] { '%' });
                int bh;
                // When the digits do not parse, TryParse leaves bh at 0. That gives index -1, an
                // empty replacement and a log entry.
                int.TryParse(strSplit[1].Substring(GWControlStatic.BrireraTi.Length - 1), out bh);
                int index = bh - 1;
                string text = string.Empty;
                if (index < mLstTxList.Length && index >= 0)
                {
                    text = mLstTxList[index];
                }
                else
                {
                    // The log entry records the whole text, the placeholder and the number that
                    // was not found.
                    AlarmCenter.DataCenter.DataCenter.WriteLogFile(string.Format("设备模板表达式{0}中的占位符{1}格式错误，TxList中不存在第{2}个字符串。", tooltip, repStr, bh));
                }

                // Every copy of this placeholder is replaced at once, either with the list item or
                // with an empty string.
                tooltip = tooltip.Replace(repStr, text);
            }
            return tooltip;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Takes an equipment number in values[0] and a list in values[1], which is parsed the same way
    /// as in BrireraNiConverter, and fills both into the ConverterParameter text.
    /// </summary>
    public class BrireraEquipNo_NiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing cast: values[0] must be a boxed int, or this line throws.
            int equipNo = (int)values[0];

            System.Windows.Media.Int32Collection myNiCollection = new System.Windows.Media.Int32Collection();
            if (values[1] != null)
            {
                System.Windows.Media.Int32CollectionConverter myconvert = new System.Windows.Media.Int32CollectionConverter();
                myNiCollection = myconvert.ConvertFromString(values[1].ToString()) as System.Windows.Media.Int32Collection;
                if (myNiCollection == null)
                {
                    myNiCollection = new System.Windows.Media.Int32Collection();
                }
            }

            // The equipment number is replaced before the list substitution runs, so
            // SubstituteBrireraNi sees text that already contains the number.
            string tip = parameter.ToString();
            // -1 means no equipment number, and the BrireraEquipNo placeholder is then left in the
            // text as it is.
            if (equipNo != -1)
            {
                tip = tip.Replace(GWControlStatic.BrireraEquipNo, equipNo.ToString());
            }
            if (myNiCollection != null)
            {
                tip = GWControlStatic.SubstituteBrireraNi(tip, myNiCollection);
            }
            return tip;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
