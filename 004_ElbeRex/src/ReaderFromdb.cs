using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Security;
using System.Text;
using System.Threading;

namespace ElbeRex
{
    /// <summary>
    /// 用於從資料庫中有效率地，非同步取得大量資料
    /// 會另起線程，異動從資料庫中讀取資料（無勤慢地填充記憶中的資料區域直到達到設定的小量資料或讀取的資料結束）
    /// 使用 Read() 方法，從記憶中快速取得讀過的資料，使用完後立即釋放掉使用的資源
    /// </summary>
    public class ReaderFromSql
    {
        private delegate void GetFomDB();

        private string _cs = "";
        private string _cmd = "";
        private int _minrd = 10;

        private bool _running = false;
        private string[] _fldnm;
        private string[] _crnt;
        private ReaderFromSqlState _state = ReaderFromSqlState.Stoped;
        private Queue<string[]> _qu = new Queue<string[]>();

        private bool inited = false;

        private void FillQueue()
        {
            if (!inited)
            {
                _running = false;
                _state = ReaderFromSqlState.Stoped | ReaderFromSqlState.DBIsNotInitialization;
                return;
            }
            try
            {
                // 下列的 while 會在整體累積讀取結束，且本物件被要求結束作業時，正常結束。
                _state = _running ? ReaderFromSqlState.Running : ReaderFromSqlState.Stoped;
                while (_running)
                {
                    using (OdbcConnection cnn = new OdbcConnection(_cs))
                    {
                        try { cnn.Open(); }
                        catch
                        {
                            _state = ReaderFromSqlState.Running | ReaderFromSqlState.DBConnectError;
                            continue;
                        }
                        _state = ReaderFromSqlState.Running;
                        if (cnn.State == ConnectionState.Open)
                        {
                            using (OdbcCommand cmd = cnn.CreateCommand())
                            {
                                try
                                {
                                    cmd.CommandText = _cmd;
                                    OdbcDataReader rdr = cmd.ExecuteReader();
                                    if (_fldnm == null || _fldnm.Length == 0)
                                    {
                                        _fldnm = new string[rdr.FieldCount];
                                        for (int i = 0; i < _fldnm.Length; i++)
                                            _fldnm[i] = rdr.GetName(i).ToLower();
                                    }
                                    _state = ReaderFromSqlState.Running | (rdr.HasRows ? ReaderFromSqlState.None : ReaderFromSqlState.DBReadEmpty);
                                    while (_qu.Count < _minrd && rdr.HasRows)
                                    {
                                        while (rdr.Read())
                                        {
                                            // 先宣告一個新的陣列來準備加入清單中
                                            string[] sa = new string[_fldnm.Length];
                                            // 填入各欄位的資料在這個陣列中
                                            for (int i = 0; i < rdr.FieldCount; i++)
                                            {
                                                if (rdr.IsDBNull(i))
                                                    sa[i] = "";
                                                else
                                                    sa[i] = rdr.GetString(i);
                                            }
                                            // 將陣列放到清單中
                                            lock (_qu) _qu.Enqueue(sa);
                                        }
                                        rdr.Close();
                                        // 若 queue 還沒收足指定的份量([TopCount])，
                                        // 就再執行讀取指令，返回 while 再把檔案填入清單（Queue&lt;>）物件中
                                        if (_qu.Count < _minrd)
                                            rdr = cmd.ExecuteReader();
                                    }
                                }
                                catch
                                {
                                    _state = ReaderFromSqlState.Running | ReaderFromSqlState.DBReadError;
                                }
                            }
                        }
                        cnn.Close();
                    }
                    // 會到此位置，表示：
                    // 供應線程，已經讀完一次資料庫中所有的資料
                    // 或者
                    // 供應線程，已經把資料區存滿
                    // 只要 _running == true ，就表示所有資料還沒讀完
                    // 資料區中的資料還未被消化完
                    // 因此，等待 1秒鐘，再試著從讀取結果（DB 的 IDataReader）讀取，
                    // 一次只填滿最大份量（TopCount）
                    // 填充完畢後，因 DB 的 DataReader 已讀完前一次的資料
                    // 會再執行讀取指令，也就是 cmd.ExecuteReader() 。
                    if (_running)
                        Thread.Sleep(1000);
                }
                _state = ReaderFromSqlState.Stoped;
            }
            catch
            {
                // e.g. a malformed connection string: the thread ends, so Start may run it again
                _running = false;
                _state = ReaderFromSqlState.Stoped | ReaderFromSqlState.DBConnectError;
            }
        }

