/*
 * Fills the shared DataCenter state before startup finishes: a new ServerProxy, an asset table and
 * a SetParm table in the database proxy's DataSet, the logged-in user's rights, and the live items
 * of equipment 1. A one-second timer then keeps changing those same item objects in place, so
 * anything that reads them sees analog values drift and the first status point flip.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using AlarmCenter.DataCenter;

namespace PelleLia.Example
{
    /// <summary>
    /// The host's part: the server connection, the database tables, the logged-in user and the
    /// live items of equipment 1, whose analog points it moves and whose pump it starts and stops
    /// as a server would.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread that created it, so the handler can
        /// change item values without marshaling.
        /// </summary>
        readonly DispatcherTimer feed = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        protected override void OnStartup(StartupEventArgs e)
        {
            DataCenter.proxy = new ServerProxy();

            DataTable assets = new DataTable("GWZiChanTable");
            foreach (string column in new[] { "ZiChanID", "ZiChanName", "SheBeiXingHao", "AnZhuangWeiZhi", "GongHuoChangJia", "GouMaiRiQi",
                "BaoXiuQiXian", "WeiHuZhouQi", "ZuiJinWeiHu", "LianXiRen", "LianXiDianHua", "LianXiYouXiang", "LastEditer", "ZiChanImage" })
                assets.Columns.Add(column);
            // With ZiChanID as the primary key, adding a second row with the id ZC001 would throw.
            assets.PrimaryKey = new[] { assets.Columns["ZiChanID"] };
            assets.Rows.Add("ZC001", "1#水泵", "XA-200", "泵房", "华东泵业", "2020-05-01", "2025-05-01", "180", "2026-06-01",
                "张工", "010-12345678", "zhang@example.com", "admin", "pump.png");
            DataCenter.db_proxy.DataSet.Tables.Add(assets);

            DataTable setParm = new DataTable("SetParm");
            setParm.Columns.Add("equip_no", typeof(int));
            setParm.Columns.Add("set_no", typeof(int));
            setParm.Columns.Add("set_nm");
            setParm.Columns.Add("set_type");
            setParm.Rows.Add(1, 1, "设定温度", "V");
            setParm.Rows.Add(1, 2, "启动水泵", "A");
            DataCenter.db_proxy.DataSet.Tables.Add(setParm);

            DataCenter.LoginUser.UserName = "admin";
            // These entries match the (equip_no, set_no) pairs of the two SetParm rows, as in
            // "1,1" and "1,2".
            DataCenter.LoginUser.SetItems.Add("1,1");
            DataCenter.LoginUser.SetItems.Add("1,2");
            DataCenter.LoginUser.Addins.Add("AlarmCenter.GWAssetsManagement.GWAssetsManagementPage");

            EquipDataItem equip = new EquipDataItem();
            equip.EquipItem.m_State = EquipState.CommunicationOK;
            equip.YCItemDict[1] = new myProxy_YCItem { m_YCValue = 25.5 };
            equip.YCItemDict[2] = new myProxy_YCItem { m_YCValue = 60 };
            equip.YCItemDict[3] = new myProxy_YCItem { m_YCValue = 3.5 };
            equip.YXItemDict[1] = new myProxy_YXItem { m_YXState = true };
            equip.YXItemDict[2] = new myProxy_YXItem { m_YXState = false };
            // Key 1 matches equip_no in SetParm, and the timer closure holds this same object, so
            // its changes show up through this entry.
            Proxy_DataCenter.EqpItemDict[1] = equip;
            Proxy_DataCenter.ZCItemDict["ZC001"] = new myZCItem { m_ZCDay = 0 };

            int ticks = 0;
            feed.Tick += (sender, args) =>
            {
                double t = DateTime.Now.TimeOfDay.TotalSeconds;
                // The sine keeps the value between 23 and 33, with a period of about 31.4 seconds,
                // rounded to one decimal.
                equip.YCItemDict[1].m_YCValue = Math.Round(28 + 5 * Math.Sin(t / 5), 1);
                // The value steps by 5 and wraps, so 60 runs 65, 70, and so on to 95, then 0.
                equip.YCItemDict[2].m_YCValue = (equip.YCItemDict[2].m_YCValue + 5) % 100;
                // The pump runs and stops by turns, so that each state is seen both ways.
                if (++ticks % 6 == 0)
                    equip.YXItemDict[1].m_YXState = !equip.YXItemDict[1].m_YXState;
            };
            feed.Start();
            base.OnStartup(e);
        }
    }
}
