/*
 * Turns placeholder expressions and click-command strings from console views into WPF bindings and
 * actions. BindingBrireraExpression checks which of the %EquipNo%, %N and %T placeholders an
 * expression holds. It then binds the target property, one time, to the EquipNo, NoList or TxList
 * of the nearest GWEquipControl ancestor, and converters do the substitution. ExecuteClickCmd
 * dispatches on a two-character prefix to open views, dialogs, popups, external programs or web
 * pages, or to send settings to equipment, and sets InfoPad's info configuration on most paths.
 * The remaining helpers bind visibility to a hide expression or a check box, and run an opacity
 * flash animation from a flash expression.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using AlarmCenter.Core;
using AlarmCenter.DataCenter;
using AlarmCenter.GWWpfCustomControlLibrary;
using ExpressionEvaluation;
using ICSharpCode.Core;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

using System.Xaml;
using Microsoft.Win32;
using System.Text;

namespace AlarmCenter.PelleLia
{
	public static class GWControlStatic
	{
        public const string BrireraEquipNo = "%EquipNo%";
        /// <summary>
        /// %N and %T are only prefixes; SubstituteBrireraNi reads a full %N placeholder as %N, an
        /// index, an optional +/- offset, and a closing '%'.
        /// </summary>
        public const string BrireraNi = "%N";
        public const string BrireraTi = "%T";

        /// <summary>
        /// Leaves the %N substitution to BrireraNiConverter, which receives the ancestor's NoList
        /// as its value and the whole expression as its parameter.
        /// </summary>
        static void BindBrireraNoi(FrameworkElement gwControl, string strExpression, DependencyProperty dp, RelativeSource rs)
        {
            Binding binding = new Binding("NoList");
            binding.RelativeSource = rs;
            binding.Mode = BindingMode.OneTime;
            binding.Converter = new BrireraNiConverter();
            binding.ConverterParameter = strExpression;
            gwControl.SetBinding(dp, binding);
        }
        static void BindBrireraTxi(FrameworkElement gwControl, string strExpression, DependencyProperty dp, RelativeSource rs)
        {
            Binding binding = new Binding("TxList");
            binding.RelativeSource = rs;
            binding.Mode = BindingMode.OneTime;
            binding.Converter = new BrireraTiConverter();
            binding.ConverterParameter = strExpression;
            gwControl.SetBinding(dp, binding);
        }
        /// <summary>
        /// The multi-binding hands the converter its values in Add order, so EquipNo arrives first
        /// and NoList second; reordering the Add calls changes what the converter receives.
        /// </summary>
        static void BindBrireraEquipNo_Ni(FrameworkElement gwControl, string strExpression, DependencyProperty dp, RelativeSource rs)
        {
            Binding equipNoBinding = new Binding("EquipNo");
            equipNoBinding.RelativeSource = rs;
            equipNoBinding.Mode = BindingMode.OneTime;

            Binding noListBinding = new Binding("NoList");
            noListBinding.RelativeSource = rs;
            noListBinding.Mode = BindingMode.OneTime;

            MultiBinding mb = new MultiBinding();
            mb.Bindings.Add(equipNoBinding);
            mb.Bindings.Add(noListBinding);
            mb.Converter = new BrireraEquipNo_NiConverter();
            mb.ConverterParameter = strExpression;
            gwControl.SetBinding(dp, mb);
        }

        /// <summary>
        /// Example: "A%N2+5%B" with NoList [10,20,30] cuts out "%N2+5%", splits it on '%', '+' and
        /// '-' into ["", "N2", "5", ""], reads index 2 and offset 5, and yields noList[1] + 5 = 25,
        /// giving "A25B".
        /// </summary>
        internal static string SubstituteBrireraNi(string strExpr, Int32Collection noList)
        {
            // Each pass replaces every occurrence of the first placeholder found, so repeated
            // identical placeholders are handled at once.
            while (strExpr.Contains(BrireraNi))
            {
                int index = strExpr.IndexOf(BrireraNi);
                int last_index = strExpr.IndexOf('%', index + 1);
                // A %N with no closing '%' ends the loop and stays in the result as written.
                if (last_index == -1) break;
                string to_be_replaced = strExpr.Substring(index, last_index - index + 1);
                string[] items = to_be_replaced.Split("%+-".ToCharArray());
                int NoIndex;
                int Value = 0;
                // Substring(1) skips the 'N'; an index that fails to parse becomes 0 and so falls
                // into the out-of-range branch below.
                int.TryParse(items[1].Substring(BrireraNi.Length - 1), out NoIndex);
                int.TryParse(items[2], out Value);
                // The sign comes from whether the placeholder holds a '+' anywhere; "%N3%" has no
                // offset, so Value stays 0 either way.
                Value *= to_be_replaced.Contains('+') ? 1 : -1;
                // Placeholder indexes are 1-based, NoList positions 0-based.
                NoIndex -= 1;
                int replaceTo = 0;
                if (NoIndex < noList.Count && NoIndex >= 0)
                {
                    replaceTo = noList[NoIndex] + Value;
                }
                else
                {
                    // An out-of-range index is logged and the placeholder becomes 0.
                    DataCenter.DataCenter.WriteLogFile(string.Format("设备模板表达式{0}中的占位符{1}格式错误，NoList中不存在第{2}个整数。",strExpr,to_be_replaced,NoIndex+1 ));
                }
              
                strExpr = strExpr.Replace(to_be_replaced, replaceTo.ToString());
            }
            return strExpr;
        }
        public static void BindingBrireraExpression(FrameworkElement gwControl, string strExpression, DependencyProperty dp)
        {
            // No binding is made in the designer, while the data proxy is down, or for a blank
            // expression.
            if (DesignerProperties.GetIsInDesignMode(gwControl)
                || !DataCenter.DataCenter.ProxyIsOk)
                return;

            if (string.IsNullOrWhiteSpace(strExpression))
                return;

            RelativeSource rs = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(GWEquipControl)
            };
            // Builds a three-character key, one position per placeholder kind. For example,
            // "No.%EquipNo% %N1%" gives "EN_". Keys not in the switch, such as "E_T" or "ENT",
            // leave the property unbound.
            string para = string.Format("{0}{1}{2}", strExpression.Contains(BrireraEquipNo) ? 'E' : '_', strExpression.Contains(BrireraNi) ? 'N' : '_', strExpression.Contains(BrireraTi) ? 'T' : '_');
            switch (para)
            {
                case "E__":
                    Binding binding = new Binding("EquipNo");
                    binding.RelativeSource = rs;
                    binding.Mode = BindingMode.OneTime;
                    StringBuilder sb = new StringBuilder(strExpression);
                    // With only %EquipNo%, the placeholder becomes format item {0}, so
                    // "No.%EquipNo%" shows "No.7" for equipment 7.
                    sb.Replace(BrireraEquipNo, "{0}");
                    binding.StringFormat = sb.ToString();
                    gwControl.SetBinding(dp, binding);
                    break;
                case "EN_":
                    BindBrireraEquipNo_Ni(gwControl, strExpression, dp, rs);
                    break;
                case "_N_":
                    BindBrireraNoi(gwControl, strExpression, dp, rs);
                    break;
                case "__T":
                    BindBrireraTxi(gwControl, strExpression, dp, rs);
                    break;

            }

        }


		public static void ExecuteClickCmd(string clickCmd, bool isConfirmSet = true, bool isSetAnswer = true, string infoConfig = null)
		{
			// An empty command only sets InfoPad's info configuration.
			if (String.IsNullOrEmpty(clickCmd))
			{
				InfoPad.Instance.InfoConfigString = infoConfig;
				return;
			}
			// "I:" sets the info configuration to the text after the prefix and does nothing else.
			if (clickCmd.Substring(0, 2).ToUpper() == "I:")
			{
				InfoPad.Instance.InfoConfigString = clickCmd.Substring(2);
				return;
			}
			switch (clickCmd.Substring(0, 2).ToUpper())
			{
					#region 打开视频
				// Shows the video window modally, so this call returns only after it is closed.
				case "V:":
					InfoPad.Instance.InfoConfigString = infoConfig;
					string uriV = clickCmd.Substring(2);
					var videoWindow = new VideoRealLib.VideoCore.Controls.MultiVideoWindow(uriV);
					videoWindow.ShowDialog();
					break;
					#endregion
				case "L:":
					DataCenter.DataCenter.LoadView(clickCmd.Substring(2), false, true, infoConfig);
					break;
				case "W:":
					// Unlike the other cases, "W:" leaves the existing info configuration
					// untouched when none is given.
					if (!String.IsNullOrWhiteSpace(infoConfig))
					{
						InfoPad.Instance.InfoConfigString = infoConfig;
					}
					string viewNameW = clickCmd.Substring(2);
					var dlg = new GWPageWindow(viewNameW);
					dlg.ShowDialog();
					break;
				case "P:":
					InfoPad.Instance.InfoConfigString = infoConfig;
					string strPara = clickCmd.Substring(2);
					// The format is viewType+equipNo+noList+txList; any other part count makes the
					// command do nothing.
					string[] pra = strPara.Split('+');
					if (pra.Length != 4)
						break;
					string viewTypeP = pra[0];
					int eqpNo = Convert.ToInt32(pra[1]);
					GWEquipControl ctl = GWPageViewContent.ConstructTemplateEquip(viewTypeP);
					ctl.EquipNo = eqpNo;
					ctl.NoList = pra[2];
					ctl.TxList = pra[3];
                    // The popup opens at the mouse, and because StaysOpen is false it closes when
                    // the user clicks outside it.
                    Popup pp = new Popup();
                    pp.Placement = PlacementMode.MousePoint;
                    pp.AllowsTransparency = true;
                    pp.IsOpen = true;
                    pp.StaysOpen = false;
                    pp.Child = ctl;
					break;
				case "E:":
					InfoPad.Instance.InfoConfigString = infoConfig;
					// "E:" and "C:" pass the whole command, prefix included, to GWPageWindow.
					string viewNameE = clickCmd;
					var dlg2 = new GWPageWindow(viewNameE);
					dlg2.ShowDialog();
					break;
				case "C:":
					InfoPad.Instance.InfoConfigString = infoConfig;
					string viewNameC = clickCmd;
					var dlg3 = new GWPageWindow(viewNameC);
					dlg3.ShowDialog();
					break;
				case "Z:":
					InfoPad.Instance.InfoConfigString = infoConfig;
					// Asset views open only when the proxy is up and reports support for them.
					if (DataCenter.DataCenter.ProxyIsOk && DataCenter.DataCenter.proxy.SupportZCGL())
					{
						string viewNameZ = clickCmd.Substring(2);
						var dlgZ = new GWZiChanWindow(viewNameZ);
						dlgZ.ShowDialog();
					}
					break;

				case "B:":
					string url = clickCmd.Substring(2);
					GWCallExternalExe.OpenWebUri(url);
					break;
				// With commas the form is path,left,top,position. A part that fails to parse
				// becomes 0, not null, because TryParse sets its out value to 0. Parts that are
				// missing stay null.
				case "X:":
					if (clickCmd.Contains(','))
					{
						string[] infos = clickCmd.Substring(2).Split(',');
						string exeFullName = infos[0];
						int? left = null;
						int? top = null;
						int? position = null;
						if (infos.Length >= 2)
						{
							int tmpLeft;
							int.TryParse(infos[1], out tmpLeft);
							left = tmpLeft;
						}
						if (infos.Length >= 3)
						{
							int tmpTop;
							int.TryParse(infos[2], out tmpTop);
							top = tmpTop;
						}
						if (infos.Length == 4)
						{
							int tmpPosition;
							int.TryParse(infos[3], out tmpPosition);
							position = tmpPosition;
						}
						GWCallExternalExe.ShowExternalWindow(exeFullName, left, top, position);
					}
					else
					{
						// Without a comma the whole text after "X:" is taken as the program to
						// start.
						string exeFullName = clickCmd.Substring(2);
						GWCallExternalExe.StartExternalExe(exeFullName);
					}
					break;
				case "S:":
					InfoPad.Instance.InfoConfigString = infoConfig; 
					// Settings are listed as equip,set pairs joined by '+', for example
					// "S:3,1+3,2"; malformed pairs are skipped.
					string[] strSet = clickCmd.Substring(2).Split('+');
					bool confirmed = false;
					foreach (string list in strSet)
					{
						try
						{
							int eqpno;
							int setno;
							string[] item = list.Split(',');
							if (item.Length != 2 || !int.TryParse(item[0], out eqpno) || !int.TryParse(item[1], out setno))
							{
								continue;
							}
							// The first setting the user may not control shows a notice and stops
							// all the remaining ones.
							if (!DataCenter.DataCenter.LoginUser.CanControl2SetItem(eqpno, setno))
							{
								DataCenter.DataCenter.ShowInfoDialog(ResourceService.GetString("AlarmCenter.UI.Button.OK"),
																	ResourceService.GetString("AlarmCenter.addin.EquipValue.msgNoRight2Control"),
																	ResourceService.GetString("AlarmCenter.UI.Remind"));
								break;
							}
							// A lone setting whose SetParm row has set_type V opens a value dialog
							// instead of being sent; the break after the dialog ends the loop.
							if (strSet.Length == 1)
							{
								string querySetParmSql = string.Format("SELECT * FROM SetParm WHERE equip_no={0} AND set_no={1}", eqpno, setno);
								var dt = DataCenter.DataCenter.db_proxy.GetDataTableFromSQL(querySetParmSql);
								if (dt != null && dt.Rows.Count == 1)
								{
									var dataRow = dt.Rows[0];
									if (dataRow["set_type"].ToString().Trim().ToUpper() == "V")//是配置数值型，就弹出对话框进行选择
									{
										Window wnd = new GWSetValueDialog(dataRow,isSetAnswer);
										wnd.ShowDialog();
										break;
									}
								}
							}
							// Once the operator has confirmed, a multi-setting command asks no more.
							// Cancel stops all remaining settings.
							if (!confirmed)
							{
								if (isConfirmSet)
								{
									string msgconfirm = ResourceService.GetString("AlarmCenter.UI.msgConfirm2Control");
									DataCenter.DataCenter.ShowOKCancelDialog(msgconfirm);
									if (DataCenter.DataCenter.myMessageBoxResult == System.Windows.MessageBoxResult.OK)
									{
										confirmed = true;
									}
									else
									{
										break;
									}
								}
							}
							// While the proxy is down nothing is sent, even after the user
							// confirmed.
							if (DataCenter.DataCenter.ProxyIsOk)
							{
								// A plain SynchronizationContext posts to the thread pool, so
								// SetParm1_1 runs off the UI thread; its failures are written to
								// the log there, since the catch below does not see them.
								SynchronizationContext context = new SynchronizationContext();
								context.Post((object param) =>
								{
									try
									{
										DataCenter.DataCenter.proxy.SetParm1_1(eqpno,
																		setno,
																		null,
																		DataCenter.DataCenter.LoginUser.UserName,
																		isSetAnswer);
									}
									catch (Exception ex)
									{
										DataCenter.DataCenter.WriteLogFile(General.GetExceptionInfo(ex), LogType.LERROR);
									}
								},
								null);
							}
						}
						catch (Exception e)
						{
							// Failures while handling one setting are reported as a warning, and
							// the loop moves on to the next setting.
							DataCenter.DataCenter.proxy.AddMessage(MessageLevel.Warning, General.GetExceptionInfo(e));
						}
					}
					break;
				default:
					DataCenter.DataCenter.LoadView(clickCmd, false, true, infoConfig);
					break;
			}
		}

		/// <summary>
		/// The shorter overloads forward to the full method, filling isSetAnswer with true and
		/// infoConfig with null where they are not given.
		/// </summary>
		public static void ExecuteClickCmd(string clickCmd, bool isConfirmSet = true, string infoConfig = null)
		{
			ExecuteClickCmd(clickCmd, isConfirmSet, true, infoConfig);
		}

		public static void ExecuteClickCmd(string clickCmd, bool isConfirmSet = true)
		{
			ExecuteClickCmd(clickCmd, isConfirmSet, true, null);
		}

		public static void ExecuteClickCmd(string clickCmd, bool isConfirmSet = true, bool isSetAnswer = true)
		{
			ExecuteClickCmd(clickCmd, isConfirmSet, isSetAnswer, null);
		}

		/// <summary>
		/// Loaded once, when the class is first used; GWDatetimePicker takes its control template
		/// from this dictionary.
		/// </summary>
		public static ResourceDictionary GWControlStyleResources = (ResourceDictionary)Application.LoadComponent(new Uri("/PelleLia;component/GWControlStatic/GWControlStyles.xaml", UriKind.Relative));

		public static void BindHideExpression(IGWControl gwcontrol, ExpressionEval hideExpr)
		{
			if (string.IsNullOrWhiteSpace(gwcontrol.HideExpression))
				return;
			// A hide expression containing '$' is evaluated by ExpressionEval, and
			// BaseHideConverter maps its Result to Visibility. Otherwise the text is taken as the
			// name of an element whose IsChecked shows the control when checked.
			if (gwcontrol.HideExpression.Contains('$'))
			{
				hideExpr.Expression = gwcontrol.HideExpression;
				// Evaluating before binding gives Result its value, so the first Visibility is
				// already correct.
				hideExpr.Evaluate();
				Binding b = new Binding("Result");
				b.Source = hideExpr;
				b.Converter = new BaseHideConverter();
				(gwcontrol as FrameworkElement).SetBinding(UIElement.VisibilityProperty, b);
			}
			else
			{
				Binding b = new Binding("IsChecked");
				b.ElementName = gwcontrol.HideExpression;
				b.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
				(gwcontrol as FrameworkElement).SetBinding(UIElement.VisibilityProperty, b);
			}
		}

		/// <summary>
		/// Binds the given flashing property to the evaluated Result of flashExpression.
		/// </summary>
		public static void BindFlashExpression(FrameworkElement gwcontrol, ExpressionEval flashExpr, string flashExpression, DependencyProperty dpIsFlashing)
		{
			flashExpr.Expression = flashExpression;
			flashExpr.Evaluate();
			Binding b = new Binding("Result");
			b.Source = flashExpr;
			gwcontrol.SetBinding(dpIsFlashing, b);
		}

		public static void OnIsFlashingPropertyChanged(UIElement ui, bool isFalshing)
		{
			if (ui == null)
				return;
			if (isFalshing)
				BeginFlashAnimation(ui);
			else
				StopFlashAnimation(ui);
		}
		public static void BeginFlashAnimation(UIElement ui)
		{
			// Fades opacity from 1 to 0 in 500 ms and back, endlessly; FillBehavior.Stop returns
			// opacity to its base value once the animation is removed or ends.
			var aniSb = new DoubleAnimation()
			{
				From = 1,
				To = 0,
				Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500)),
				AutoReverse = true,
				RepeatBehavior = RepeatBehavior.Forever,
				FillBehavior = FillBehavior.Stop
			};

			ui.BeginAnimation(UIElement.OpacityProperty, aniSb, HandoffBehavior.SnapshotAndReplace);
		}
		public static void StopFlashAnimation(UIElement ui)
		{
			// SnapshotAndReplace makes this short 1-to-1 animation replace the endless flash, and
			// when it ends after 10 ms, FillBehavior.Stop hands opacity back to its base value.
			var aniSb = new DoubleAnimation()
			{
				From = 1,
				To = 1,
				Duration = new Duration(new TimeSpan(0, 0, 0, 0, 10)),
				FillBehavior = FillBehavior.Stop
			};

			ui.BeginAnimation(UIElement.OpacityProperty, aniSb, HandoffBehavior.SnapshotAndReplace);

		}

	}

	/// <summary>
	/// A console control; BindHideExpression reads its hide expression.
	/// </summary>
	public interface IGWControl
	{
		string HideExpression { get; }
	}
}