        /// <summary>
        /// 初始化本物件，如果沒有初始化，就不會執行讀取的動作。
        /// </summary>
        public ReaderFromSql()
        {
            _cs = "";
            _cmd = "";
            _minrd = 10;
            _running = false;
            inited = false;
            _fldnm = new string[] { };
            _crnt = new string[] { };
            _state = ReaderFromSqlState.Stoped | ReaderFromSqlState.DBIsNotInitialization;
        }


        /// <summary>
        /// 物件的啟始化方法，然會執行背景線程，來從資料庫讀取大量資料。
        /// </summary>
        /// <param name="ConnectionString">ODBC 用的連線字串(Connection String)</param>
        /// <param name="CommandText">SELECT 語法的字串</param>
        /// <param name="MinRecord">等於或小於此設定，並且還沒有讀完全部的資料，就會啟動線程讀取更多的資料</param>
        public ReaderFromSql(string ConnectionString, string CommandText, int MinRecord)
        {
            _running = false;
            _state = ReaderFromSqlState.Stoped;
            Init(ConnectionString, CommandText, MinRecord);
        }

        /// <summary>
        /// 不需由使用者呼叫
        /// </summary>
        ~ReaderFromSql()
        {
            Stop();
            _qu.Clear(); // 移除 _qu 中所有的項目，釋放記憶體。
        }


        /// <summary>
        /// 重置本物件，也就是把一切清空成初始值
        /// </summary>
        /// <param name="ConnectionString">ODBC 用的連線字串(Connection String)</param>
        /// <param name="CommandText">SQL(Select) 陳述指令</param>
        /// <param name="MinRecord">等於或小於此數量時，就會再啟動讀取動作，補充氣住區域的資料</param>
        public void Init(string ConnectionString, string CommandText, int MinRecord)
        {
            if ((_state & ReaderFromSqlState.Running) == ReaderFromSqlState.Running)
                Stop();
            _running = false;
            _cs = ConnectionString;
            _cmd = CommandText;
            _minrd = MinRecord;
            _qu.Clear();    // 清除上一次已經填充過的資料。
            _fldnm = new string[] { };
            _crnt = new string[] { };
            _state = ReaderFromSqlState.Stoped;
            inited = true;
        }

        /// <summary>
        /// 用來啟動資料讀取的動作，另啟線程在背景執行從資料庫讀取大量資料的工作
        /// </summary>
        public void Start()
        {
            if (!_running)
            {
                _running = true;
                GetFomDB g = new GetFomDB(FillQueue);   // 啟浩線程體標的物件。
                g.BeginInvoke(null, null);              // 執行線程體。
                                                        // GetFomDB: 為本物件中內部專用的的委派
                                                        // FillQueue：為本物件中的方法（實做委派的詳體）
                                                        // g：是委派回傳的物件
                                                        // g.BeginInvoke：啟動非同步執行線程體
            }
        }

        /// <summary>
        /// 停止資料讀取的動作，並結束背景的執行緒。
        /// </summary>
        public void Stop()
        {
            _running = false;
            _state = ReaderFromSqlState.Stoped;
        }

        /// <summary>
        /// 讀取背景體已經由資料庫讀取的資料，讀過的資料不能再用 Read() 來取出，就立即被清除了
        /// </summary>
        /// <returns>傳回 true 表示已經讀到資料，false 則表示：記憶區域中已經沒有資料了，可能資料已經讀完，或是背景線程的讀取速度趕不上。</returns>
        public bool Read()
        {
            lock (_qu) if (_qu.Count == 0)
            {
                if (_fldnm == null)
                    _crnt = null;
                else
                    _crnt = new string[_fldnm.Length];
                return false;
            }
            lock (_qu) _crnt = _qu.Dequeue();
            return true;
        }

        /// <summary>
        /// 用來與 Read() 方法搭配，可以集取到 Key 為 欄位名稱，值為資料值。
        /// </summary>
        /// <returns>XML</returns>
        public string GetXML()
        {
            string s = "<Record>\r\n";
            if (_fldnm != null && _fldnm.Length > 0 && _crnt != null && _crnt.Length > 0)
            {
                for (int i = 0; i < _fldnm.Length; i++)
                {
                    s += String.Format("\t<{0}>{1}</{0}>\r\n", _fldnm[i], SecurityElement.Escape(_crnt[i]));
                }
            }
            s += "</Record>";
            return s;
        }


