// Stand-in for the host program's data center (AlarmCenter.DataCenter): the server connection,
// its in-memory database, the logged-in user, the live equipment items and the host's dialogs.
// Nothing is sent to a server or a device: what would be sent is written to the log file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;

namespace AlarmCenter.DataCenter
{
    public enum MessageLevel { Warning, 运行错误信息 }

    public enum LogType { LERROR }

    public enum EquipType { NULL }

    /// <summary>
    /// The state of a piece of equipment as a whole.
    /// </summary>
    public enum EquipState { NoCommunication = 0, CommunicationOK = 1, HaveAlarm = 2 }

    public static class DataCenter
    {
        /// <summary>
        /// The server connection; null while there is none.
        /// </summary>
        public static ServerProxy proxy;

        public static bool ProxyIsOk
        {
            get { return proxy != null; }
        }

        public static DatabaseProxy db_proxy = new DatabaseProxy();

        public static LoginUserInfo LoginUser = new LoginUserInfo();

        /// <summary>
        /// The answer of the last ShowOKCancelDialog.
        /// </summary>
        public static MessageBoxResult myMessageBoxResult;

        public static string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlarmCenter.log");

        public static void WriteLogFile(string text)
        {
            File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine));
        }

        public static void WriteLogFile(string text, LogType type)
        {
            WriteLogFile(type + " " + text);
        }

        /// <summary>
        /// The host's navigation to a view; the views are the host's, so it is only logged.
        /// </summary>
        public static void LoadView(string viewName, bool addToHistory, bool refresh, string infoConfig)
        {
            WriteLogFile(string.Format("LoadView {0} {1}", viewName, infoConfig));
        }

        public static void ShowInfoDialog(string okText, string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK);
        }

        public static void ShowOKCancelDialog(string message)
        {
            myMessageBoxResult = MessageBox.Show(message, "", MessageBoxButton.OKCancel);
        }
    }

    /// <summary>
    /// The connection to the host's server.
    /// </summary>
    public class ServerProxy
    {
        /// <summary>
        /// Whether the server supports asset management.
        /// </summary>
        public bool ZCGLSupported = true;

        public bool SupportZCGL()
        {
            return ZCGLSupported;
        }

        /// <summary>
        /// The server would send the setting to the device; it is logged.
        /// </summary>
        public void SetParm1_1(int equipNo, int setNo, string value, string userName, bool isSetAnswer)
        {
            DataCenter.WriteLogFile(string.Format("SetParm equip {0} set {1} value {2} user {3} answer {4}", equipNo, setNo, value, userName, isSetAnswer));
        }

        public void AddMessage(MessageLevel level, string message)
        {
            DataCenter.WriteLogFile(level + " " + message);
        }

        /// <summary>
        /// The bytes of the file of that name in the images folder beside the program; null when
        /// there is none.
        /// </summary>
        public byte[] GetImageFromSvr(string picId)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", picId);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
    }

    /// <summary>
    /// The host's database, held in memory: the host registers its tables in DataSet.
    /// </summary>
    public class DatabaseProxy
    {
        public readonly DataSet DataSet = new DataSet();

        static readonly Regex SelectAll = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(.+?))?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Answers "select * from table [where condition]", the condition in DataTable.Select's
        /// syntax, with a new table of the same name, columns and primary key holding the matching
        /// rows; null for an unknown table or another statement.
        /// </summary>
        public DataTable GetDataTableFromSQL(string sql)
        {
            Match m = SelectAll.Match(sql);
            if (!m.Success || !DataSet.Tables.Contains(m.Groups[1].Value))
                return null;
            DataTable table = DataSet.Tables[m.Groups[1].Value];
            DataTable result = table.Clone();
            foreach (DataRow row in table.Select(m.Groups[2].Success ? m.Groups[2].Value : null))
                result.ImportRow(row);
            return result;
        }

        /// <summary>
        /// Merges the rows of the table into the registered table of the same name, by its
        /// primary key.
        /// </summary>
        public void UpdateTable(DataTable table)
        {
            DataSet.Tables[table.TableName].Merge(table);
        }
    }

    /// <summary>
    /// The logged-in user and the rights that the host gives it.
    /// </summary>
    public class LoginUserInfo
    {
        public string UserName;

        /// <summary>
        /// The settings the user may send, each as "equip,set".
        /// </summary>
        public readonly HashSet<string> SetItems = new HashSet<string>();

        /// <summary>
        /// The add-ins the user may open.
        /// </summary>
        public readonly HashSet<string> Addins = new HashSet<string>();

        public bool CanControl2SetItem(int equipNo, int setNo)
        {
            return SetItems.Contains(equipNo + "," + setNo);
        }

        public bool CanOpen2Addin(string name)
        {
            return Addins.Contains(name);
        }
    }

    public static class MessageService
    {
        public static void AddMessage(MessageLevel level, string message, int equipNo, bool show)
        {
            DataCenter.WriteLogFile(level + " " + message);
        }
    }

    /// <summary>
    /// The live items of the host's equipment and assets.
    /// </summary>
    public static class Proxy_DataCenter
    {
        public static Dictionary<string, myZCItem> ZCItemDict = new Dictionary<string, myZCItem>();
        public static Dictionary<int, EquipDataItem> EqpItemDict = new Dictionary<int, EquipDataItem>();
    }

    public class EquipDataItem
    {
        public myProxy_EquipItem EquipItem = new myProxy_EquipItem();
        public Dictionary<int, myProxy_YCItem> YCItemDict = new Dictionary<int, myProxy_YCItem>();
        public Dictionary<int, myProxy_YXItem> YXItemDict = new Dictionary<int, myProxy_YXItem>();
    }

    /// <summary>
    /// Raises PropertyChanged when a member is set, since controls bind to the items.
    /// </summary>
    public abstract class NotifyingItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// An asset.
    /// </summary>
    public class myZCItem : NotifyingItem
    {
        int zcDay;

        /// <summary>
        /// Days left until the asset's next maintenance.
        /// </summary>
        public int m_ZCDay { get { return zcDay; } set { Set(ref zcDay, value); } }
    }

    /// <summary>
    /// A piece of equipment.
    /// </summary>
    public class myProxy_EquipItem : NotifyingItem
    {
        EquipState state;
        public EquipState m_State { get { return state; } set { Set(ref state, value); } }
    }

    /// <summary>
    /// An analog point.
    /// </summary>
    public class myProxy_YCItem : NotifyingItem
    {
        double value;
        bool isAlarm;
        public double m_YCValue { get { return value; } set { Set(ref this.value, value); } }
        public bool m_IsAlarm { get { return isAlarm; } set { Set(ref isAlarm, value); } }
    }

    /// <summary>
    /// A digital point.
    /// </summary>
    public class myProxy_YXItem : NotifyingItem
    {
        bool state;
        bool isAlarm;
        public bool m_YXState { get { return state; } set { Set(ref state, value); } }
        public bool m_IsAlarm { get { return isAlarm; } set { Set(ref isAlarm, value); } }
    }
}
