/*
 * A date-time picker built from a fixed template: a read-only text box shows the value, a check
 * box enables it, one button opens a calendar popup and another clears the value. Arrow keys,
 * digit keys, the mouse wheel and clicks on the text box go to a BlockManager, which is rebuilt
 * whenever Format or CustomFormat changes. Value reads null while the check box is unchecked, and
 * a date picked in the calendar keeps the current time of day.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ICSharpCode.Core;

namespace AlarmCenter.PelleLia
{
	public class GWDatetimePicker : Control
	{
		#region 字段
		private String _defaultFormat = "yyyy-MM-dd HH:mm:ss";
		private String _customFormat = "yyyy-MM-dd HH:mm:ss";
		private CheckBox _checkBox;

		internal TextBox _textBox;

		private Button _calenBtn;

		private Button _clearBtn;

		private Popup _popUp;

		private Calendar _calendar;
		private BlockManager _blockManager;
		private DateTimePickerFormat _format;

		#endregion

		#region 构造

		static GWDatetimePicker()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(GWDatetimePicker), new FrameworkPropertyMetadata(typeof(GWDatetimePicker)));
		}

		public GWDatetimePicker()
		{
			// Initialize must come first, because Value's getter and OnValueChanged use the check
			// box and text box it looks up.
			Initialize();
			Value = DateTime.Now;
			_blockManager = new BlockManager(this, FormatString);
		}

		private void Initialize()
		{
			// The template is applied in the constructor, so its parts can be looked up by name at
			// once instead of in OnApplyTemplate.
			Template = GetTemplate();
			ApplyTemplate();
			_checkBox = (CheckBox)Template.FindName("checkBox", this);
			_textBox = (TextBox)Template.FindName("textBox", this);
			_calenBtn = (Button)Template.FindName("PART_Button", this);
			_clearBtn = (Button)Template.FindName("PART_ClearButton", this);
			_clearBtn.ToolTip = ResourceService.GetString("AlarmCenter.bin.PelleLia.Clear");
			_calendar = new Calendar();
			_popUp = new Popup();
			_popUp.PlacementTarget = _textBox;
			_popUp.Placement = PlacementMode.Bottom;
			_popUp.Child = _calendar;

			_checkBox.Checked += _checkBox_Checked;
			_checkBox.Unchecked += _checkBox_Checked;

			MouseWheel += GWDatetimePicker_MouseWheel;

			Focusable = false;
			_textBox.Cursor = Cursors.Arrow;
			_textBox.AllowDrop = false;
			_textBox.GotFocus += _textBox_GotFocus;
			_textBox.PreviewMouseUp += _textBox_PreviewMouseUp;
			_textBox.PreviewKeyDown += _textBox_PreviewKeyDown;
			_textBox.ContextMenu = null;
			_textBox.IsEnabled = Checked;
			// Read-only, so the text changes only through the BlockManager driven by the key,
			// wheel and calendar handlers.
			_textBox.IsReadOnly = true;
			_textBox.IsReadOnlyCaretVisible = false;
			_calenBtn.Click += _calenBtn_Click;
			_clearBtn.Click += _clearBtn_Click;

			_calendar.SelectedDatesChanged += calendar_SelectedDatesChanged;
		}

		void _clearBtn_Click(object sender, RoutedEventArgs e)
		{
			_calendar.SelectedDate = null;
			Value = null;
		}

		void _calenBtn_Click(object sender, RoutedEventArgs e)
		{
			_popUp.IsOpen = !_popUp.IsOpen;
		}
		#endregion

		#region 属性
        [Category("AlarmCenter Properties")]
		public bool ShowCheckBox
		{
			get
			{
				if (_checkBox.Visibility != Visibility.Visible)
					return false;
				else
					return true;
			}

			set
			{
				if (value)
				{
					_checkBox.Visibility = Visibility.Visible;
				}
				else
				{
					_checkBox.Visibility = Visibility.Collapsed;
					// Hiding the check box also checks it, otherwise Value would stay null with no
					// way for the user to enable it.
					Checked = true;
				}
			}
		}
        [Category("AlarmCenter Properties")]
		public bool ShowDropDown
		{
			get
			{
				if (_calenBtn.Visibility != Visibility.Visible)
					return false;
				else
					return true;
			}
			set
			{
				if (value)
				{
					_calenBtn.Visibility = Visibility.Visible;
				}
				else
				{
					_calenBtn.Visibility = Visibility.Collapsed;
				}
			}
		}
        [Category("AlarmCenter Properties")]
		public bool Checked
		{
			get
			{
				// An indeterminate (null) IsChecked counts as unchecked.
				if (!_checkBox.IsChecked.HasValue)
					return false;
				else
					return _checkBox.IsChecked.Value;
			}

			set
			{
				_checkBox.IsChecked = value;
			}
		}
        [Category("AlarmCenter Properties")]
		private String FormatString
		{
			get
			{
				switch (this.Format)
				{
					case DateTimePickerFormat.Long: return "dddd, MMMM dd, yyyy";
					case DateTimePickerFormat.Short: return "M/d/yyyy";
					case DateTimePickerFormat.Time: return "h:mm:ss tt";
					// Custom with an empty CustomFormat falls back to the default format.
					case DateTimePickerFormat.Custom: return String.IsNullOrEmpty(CustomFormat) ? _defaultFormat : CustomFormat;
					default: return _defaultFormat;
				}
			}
		}
        [Category("AlarmCenter Properties")]
		public string CustomFormat
		{
			get { return _customFormat; }
			set
			{
				_customFormat = value;
				// The BlockManager works from the format string, so each format change builds a
				// new one.
				this._blockManager = new BlockManager(this, FormatString);
			}
		}
        [Category("AlarmCenter Properties")]
		public DateTimePickerFormat Format
		{
			get
			{
				return _format;
			}

			set
			{
				_format = value;
				this._blockManager = new BlockManager(this, FormatString);
			}
		}
        [Category("AlarmCenter Properties")]
		public DateTime? Value
		{
			get
			{
				// While unchecked the getter returns null even if the property still holds a date.
				if (!Checked)
					return null;
				return (DateTime?)GetValue(ValueProperty);
			}
			set { SetValue(ValueProperty, value); }
		}

		#endregion

		#region 依赖项属性

		/// <summary>
		/// Each picker starts at the time it is created (set in the constructor). The property
		/// binds two-way and pushes changes at once.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(DateTime?), typeof(GWDatetimePicker),
				new FrameworkPropertyMetadata(DateTime.Now,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					new System.Windows.PropertyChangedCallback(OnValueChanged),
					new CoerceValueCallback(CoerceValue),
					true,
					UpdateSourceTrigger.PropertyChanged)
			);

		#endregion

		#region 回调

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GWDatetimePicker picker = d as GWDatetimePicker;
			// A value shows through the BlockManager's rendering; a null value shows a localized
			// prompt instead.
			if (picker.Value.HasValue)
				picker._blockManager.Render();
			else
				picker._textBox.Text = ResourceService.GetString("AlarmCenter.bin.PelleLia.SelectDatetime");
		}

		private static object CoerceValue(DependencyObject d, object value)
		{
			return value;
		}
		#endregion

		#region internal Utility

		internal DateTime InternalValue
		{
			// Falls back to the current time when Value is null, for example while unchecked.
			get { return Value ?? DateTime.Now; }
		}

		#endregion

		#region event handler

		private void _checkBox_Checked(object sender, RoutedEventArgs e)
		{
			// Unchecking clears the value, so the source of a two-way binding gets null too.
			_textBox.IsEnabled = Checked;
			// Unchecking clears the value, so that a two-way binding's source gets null too.
			if (!Checked)
				SetCurrentValue(ValueProperty, null);
		}

		private void GWDatetimePicker_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// A negative wheel delta (scrolling down) steps the selected part down by one; any
			// other delta steps it up.
			_blockManager.Change(e.Delta < 0 ? -1 : 1, true);
		}

		private void _textBox_GotFocus(object sender, RoutedEventArgs e)
		{
			_blockManager.ReSelect();
		}

		private void _textBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			_blockManager.ReSelect();
		}

		private void _textBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			byte c = (byte)e.Key;
			if (e.Key == Key.Left)
				_blockManager.Left();
			else if (e.Key == Key.Right)
				_blockManager.Right();
			else if (e.Key == Key.Up)
				_blockManager.Change(1, true);
			else if (e.Key == Key.Down)
				_blockManager.Change(-1, true);
			// D0 to D9 are consecutive key values, so c - D0 is the digit typed. Number-pad keys
			// are not handled.
			if (c >= (byte)Key.D0 && c <= (byte)Key.D9)
			{
				_blockManager.ChangeValue(c - (byte)Key.D0);
			}
			// Every key but Tab is marked handled, so the text box never edits itself and Tab
			// still moves focus.
			if (e.Key != Key.Tab)
				e.Handled = true;
		}

		private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!_calendar.SelectedDate.HasValue)
			{
				return;
			}
			// Checked is set before Value, so the getter reads the new date instead of null.
			Checked = true;
			Popup p = (sender as Calendar).Parent as Popup;
			p.IsOpen = false;
			var date = (DateTime)e.AddedItems[0];
			// Only the date comes from the calendar; hour, minute and second come from the current
			// value, or from the current time when there is none.
			Value = new DateTime(date.Year,
									date.Month,
									date.Day,
									InternalValue.Hour,
									InternalValue.Minute,
									InternalValue.Second);
			_blockManager.Render();
		}
		#endregion

		#region 主题
		private ControlTemplate GetTemplate()
		{
			return GWControlStatic.GWControlStyleResources["ctGWDatetimePicker"] as ControlTemplate;
		}
		#endregion

		public override string ToString()
		{
			// Uses InternalValue, so an unchecked picker prints the current time, not an empty
			// string.
			return InternalValue.ToString();
		}
	}

	/// <summary>
	/// The display format of GWDatetimePicker; Custom uses CustomFormat.
	/// </summary>
	public enum DateTimePickerFormat
	{
		Long,
		Short,
		Time,
		Custom
	}
}