        /// <summary>
        /// 讀取本物件中的現行狀態值。
        /// </summary>
        public ReaderFromSqlState State { get { return _state; } }

        /// <summary>
        /// 傳回現在，記憶中的資料數量。
        /// </summary>
        public int Count
        {
            get
            {
                if (_qu != null && _qu.Count > 0)
                    return _qu.Count;
                return 0;
            }
        }

        /// <summary>
        /// 傳回本物件所記錄的：SELECT 後的字串陣列（也就是在資料庫讀取的對映陣列大小）
        /// 在第一次使用 Read() 方法之前，會傳回 Zero。
        /// </summary>
        public int FieldCount
        {
            get
            {
                if (_fldnm != null && _fldnm.Length > 0)
                    return _fldnm.Length;
                return 0;
            }
        }

        /// <summary>
        /// 傳回 SELEC 的陣列中指定的 index 所對應的欄位名稱
        /// </summary>
        /// <param name="index">應為 Zero ~ [FieldCount - 1] 之間的值。 FieldCount 需先讀到正確的值，才能使 Index 得到正確的資料 (在還沒有使用 Read() 之前，FieldCount 會傳回 Zero）</param>
        /// <returns>字串型態</returns>
        public string GetFieldName(int index)
        {
            if (_fldnm == null || index < 0 || index >= _fldnm.Length)
                return "";
            return _fldnm[index];
        }

        /// <summary>
        /// 與 this[index] 的值相同
        /// </summary>
        /// <param name="index">應為 Zero ~ [FieldCount - 1] 之間的值。 FieldCount 需先讀到正確的值，才能使 Index 得到正確的資料 (在還沒有使用 Read() 之前，FieldCount 會傳回 Zero）</param>
        /// <returns>傳回字串型態</returns>
        public string GetString(int index) { return this[index]; }

        /// <summary>
        /// 與 this[FieldName] 方法的結果相同，但使用這方法可以明示傳回字串型態的值。
        /// </summary>
        /// <param name="FieldName">應為 _fldnm （Read() 過的 Fields 名稱集）字串陣列中的字串。</param>
        /// <returns>傳回字串型態的值。因為 IndexOf() 方法無法找到無此欄位時，傳回空字串 (String.Empty)</returns>
        public string GetString(string FieldName) { return this[FieldName]; }


        /// <summary>
        /// 讀取單筆資料（用來讀取 Read() 方法讀到的資料）
        /// 這是 PowerShell 中預設的屬性存讀引數的取用格式。
        /// </summary>
        /// <param name="index">應為 Zero ~ [FieldCount - 1] 之間的值。 FieldCount 需先讀到正確的值，才能使 Index 得到正確的資料 (在還沒有使用 Read() 之前，FieldCount 會傳回 Zero）</param>
        /// <returns>字串型態的值。若對應的值為 null 時，傳回 Empty(""); </returns>
        public string this[int index]
        {
            get
            {
                if (index < 0 || index >= _fldnm.Length)
                    return "";
                return _crnt[index];
            }
        }

        /// <summary>
        /// 讀取單筆資料（用來讀取 Read() 方法讀到的資料）
        /// 這是 PowerShell 中預設的屬性存讀引數的取用格式。
        /// </summary>
        /// <param name="FieldName">應為 _fldnm （Read() 過的 Fields 名稱集）字串陣列中的字串。</param>
        /// <returns>字串型態的值。若對應的 Index 值為 -1 時，傳回 Empty; 若傳回的值為 null 時，傳回 Empty("") </returns>
        public string this[string FieldName]
        {
            get { return this[Array.IndexOf(_fldnm, FieldName.ToLower())]; }
        }

    }

    /// <summary>
    /// ReaderFromSql 物件的運作狀態
    /// </summary>
    [Flags]
    public enum ReaderFromSqlState
    {
        None = 0,
        Stoped = 1,
        Running = 2,
        DBConnectError = 256,
        DBReadError = 512,
        DBReadEmpty = 1024,
        DBIsNotInitialization = 2048
    }

}
