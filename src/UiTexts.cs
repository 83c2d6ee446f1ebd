/*
 * Keeps the interface's message texts as public string fields with built-in defaults, and reads or
 * writes them as a text file under the application folder. TextFileBase does both by reflection
 * over the runtime type's public fields, so a new public string field on txtU2000 is loaded and
 * saved with no other change. Each entry is a line of the form [FieldName] text.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace U2000
{
    public class UiTexts
    {

        public const string Tick = "√";
        public const string Cross = "×";

        /// <summary>
        /// Appended to Application.StartupPath by plain concatenation, which is why the path needs
        /// both backslashes.
        /// </summary>
        public static string dir = @"\Config\Texts\";
        static public txtU2000 Messages = new txtU2000("U2000");

    }

    public abstract class TextFileBase
    {
        protected string name = "";
        public TextFileBase(string name) { this.name = name; }

        /// <summary>
        /// A missing file keeps all defaults. Names match public fields case-sensitively, and an
        /// unknown name is ignored together with its continuation lines. Every line is trimmed, so
        /// the trailing space in ParseFail's default is lost on reload.
        /// </summary>
        public void LoadFile()
        {
            string file = Application.StartupPath + UiTexts.dir + name + ".TXT";
            if (!File.Exists(file)) return;
            StreamReader sr = null;
            try
            {
                FieldInfo preField = null;
                string str2JoinPre = "";

                Type type = this.GetType();
                sr = new StreamReader(file);
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine().Trim();
                    if (string.IsNullOrEmpty(line) || line.StartsWith("//")) continue;
                    int idx1 = line.IndexOf("[");
                    // A continuation line is appended with CRLF and stored at once, so "[Save]
                    // Store" followed by "now" sets Save to "Store\r\nnow".
                    if (idx1 != 0)
                    {   // 补充上一条的内容
                        str2JoinPre = str2JoinPre + "\r\n" + line;
                        if (preField != null) preField.SetValue(this, str2JoinPre);
                        continue;
                    }

                    int idx2 = line.IndexOf("]");
                    // A line with a bracket but no ']' is skipped and does not end the current
                    // entry.
                    if (idx2 < 0)
                    {
                        continue;
                    }
                    string name = line.Substring(idx1 + 1, idx2 - idx1 - 1).Trim();
                    str2JoinPre = line.Substring(idx2 + 1).Trim();
                    FieldInfo field = preField = type.GetField(name);
                    if (field == null)
                    {
                        continue;
                    }
                    field.SetValue(this, str2JoinPre);
                }
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }

        /// <summary>
        /// Overwrites the file with one line per public field. Fields whose names start with blank
        /// write two empty lines instead; LoadFile skips empty lines, so these fields are never
        /// read back. Values containing CRLF, like PeaksNotAll, span several lines and reload
        /// intact through the continuation rule.
        /// </summary>
        public void SaveFile()
        {
            string dir = Application.StartupPath + UiTexts.dir;
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            string file = dir + name + ".TXT";

            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(file);
                Type type = this.GetType();

                FieldInfo[] fields = type.GetFields();
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    if (field.Name.StartsWith("blank"))
                    {
                        sw.WriteLine("");
                        sw.WriteLine("");
                        continue;
                    }
                    string line = "[" + field.Name + "]";
                    // Tabs align values at column 24, assuming 8-column tab stops: "[Save]" (6
                    // chars) gets 3 tabs, "[NoConfirmFreq]" (15) gets 2, and headers of 24 chars
                    // or more get none.
                    int len = line.Length / 8;
                    for (int j = 0; j < 3 - len; j++) line += "\t";
                    line += field.GetValue(this);
                    sw.WriteLine(line);
                }
            }
            finally
            {
                if (sw != null) sw.Close();
            }
        }
    }


    public class txtU2000 : TextFileBase
    {
        public string blank0;
        public string blank2;
        public string Save = "保存";
        public string CdfLoad = "CDF载入";
        public string NoImplValue = "数据:尚未实现值类型";
        public string ParseFail = "解析失败: ";
        public string NoConfirmFreq = "不能确定采样频率！";


        // -- 峰类
        public string Noise = "噪音";
        public string Drift = "漂移";
        public string StartV = "起始点: ";
        public string EndV = "结束点: ";
        public string seValeAcross = "始终点交叉!  ";


        // -- 加密锁
        public string WorkStation = "工作站";
        public string KeyOut = "加密锁过期!";
        public string KeyVersion = "加密锁版本:";

        // -- 离线峰表
        public string Notify = "通知";
        public string EnvTooBad = "成峰条件太差";
        public string NoLock = "无加密锁!";
        public string ParaFail = "参数失败";

        // -- 手动积分、离线
        public string Manual = "手动积分";
        public string HasPeak = "范围内有峰";
        public string NoPeak = "范围内无峰";
        public string NoMainPeak = "没有可用主峰";
        public string NegPeak = "含有负峰";
        public string TryField = "重新选择范围";
        public string PeakFail = "创建峰失败";
        public string CrossBorder = "越界";
        public string Outside = "在基本峰范围外";
        public string TooClose = "距峰位点太近";
        public string HorzFail = "水平化失败";
        public string NotEnoughField = "范围不足";

        // -- 定量定性类
        public string Calibrate = "校正";
        public string StandNoPeak = "该谱图没有峰!";
        public string Compound = "组分";

        // - 标样为空进行 保存
        public string PeaksNotAll = "没有匹配到峰,建议离线处理后重新添加.\r\n坚持不处理,继续添加此标样吗?";
        public string PeaksNoMatch = "没有匹配组分,建议离线处理后重新添加!";

        /// <summary>
        /// The name becomes the file name, so "U2000" maps to U2000.TXT.
        /// </summary>
        public txtU2000(string file) : base(file) { }
    }
}
