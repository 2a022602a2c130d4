// Stand-in for the host program's expression engine (ExpressionEvaluation): each data reference
// is replaced by the current value of the stand-in data center's item, and the text is evaluated
// by CodingSeb.ExpressionEvaluator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using AlarmCenter.DataCenter;
using CodingSeb.ExpressionEvaluator;

namespace ExpressionEvaluation
{
    /// <summary>
    /// Evaluates an expression over live data. References: $C(e,n) the value of analog point n of
    /// equipment e, $X(e,n) the state of digital point n, $E(e) the equipment's state as a whole
    /// number; digits may follow the letter, as in $C1(209,57).
    /// </summary>
    public class ExpressionEval : INotifyPropertyChanged
    {
        static readonly Regex Reference = new Regex(@"\$([CXE])\d*\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)", RegexOptions.IgnoreCase);

        // Fixed notation, which the evaluator parses (1E-07 it does not), with a decimal point, so
        // that a whole value stays a double: 60 / 100 is 0.6.
        static readonly string AnalogFormat = "0.0" + new string('#', 339);

        readonly bool live;
        readonly List<INotifyPropertyChanged> listened = new List<INotifyPropertyChanged>();
        readonly ExpressionEvaluator evaluator = new ExpressionEvaluator();
        string expression;
        object result;

        /// <param name="live">Whether the result follows the data: false in the designer.</param>
        public ExpressionEval(bool live)
        {
            this.live = live;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Expression
        {
            get { return expression; }
            set
            {
                expression = value;
                StopListening();
            }
        }

        public object Result
        {
            get { return result; }
            private set
            {
                if (Equals(result, value))
                    return;
                result = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Result"));
            }
        }

        /// <summary>
        /// A blank expression, an unknown reference or a failed evaluation gives null.
        /// </summary>
        public void Evaluate()
        {
            StopListening();
            if (string.IsNullOrWhiteSpace(expression))
            {
                Result = null;
                return;
            }
            bool unknown = false;
            string text = Reference.Replace(expression, m =>
            {
                INotifyPropertyChanged item;
                string literal = Resolve(m, out item);
                if (literal == null)
                {
                    unknown = true;
                    return m.Value;
                }
                if (live)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                    listened.Add(item);
                }
                return "(" + literal + ")";
            });
            if (unknown)
            {
                Result = null;
                return;
            }
            try
            {
                Result = evaluator.Evaluate(text);
            }
            catch (Exception)
            {
                Result = null;
            }
        }

        static string Resolve(Match m, out INotifyPropertyChanged item)
        {
            item = null;
            int equipNo, point = 0;
            EquipDataItem equip;
            bool hasPoint = m.Groups[3].Success;
            if (!int.TryParse(m.Groups[2].Value, out equipNo) || (hasPoint && !int.TryParse(m.Groups[3].Value, out point))
                || !Proxy_DataCenter.EqpItemDict.TryGetValue(equipNo, out equip))
                return null;
            switch (char.ToUpperInvariant(m.Groups[1].Value[0]))
            {
                case 'C':
                    myProxy_YCItem yc;
                    if (!hasPoint || !equip.YCItemDict.TryGetValue(point, out yc))
                        return null;
                    item = yc;
                    return yc.m_YCValue.ToString(AnalogFormat, CultureInfo.InvariantCulture);
                case 'X':
                    myProxy_YXItem yx;
                    if (!hasPoint || !equip.YXItemDict.TryGetValue(point, out yx))
                        return null;
                    item = yx;
                    return yx.m_YXState ? "true" : "false";
                default:
                    if (hasPoint)
                        return null;
                    item = equip.EquipItem;
                    return ((int)equip.EquipItem.m_State).ToString(CultureInfo.InvariantCulture);
            }
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Evaluate();
        }

        void StopListening()
        {
            foreach (var item in listened)
                item.PropertyChanged -= Item_PropertyChanged;
            listened.Clear();
        }
    }
}
