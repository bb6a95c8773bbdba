/*
 * Parses the command line of a data collection tool and runs exactly one action: a level-based
 * snapshot scan written to XML, a scan of chosen sections, a query, writing machine identity
 * values to the registry, registering, unregistering or deleting a custom collector package, or
 * installing or removing a driver. Main groups raw arguments into dash-led parameters and removes
 * the silent, filename, "p" and local flags by blanking them. PackParameters then keeps the first
 * recognised command and everything after it. Static start_dir and base_path carry paths from Main
 * to the actions, verbose gates console output, and GetResource caches the localized strings.
 */
namespace Evritra.TELREVEX.IA.IA
{
  using System;
  using System.Globalization;
  using System.Configuration;
  using System.Resources;
  using System.Threading;
  using System.IO;
  using System.Xml;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Reflection;
  using System.Text;
  using System.Security.Cryptography;
  using Microsoft.Win32;
  using Evritra.TELREVEX.IA.Pub;
  using Parser;
  using Source.Util;
  using Source.Provider;

  /// <summary>
  /// Serves both as the program entry point and as the ISnapshotConsumer instance handed to
  /// SnapshotManager.RegisterConsumer around each scan; Report's return value carries the
  /// continue-or-stop answer.
  /// </summary>
  public class IAMain : ISnapshotConsumer
  {
    #region dll imports

    /// <summary>
    /// Native entry point, called by Install only after the service registry key has been written.
    /// </summary>
    [DllImport("Inshper.dll")]
    public static extern void InstallSysDriver();

    /// <summary>
    /// Native entry point, called by Uninstall only after the service registry key tree has been
    /// deleted.
    /// </summary>
    [DllImport("Inshper.dll")]
    public static extern void RemoveSysDriver();

    #endregion

    /// <summary>
    /// Working directory at launch, captured before SetCurrentDir moves the process to the
    /// executable's folder; relative output and manifest paths given by the user are resolved
    /// against it.
    /// </summary>
    private static string start_dir;
    private bool verbose = true;
    /// <summary>
    /// Latches to true once Report receives status -2 and is never reset, so every later Report
    /// call on this instance also returns false.
    /// </summary>
    private bool bAbort = false;

    /// <summary>
    /// Output path without extension, taken from -filename and made absolute against start_dir;
    /// GetSectionsAndWriteOutputFile and Query append ".xml". Null when no filename was given.
    /// </summary>
    private static string base_path;

    /// <summary>
    /// Filled on the first GetResource call and reused afterwards.
    /// </summary>
    private static ResourceManager resManager = null;

    public IAMain()
    {
    }

    /// <summary>
    /// 设置当前运行路径为程序所在路径
    /// </summary>
    private static void SetCurrentDir() 
    {
      //设置当前路径
      Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
    }

    /// <summary>
    /// 获取分散的命令
    /// </summary>
    /// <param name="args">输入的命令</param>
    /// <returns>处理之后的命令</returns>
    private static string[] GetParameters(string[] args) {
      // Holds the current switch name followed by its value tokens, joined by single spaces.
      string param = "";
      ArrayList _params = new ArrayList();

      for (int i = 0; i < args.Length; i++)
      {
        // A dash-led token closes the previous group and starts a new one without its first
        // character. Example: {"-level","3","-filename","out"} gives {"level 3","filename out"}.
        if (args[i].Trim().StartsWith("-"))
        {
          if (param.Length > 0)
          {
            _params.Add(param);
          }
          param = args[i].Substring(1);
        }
        else
        {
          // Value tokens are appended with a leading space, so tokens that come before any dash
          // form a group that begins with a space and matches no command.
          param = param + " " + args[i].Trim();
        }
      }

      // Flushes the last open group, which the loop never adds itself.
      if (param.Length > 0)
      {
        _params.Add(param);
      }

      string[] result = new string[_params.Count];
      for (int i = 0; i < result.Length; i++)
      {
        result[i] = _params[i].ToString();
      }

      return result;
    }

    /// <summary>
    /// 判断命令是否正确
    /// </summary>
    /// <param name="args">输入的命令</param>
    /// <returns>第一个有效参数（如果有多个有效参数，则其余参数将不被执行）</returns>
    private static int VerifyParam(string[] args) {
      // Returns the index of the command parameter, or -1 when there is none or when two commands
      // conflict.
      int result = -1;

      for (int i = 0; i < args.Length; i++)
      {
        // The exclusive commands. Names are compared exactly or by prefix, so "level 3" and "query
        // x" match while their values follow the keyword.
        if (string.Compare(args[i], "vpd", true) == 0 
          || string.Compare(args[i], "install", true) == 0 
          || string.Compare(args[i], "uninstall", true) == 0
          || args[i].ToLower().StartsWith("level")
          || args[i].ToLower().StartsWith("query")
          || args[i].ToLower().StartsWith("section")
          || args[i].ToLower().StartsWith("probes")
          || args[i].ToLower().StartsWith("register"))
        {
          if (result == -1)
          {
            result = i;
          }
          else
          {
            // A second exclusive command makes the whole line invalid, even when the first one
            // would have run on its own.
            return -1;
          }
        }

        // listsections may follow a level command, and result keeps pointing at the level entry.
        // Order matters: for {"listsections","level 2"} the level entry is the second command
        // seen, so the method returns -1.
        if (args[i].ToLower().StartsWith("listsections"))
        {
          if (result == -1)
          {
            result = i;
          }
          else if (args[result].ToLower().StartsWith("level"))
          {}
          else
          {
            return -1;
          }
        }

        // Same rule as listsections: accepted alone or after an earlier level command.
        if (args[i].ToLower().StartsWith("listtables"))
        {
          if (result == -1)
          {
            result = i;
          }
          else if (args[result].ToLower().StartsWith("level"))
          {}
          else
          {
            return -1;
          }
        }

        // Unregister may be combined with delete. When it comes after a delete, it is swapped into
        // the saved index. This changes the caller's array: {"delete a","unregister b"} becomes
        // {"unregister b","delete a"}, and the method returns 0.
        if (args[i].ToLower().StartsWith("unregister"))
        {
          if (result == -1)
          {
            result = i;
          }
          else if (args[result].ToLower().StartsWith("delete") || args[result].ToLower().StartsWith("unregister"))
          {
            string temp;

            temp = args[result];
            args[result] = args[i];
            args[i] = temp;
          }
          else
          {
            return -1;
          }
        }

        // Delete may follow unregister or another delete; the saved index stays where it is.
        if (args[i].ToLower().StartsWith("delete"))
        {
          if (result == -1)
          {
            result = i;
          }
          else if (args[result].ToLower().StartsWith("unregister") || args[result].ToLower().StartsWith("delete"))
          {}
          else
          {
            return -1;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// 屏蔽无效的命令
    /// </summary>
    /// <param name="args">. 输入的命令</param>
    /// <returns>是否含有结果输出标志</returns>
    private static bool TrimInvalidParam(string[] args) {
      // Blanks every "p ..." group (a p switch with a value) and every bare local group, so
      // neither can be taken for a command. A lone "-p" becomes "p", which does not match. The
      // return value becomes Main's bPrintOut.
      bool result = false;

      for (int i = 0; i < args.Length; i++)
      {
        // The comparisons use ToLower, so "LOCAL" and "P x" also match.
        if (args[i].ToLower().StartsWith("p ") || args[i].ToLower() == "local")
        {
          result = true;
          args[i] = "";
        }
      }

      return result;
    }

    /// <summary>
    /// 获取指定的结果文件路径
    /// </summary>
    /// <param name="param">输入的命令</param>
    /// <returns>结果文件路径</returns>
    private static string ParseFileName(string[] param) {
      // Takes everything after the eight-character keyword, untrimmed, and blanks the entry. When
      // filename appears more than once, the last one wins and all of them are blanked.
      string result = null;

      for (int i = 0; i < param.Length; i++)
      {
        if (param[i].ToLower().StartsWith("filename"))
        {
          result = param[i].Substring(8);
          param[i] = "";
        }
      }

      return result;
    }

    /// <summary>
    /// 判断是否是静默执行（即是否输出提示）
    /// </summary>
    /// <param name="param">输入的命令</param>
    /// <returns>是否是静默执行（即是否输出提示）</returns>
    private static bool ParseSilent(string[] param) {
      for (int i = 0; i < param.Length; i++)
      {
        // Only an exact "silent" group matches, and only the first one is blanked before
        // returning; a second one stays in the array.
        if (param[i].ToLower() == "silent")
        {
          param[i] = "";
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// 将参数从指定处截断
    /// </summary>
    /// <param name="param">输入的命令</param>
    /// <returns>截断之后的命令</returns>
    private static string[] PackParameters(string[] param) {
      // Must run after the flag-stripping helpers, because VerifyParam would otherwise see their
      // groups, and VerifyParam may reorder the array in place.
      int start = VerifyParam(param);
      if (start == -1)
        return null;

      //计算不含空字符串的总长度
      int count = 0;
      // Entries before the command are dropped, and so are the empty strings left by blanked
      // flags. Example: {"", "level 3", ""} with start 1 gives {"level 3"}.
      for (int i = start; i < param.Length; i++)
      {
        if (param[i] != null && param[i].Length > 0)
        {
          count++;
        }
      }

      //重新构造
      string[] _params;
      // A second pass fills an array sized exactly by the count from the first pass.
      _params = new string[count];
      int j = 0;
      for (int i = start; i < param.Length; i++)
      {
        if (param[i] != null && param[i].Length > 0)
        {
          _params[j++] = param[i];
        }
      }

      return _params;
    }

    /// <summary>
    /// 获取结果文件名
    /// </summary>
    /// <returns>结果文件名</returns>
    private static string GetResultXmlPath() {
      // Builds vendor_model_serial_timestamp from the global settings. The result has no extension
      // and no directory; Scan appends ".xml", and callers prefix start_dir.
      GlobalSetting gs = GlobalSetting.Instance();
      StringBuilder result = new StringBuilder();
      result.Append(gs.GetVendor()).Append("_").Append(gs.GetModel()).Append("_").Append(gs.GetSerial())
        .Append("_").Append(gs.GetTimestamp());

      return result.ToString();
    }

    /// <summary>
    /// 获取指定Level的采集器列表
    /// </summary>
    /// <param name="level">指定的Level</param>
    /// <returns>采集器列表</returns>
    private static string[] GetSections(int level) {
      // Collects the SECTION IDs under the first LEVEL element whose ID attribute parses to the
      // requested level.
      ArrayList list = new ArrayList();
      // The relative name resolves against the executable's folder, because Main has already
      // changed the current directory. DTD processing is prohibited, so a document carrying a
      // DOCTYPE throws and the swallowed error yields an empty list.
      XmlReader xread = new XmlTextReader("level.xml");
      ((XmlTextReader)xread).DtdProcessing = DtdProcessing.Prohibit;
      try
      {
        while (xread.Read())
        {
          // Element names are compared upper-cased, so "level" and "Level" both match. A LEVEL
          // with a missing or non-numeric ID throws here, and the catch below returns whatever was
          // collected so far.
          if (xread.IsStartElement() && xread.Name.ToUpper().Equals("LEVEL") && int.Parse(xread.GetAttribute("ID")) == level)
          {
            int depth = xread.Depth;
            // Reading continues while the reader stays deeper than the LEVEL element, so SECTION
            // elements at any nesting level inside it are picked up.
            while (xread.Read() && xread.Depth > depth)
            {
              if (xread.Name.ToUpper().Equals("SECTION"))
              {
                list.Add(xread.GetAttribute("ID"));
              }
            }
            // Only the first matching LEVEL is used.
            break;
          }
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        xread.Close();
      }

      string[] result = new string[list.Count];
      for (int i = 0; i < result.Length; i++)
      {
        result[i] = list[i].ToString();
      }

      return result;
    }

    /// <summary>
    /// 用于加载指定采集器的数据表名称列表
    /// </summary>
    /// <param name="reader">用于metadata.xml文件的xml阅读器</param>
    /// <returns>指定采集器的数据表名称列表</returns>
    private static ArrayList LoadTables(XmlReader reader)
    {
      // Expects the reader on a SECTION start element, as GetTables leaves it. It returns the ID
      // of every TABLE element below that section and leaves the reader past its end.
      ArrayList list = new ArrayList();   //用于保存要返回的列表
      int depth = reader.Depth;           //获取TABLES结点的深度
      while (reader.Read() && reader.Depth > depth)
      {
        if (reader.IsStartElement() && reader.Name.ToUpper().Equals("TABLE"))
        {
          list.Add(reader.GetAttribute("ID")); //增加一个数据表名
        }
      }
      return list;
    }

    /// <summary>
    /// 获取指定采集器的数据表名称列表
    /// </summary>
    /// <param name="section">指定的采集器名</param>
    /// <returns>指定采集器的数据表名称列表</returns>
    private static string[] GetTables(string section) 
    {
      // Unlike GetSections, this lets read errors propagate to the caller after closing the file
      // in finally; Main's outer catch swallows them for the listtables commands.
      ArrayList list = new ArrayList(); //用于保存指定采集器的数据表名称列表

      //打开metadata.xml文件 用于读取数据表名称列表
      XmlReader xread = new XmlTextReader("metadata.xml");
      ((XmlTextReader)xread).DtdProcessing = DtdProcessing.Prohibit;
      try
      {
        while (xread.Read())
        {
          // The section ID is matched case-insensitively; a SECTION without an ID attribute makes
          // ToUpper throw.
          if (xread.IsStartElement() && xread.Name.ToUpper().Equals("SECTION") && xread.GetAttribute("ID").ToUpper().Equals(section.ToUpper()))
          {
            list = LoadTables(xread);
            break;
          }
        }
      }
      finally
      {
        xread.Close();
      }

      string[] result = new string[list.Count];
      for (int i = 0; i < result.Length; i++)
      {
        result[i] = list[i].ToString();
      }

      return result;
    }

    /// <summary>
    /// 输出指定Level的采集器列表
    /// </summary>
    /// <param name="level">指定采集器的级别</param>
    private static void PrintSections(int level) {
      // Spaces in names are printed as underscores, so each name stays one token on the console.
      PrintCopyrightInfo();

      string[] sections = GetSections(level);
      foreach (string section in sections)
      {
        Console.WriteLine(section.Replace(' ', '_'));
      }
    }

    /// <summary>
    /// 输出指定Level的采集器的数据表名列表
    /// </summary>
    /// <param name="level">指定采集器的级别</param>
    private static void PrintTables(int level) {
      // metadata.xml is opened and scanned again for every section; tables print under their
      // section, indented by four spaces.
      PrintCopyrightInfo();

      string[] sections = GetSections(level);
      for (int i = 0; i < sections.Length; i++)
      {
        Console.WriteLine(sections[i].Replace(' ', '_'));
        string[] tables = GetTables(sections[i]);
        for (int j = 0; j < tables.Length; j++)
        {
          Console.WriteLine("    " + tables[j].Replace(' ', '_'));
        }
      }
    }

    /// <summary>
    /// 默认操作：执行5级采集器
    /// </summary>
    /// <param name="ia">实例</param>
    /// <param name="start_dir">工作目录</param>
    private static void DefaultOperation(IAMain ia, string start_dir, bool silent) 
    {
      // The generated name is relative, so the level 5 result lands in the launch directory rather
      // than the executable's folder.
      string path = GetResultXmlPath();

      if (!Path.IsPathRooted(path)) {
        path = start_dir + "\\" + path;
      }

      ia.Scan(5, ia, path, silent);
    }

    private static void QueryXml(string xpath, string output) { }

    /// <summary>
    /// A single-threaded apartment is required for the entry thread.
    /// </summary>
    [STAThread]
    public static void Main(string[] argsin)
    {
      // Any exception that escapes ends the process with exit code 0.
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

      // Must be read before SetCurrentDir, which replaces the current directory with the
      // executable's folder.
      start_dir = System.Environment.CurrentDirectory;

      try
      {
        // From here on, relative configuration and data files such as level.xml and Resource.dll
        // resolve against the executable's folder.
        SetCurrentDir();

        IAMain ia = new IAMain();
        GlobalSetting gs = GlobalSetting.Instance();

        // Only a completely empty command line counts as a plain report request; any argument,
        // even an unknown one, changes the branch taken below.
        bool bJustGenerateReport = false;
        if (argsin.Length == 0)
          bJustGenerateReport = true;

        // Receives the raw arguments before they are grouped.
        gs.SetParameter(argsin);

        // Order matters: the three flag helpers blank their entries in param before PackParameters
        // drops empty entries and looks for the command.
        string[] param = GetParameters(argsin);
        bool bPrintOut = TrimInvalidParam(param);
        bool silence = ParseSilent(param);
        string filePath = ParseFileName(param);

        param = PackParameters(param);
        ia.verbose = !silence;

        ResourceManager resManager = GetResource();
        // No recognised command. Examples: no arguments runs the default scan; "-filename out"
        // runs a level 5 scan to the launch directory; "-silent" or "-p x" alone runs the default
        // scan; anything else prints full help.
        if (param == null) { // 仅从启动路径来启动
          if (bJustGenerateReport) {
            DefaultOperation(ia, start_dir, silence);
          } else {
            //判断是否指定了文件名，以及结果的输出
            if (filePath != null) {
              if (!Path.IsPathRooted(filePath)) {
                filePath = start_dir + "\\" + filePath;
              }

              ia.Scan(5, ia, filePath, silence);
            }
            else {
              // With neither a filename nor a command, a scan still runs when silent or an output
              // flag was given; otherwise full help is shown.
              if (silence)
                DefaultOperation(ia, start_dir, silence);
              else
                if (bPrintOut)
                DefaultOperation(ia, start_dir, silence);
              else
                ia.PrintHelp();
            }
          }

          return;
        }

        //路径补完
        if (filePath != null && !Path.IsPathRooted(filePath)) {
          filePath = start_dir + "\\" + filePath;
        }
        // Only the section, probes and query actions read this static; the level branch passes
        // filePath directly to Scan.
        base_path = filePath;

        // Exact comparison: "-listsections" alone lists level 5. A trailing value such as
        // "listsections x" passes VerifyParam's prefix test but fails here, and ends in the final
        // else branch.
        if (param[0].ToLower() == "listsections") { // 从指定级别获取采集器列表
          PrintSections(5);
        }
        else if (param[0].ToLower() == "listtables") { // 从指定级别获取数据表名列表
          PrintTables(5);
        }
        else if (param[0].ToLower().StartsWith("section")) { // 指定采集器
          // Seven characters is the keyword length; the remaining text, such as " cpu,disk", keeps
          // its leading space, which the split in GetSectionsAndWriteOutputFile discards.
          string sections = param[0].Substring(7);
          if (sections.Length > 0) {
            ia.GetSectionsAndWriteOutputFile(sections);
          }
          else {
            ia.PrintHelp("-section");
          }
        }
        else if (param[0].ToLower().StartsWith("probes")) { // 指定采集器
          // Same as section but with the six-character keyword.
          string sections = param[0].Substring(6);
          if (sections.Length > 0) {
            ia.GetSectionsAndWriteOutputFile(sections);
          }
          else {
            ia.PrintHelp("-probes");
          }
        }
        else if (param[0].ToLower() == "vpd") { // 获取VPD
          ia.GetVPD();
        }
        else if (param[0].ToLower().StartsWith("level")) { // 指定级别
          int level = -1;
          try {
            // "level 3" gives " 3", trimmed to 3. A bare "level" gives an empty string, int.Parse
            // throws, and the catch shows the message and help.
            level = int.Parse(param[0].Substring(5).Trim());
          }
          catch {
            if (!silence) {
              Console.WriteLine(resManager.GetString("MSG_005"));
              ia.PrintHelp("-level");
            }
            return;
          }

          // Only levels 1 to 5 are accepted; any other number shows help when not silent.
          if (level >= 1 && level <= 5) {
            // A following parameter turns the level command into a listing for that level;
            // VerifyParam lets only listsections or listtables follow level, but other leftover
            // groups also reach this check and fall to help.
            if (param.Length > 1) {
              if (param[1].ToLower() == "listsections") { // 输出采集器列表
                PrintSections(level);
              }
              else if (param[1].ToLower() == "listtables") { // 输出数据表列表
                PrintTables(level);
              }
              else {
                if (!silence) {
                  ia.PrintHelp("-level");
                }
              }
            }
            else {
              //判断是否指定了文件名，以及结果的输出
              if (filePath == null) {
                // Same naming as DefaultOperation, but at the requested level.
                ia.Scan(level, ia, start_dir + "\\" + GetResultXmlPath(), silence);
              }
              else {
                ia.Scan(level, ia, filePath, silence);
              }
            }
          }
          else {
            if (!silence) {
              ia.PrintHelp("-level");
            }
          }
        }
        else if (param[0].ToLower().StartsWith("query")) { // 执行SQL查询
          // Five characters is the keyword length; the rest, once trimmed, is the query text or
          // table shorthand handled by Query.
          string sql = param[0].Substring(5);
          sql = sql.Trim();
          if (sql.Length > 0)
            ia.Query(sql);
          else {
            if (!silence) {
              Console.WriteLine(resManager.GetString("MSG_017"));
              ia.PrintHelp("-query");
            }
          }
        }
        else if (param[0].ToLower().StartsWith("register")) { // 注册配置文件
          // Eight characters is the keyword length; the manifest path is resolved against the
          // launch directory when relative.
          string manifestPath = param[0].Substring(8).Trim();
          if (manifestPath.Length > 0) {
            //路径补完
            if (!Path.IsPathRooted(manifestPath)) {
              manifestPath = start_dir + "\\" + manifestPath;
            }
            ia.Register(manifestPath);
          }
          else {
            if (!silence) {
              Console.WriteLine((resManager.GetString("MSG_006")));
              ia.PrintHelp("-register");
            }
          }
        }
        else if (param[0].ToLower().StartsWith("unregister") || param[0].ToLower().StartsWith("delete")) { // 移除和删除已注册的配置文件
          // Every unregister and delete group is processed in array order, so one invocation can
          // both remove a package's entries and delete its files; any other leftover groups are
          // ignored.
          for (int i = 0; i < param.Length; i++) {
            if (param[i].ToLower().StartsWith("unregister")) {
              // Ten characters is the length of "unregister".
              string manifestPath = param[i].Substring(10).Trim();
              if (manifestPath.Length > 0) {
                //路径补完
                if (!Path.IsPathRooted(manifestPath)) {
                  manifestPath = start_dir + "\\" + manifestPath;
                }
                ia.Unregister(manifestPath);
              }
              else {
                if (!silence) {
                  Console.WriteLine((resManager.GetString("MSG_006")));
                  ia.PrintHelp("-unregister");
                }
              }
            }

            if (param[i].ToLower().StartsWith("delete")) {
              // Six characters is the length of "delete".
              string manifestPath = param[i].Substring(6).Trim();
              if (manifestPath.Length > 0) {
                //路径补完
                if (!Path.IsPathRooted(manifestPath)) {
                  manifestPath = start_dir + "\\" + manifestPath;
                }
                ia.Delete(manifestPath);
              }
              else {
                if (!silence) {
                  Console.WriteLine((resManager.GetString("MSG_006")));
                  ia.PrintHelp("-delete");
                }
              }
            }
          }
        }
        else if (param[0].ToLower() == "install") { // 安装驱动
          ia.Install();
        }
        else if (param[0].ToLower() == "uninstall") { // 卸载驱动
          ia.Uninstall();
        }
        else {
          // Reached when VerifyParam accepted a prefix match that none of the exact tests above
          // accept, for example "listtables x".
          if (!silence) {
            Console.WriteLine(resManager.GetString("MSG_007"));
            ia.PrintHelp();
          }
        }
      }
      catch (Exception) { }
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)  
    {
      // Exit code 0 is also reported after a crash.
      System.Environment.Exit(0);
    }

    #region ISnapshotConsumer 成员

    /// <summary>
    /// 获取输出文件名
    /// </summary>
    /// <returns>输出文件名</returns>
    public string GetFilePath() {
      // Returns the path of the baseline snapshot, or an empty string when none exist. Any failure
      // is replaced by a new exception carrying only the localized message.
      ResourceManager resManager = GetResource();

      try {
        SnapshotManager sm = SnapshotManager.Instance();
        string info = "";

        if (sm.GetSnapIndexs().Length != 0) {
          info = sm.GetPath(sm.GetBaseline());
        }

        return info;
      }
      catch {
        throw new Exception(resManager.GetString("MSG_003"));
      }
    }

    #endregion

    public void RunSilent()
    {
    }

    /// <summary>
    /// 安装驱动
    /// </summary>
    public void Install() {
      // Writes the service entry for the driver under HKEY_LOCAL_MACHINE first, then calls the
      // native installer. Any failure, such as missing rights to that hive, is printed rather than
      // thrown.
      ResourceManager resManager = GetResource();

      try {
        PrintCopyrightInfo(!verbose);

        RegistryKey regKey = null;
        // CreateSubKey opens the key when it already exists, so reinstalling overwrites the
        // values.
        regKey = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\tvthper");
        if (regKey != null) {
          // Integer arguments are stored as DWORD values.
          regKey.SetValue("Type", 1);
          regKey.SetValue("Start", 1);
          regKey.SetValue("ErrorControl", 1);
          // The image path is relative to the system root rather than absolute.
          string path = @"System32\drivers\tvtdrv.sys";
          byte[] temp = Encoding.Unicode.GetBytes(path);
          path = Encoding.Unicode.GetString(temp);
          regKey.SetValue("ImagePath", path);
          regKey.Close();
        }

        // Runs only after the registry values above are in place.
        InstallSysDriver();

        PrintConsole(resManager.GetString("MSG_050"));
        PrintConsole(resManager.GetString("MSG_055"));
      }
      catch (Exception e) {
        PrintConsole(e.Message);
      }
    }

    /// <summary>
    /// 卸载驱动
    /// </summary>
    public void Uninstall() {
      // Reverses Install: deletes the service key tree, then calls the native removal.
      ResourceManager resManager = GetResource();

      try {
        PrintCopyrightInfo(!verbose);

        // DeleteSubKeyTree throws when the key does not exist, which skips RemoveSysDriver and
        // prints the exception message instead.
        Registry.LocalMachine.DeleteSubKeyTree("SYSTEM\\CurrentControlSet\\Services\\tvthper");

        RemoveSysDriver();

        PrintConsole(resManager.GetString("MSG_055"));
      }
      catch (Exception e) {
        PrintConsole(e.Message);
      }
    }

    /// <summary>
    /// 获取指定采集器的信息，并输出到文件中
    /// </summary>
    private void GetSectionsAndWriteOutputFile(string strSectionNames) 
    {
      // Chooses the output file: base_path plus ".xml" when a filename was given, otherwise
      // section_result.xml in the launch directory.
      ResourceManager resManager = GetResource();

      //获取生成的结果文件名
      string path;
      if (base_path != null) {
        path = base_path + ".xml";
      }
      else {
        if (start_dir != null) {
          path = start_dir + "\\section_result.xml";
        }
        else {
          path = Environment.CurrentDirectory + "\\section_result.xml";
        }
      }

      //获取要求的采集器
      try {
        PrintCopyrightInfo(!verbose);

        SnapshotManager sm = SnapshotManager.Instance();
        sm.RegisterConsumer(this);
        // Splitting on commas and spaces yields empty tokens for doubled separators and for the
        // leading space, and those are skipped below.
        string[] strSections = strSectionNames.Split(new char[]{',', ' '});

        //剔除后缀名
        ArrayList sectionList = new ArrayList(strSections.Length);
        for (int i = 0; i < strSections.Length; i++)
        {
          if (strSections[i].Length > 0)
          {
            // Text from the first dot onward is removed, so "cpu.xml" becomes "cpu".
            if (strSections[i].IndexOf('.') >= 0)
            {
              strSections[i] = strSections[i].Substring(0, strSections[i].IndexOf('.'));
            }
            
            //兼容处理
            if(strSections[i].ToUpper() == "DEVICE_MANAGER")
              strSections[i] = "DEVICE_MANAGER_SETTINGS";

            // Duplicate removal is case-sensitive. Example: " cpu.xml, cpu,CPU" becomes
            // {"cpu","CPU"}.
            if (sectionList.Contains(strSections[i]) == false)
            {
              sectionList.Add(strSections[i]);
            }
          }
        }

        string[] _sections = new string[sectionList.Count];
        for (int i = 0; i < _sections.Length; i++)
        {
          _sections[i] = sectionList[i].ToString();
        }

        // The consumer is registered before this call and unregistered after it returns.
        sm.SnapSections(_sections, path);
        sm.UnregisterConsumer(this);

        PrintConsole("Close output file: " + path);
        PrintConsole(resManager.GetString("MSG_055"));
      }
      catch (Exception e) {
        PrintConsole(resManager.GetString("MSG_027") + e.Message);
      }
    }

    /// <summary>
    /// 获取指定SQL语句的查询结果
    /// </summary>
    /// <param name="strSQL">输入的SQL语句</param>
    private void Query(string strSQL) 
    {
      // Runs a query through the parser engine and prints every value, one per line; it also
      // writes the rows as XML when a filename was given.
      ResourceManager resManager = GetResource();

      XmlTextWriter xtw = null;
      string path = null;

      try {
        PrintCopyrightInfo(!verbose);

        //补足数据表名
        if (!strSQL.ToLower().StartsWith("select")) {
          string[] strs = strSQL.Split(new char[]{'.'});
          if (strs.Length == 3) {
            strSQL = "Select " + Public.ReplaceName(strSQL) + " From " + Public.ReplaceName(strs[0]) + "." + Public.ReplaceName(strs[1]);
          }
          else {
            strSQL = "Select * From " + Public.ReplaceName(strSQL);
          }
        }

        //获取生成的结果文件名
        if (base_path != null) {
          path = base_path + ".xml";
        }
        if (path != null) {
          xtw = new XmlTextWriter(path, System.Text.Encoding.UTF8);
          xtw.WriteStartDocument();
          xtw.WriteStartElement("GATHERED_DATA");
        }

        //获取要求的采集器
        Parser.Engine parser = new Parser.Engine(-1);
        Parser.Relative.IResultSet irs = parser.Query(strSQL);
        Parser.Relative.IResultSetMetaData metaData = irs.GetMetaData();
        // Each row becomes an ITEMS element, and each column becomes an ITEM element whose ID
        // attribute is the column name and whose text is the value.
        while (irs.Next()) {
          if (xtw != null) {
            xtw.WriteStartElement("ITEMS");
          }

          for (int col = 0; col < metaData.GetColumnCount(); col++) {
            PrintConsole((irs.GetString(col)));
            if (xtw != null) {
              xtw.WriteStartElement("ITEM");
              xtw.WriteAttributeString("ID", metaData.GetColumnName(col));
              xtw.WriteString(irs.GetString(col));
              xtw.WriteEndElement();
            }
          }

          if (xtw != null) {
            xtw.WriteEndElement();
          }
        }
        if (xtw != null) {
          xtw.WriteEndElement();
          xtw.WriteEndDocument();
        }
      }
      catch (Exception e) {
        PrintConsole(resManager.GetString("MSG_027") + e.Message);
      }

      // Placed after the catch so the writer is closed whether or not the query failed.
      if (xtw != null) {
        xtw.Close();
      }
    }

    /// <summary>
    /// Builds CurrentDirectory\&lt;DirectoryCustom&gt;\&lt;strDirectoryName&gt;\ from configuration
    /// and creates that directory; it returns the file path but does not create the file.
    /// </summary>
    private string CreateFile(string strDirectoryName, string strFileName) 
    {    
      string path = Environment.CurrentDirectory;
      path = path + "\\" + ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
      Directory.CreateDirectory(path);
      path += strFileName;
      
      return path;
    }

    private void UpdateMetaDataFile(string strOperationName, string strSectionName, string strCollectorName, bool bIsDotNetAssembly) {
      // Edits the metadata file named in configuration, relative to the executable's folder.
      // Register appends a SECTION under META with ID, CLTNAME and CLTTYPE "2" unless one with
      // that ID exists; Unregister removes it if present.
      ResourceManager resManager = GetResource();

      string strFileName = ConfigurationSettings.AppSettings["MetaDataFileName"];
      XmlDocument xDocument = new XmlDocument();

      if (File.Exists(strFileName)) {
        xDocument.Load(strFileName);
        // The operation names are compared exactly, so any other value leaves the loaded document
        // untouched.
        if (strOperationName == "Register") {
          XmlNode node = xDocument.SelectSingleNode("META/SECTION[@ID='" + strSectionName + "']");
          if (node == null) {
            node = xDocument.SelectSingleNode("META");
            XmlElement element = xDocument.CreateElement("SECTION");
            element.SetAttribute("ID", strSectionName);
            element.SetAttribute("CLTNAME", strCollectorName);
            element.SetAttribute("CLTTYPE", "2");
            node.AppendChild(element);
            xDocument.Save(strFileName);
          }
          else {
            PrintConsole(resManager.GetString("MSG_062"));
          }
        }

        if (strOperationName == "Unregister") {
          XmlNode nodeParent = xDocument.SelectSingleNode("META");
          XmlNode node = nodeParent.SelectSingleNode("SECTION[@ID='" + strSectionName + "']");
          if (node != null) {
            nodeParent.RemoveChild(node);
          }
          // The file is saved even when no matching section was found.
          xDocument.Save(strFileName);
        }
      }
      else {
        PrintConsole(string.Format(resManager.GetString("MSG_013"), strFileName));
      }
    }

    private void UpdateLevelFile(string strOperationName, string strSectionName) {
      // Edits the level file named in configuration. Register adds the section to every LEVEL with
      // ID 5, but only when no LEVEL holds it yet; Unregister removes it from the first level 5
      // only.
      ResourceManager resManager = GetResource();

      string strFileName = ConfigurationSettings.AppSettings["LevelFileName"];
      if (File.Exists(strFileName)) {
        XmlDocument xDocument = new XmlDocument();
        xDocument.Load(strFileName);
        if (strOperationName == "Register") {
          // The duplicate check spans all levels, so a section already listed under level 2, for
          // example, is not added to level 5.
          XmlNodeList nl = xDocument.SelectNodes("DEFINE/LEVEL/SECTION[@ID='" + strSectionName + "']");
          if (nl.Count == 0) {
            XmlNodeList nodes = xDocument.SelectNodes("DEFINE/LEVEL");
            for (int i = 0; i < nodes.Count; i++) {
              XmlNode node = nodes[i];
              if (node.Attributes.GetNamedItem("ID").InnerText == "5") {
                XmlElement element = xDocument.CreateElement("SECTION");
                element.SetAttribute("ID", strSectionName);
                node.AppendChild(element);
              }
            }
            xDocument.Save(strFileName);
            PrintConsole(resManager.GetString("MSG_063"));
            PrintConsole(resManager.GetString("MSG_055"));
          }
          else {
            PrintConsole(resManager.GetString("MSG_064"));
          }
        }

        if (strOperationName == "Unregister") {
          // When no LEVEL has ID 5, nodeParent is null and the next line throws; the caller's
          // catch prints the message.
          XmlNode nodeParent = xDocument.SelectSingleNode("DEFINE/LEVEL[@ID='5']");
          XmlNode node = nodeParent.SelectSingleNode("SECTION[@ID='" + strSectionName + "']");
          if (node != null) {
            nodeParent.RemoveChild(node);
          }
          xDocument.Save(strFileName);
          PrintConsole(strOperationName + resManager.GetString("MSG_057"));
          PrintConsole(resManager.GetString("MSG_055"));
        }
      }
      else {
        PrintConsole(string.Format(resManager.GetString("MSG_013"), strFileName));
      }
    }

    /// <summary>
    /// Reports whether level 5 lists a section with ID CUSTOM; a missing level file prints a
    /// message and yields false.
    /// </summary>
    private bool CustomCollectorsExist() {
      ResourceManager resManager = GetResource();

      string strFileName = ConfigurationSettings.AppSettings["LevelFileName"];
      if (File.Exists(strFileName)) {
        XmlDocument xDocument = new XmlDocument();
        xDocument.Load(strFileName);
        string strXpath = "DEFINE/LEVEL[@ID='5']";
        XmlNode parentNode = xDocument.SelectSingleNode(strXpath);
        if (parentNode.SelectSingleNode("SECTION[@ID='CUSTOM']") == null) {
          return false;
        }
        else {
          return true;
        }
      }

      PrintConsole(string.Format(resManager.GetString("MSG_066"), strFileName));
      return false;
    }
    
    /// <summary>
    /// Scan采集结果的进度提示程序
    /// </summary>
    /// <param name="strSection">采集器的名称</param>
    /// <param name="intStatus">程序状态，0表示运行，1表示收集完毕，-2表示终止</param>
    /// <param name="intPercentage">
    /// 保留参数
    /// </param>
    /// <returns>
    /// 用于提示监听程序是否要求继续下去
    /// </returns>
    public bool Report(string strSection,int intStatus,int intPercentage) {
      // Prints one progress line per call and returns whether collection should go on.
      ResourceManager resManager = GetResource();

      //输出提示
      if (intStatus == 0) { // 开始
        // Named sections print their name padded with Public.GetDots, followed by a status word;
        // the CUSTOM section uses messages of its own.
        if (strSection != "CUSTOM") {
          PrintConsole(strSection + " " + Public.GetDots(strSection) + resManager.GetString("MSG_059"));
        }
        else {
          PrintConsole(resManager.GetString("MSG_052"));
        }
      }
      else if (intStatus == 1) { // 完毕
      }
      else { // 错误
        // Every status other than 0 and 1, including -2, prints the failure line.
        if (strSection != "CUSTOM") {
          PrintConsole(strSection + " " + Public.GetDots(strSection) + resManager.GetString("MSG_060"));
        }
        else {
          PrintConsole(resManager.GetString("MSG_056"));
        }
      }

      // Status -2 additionally latches bAbort, so this call and every later one return false.
      if (intStatus == -2) {
        bAbort = true;
      }

      //输出结果
      return !bAbort;
    }

    /// <summary>
    /// 获取语言资源管理器
    /// </summary>
    /// <returns>语言资源管理器</returns>
    private static ResourceManager GetResource() {
      // Reads the culture from configuration on every call, defaulting to en-US, and applies it to
      // both the UI culture and the formatting culture of the calling thread.
      string culture = ConfigurationSettings.AppSettings["Culture"];
      if (culture == null)
      {
        culture = "en-US";
      }
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
      // CreateSpecificCulture turns a neutral name such as "en" into a specific culture, which
      // CurrentCulture requires.
      Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(culture);

      // The resource assembly is loaded once, relative to the current directory, which is the
      // executable's folder after SetCurrentDir.
      if (resManager == null)
      {
        Assembly myAssembly = Assembly.LoadFrom("Resource.dll");
        resManager = new ResourceManager("Resource.Strings", myAssembly);
      }

      return resManager;
    }

    /// <summary>
    /// 输出帮助信息
    /// </summary>
    private void PrintHelp() {
      // Copies the whole parameter list file to the console; a missing file or setting is silently
      // ignored.
      try {
        StreamReader sr = new StreamReader(ConfigurationSettings.AppSettings["ParameterListFile"]);
        string line = "";
        while (line != null) {
          line = sr.ReadLine();
          if (line != null) {
            Console.WriteLine(line);
          }
        }
        sr.Close();
      }
      catch (Exception) {
      }
    }

    /// <summary>
    /// 输出指定参数的帮助信息
    /// </summary>
    /// <param name="strParameter">指定参数</param>
    private void PrintHelp(string strParameter) {
      // Prints the first line that starts with the given switch, ignoring case, plus every
      // following line up to the next one starting with "-". Example: "-level" prints the "-level"
      // line and its indented description.
      try {
        StreamReader sr = new StreamReader(ConfigurationSettings.AppSettings["ParameterListFile"]);
        string line = "";
        while (line != null) {
          line = sr.ReadLine();
          if (line != null && line.ToLower().StartsWith(strParameter.ToLower())) {
            Console.WriteLine(line);
            
            line = sr.ReadLine();
            while (line != null && !line.StartsWith("-")) {
              Console.WriteLine(line);
              line = sr.ReadLine();
            }
            
            sr.Close();
            return;
          }
        }
        sr.Close();
      }
      catch (Exception ex) {}
    }

    private bool CheckAdministratorRights() {
      return true;
    }

    private void WriteRegistry(string strRegistryName, string strRegistryKeyValue, string strRegistryDir)
    {
      // Creates or opens the subkey under HKEY_LOCAL_MACHINE and stores the value as a string.
      RegistryKey regKey	= Registry.LocalMachine;
      RegistryKey regSubKey = regKey.CreateSubKey(strRegistryDir);
      regSubKey.SetValue(strRegistryName, strRegistryKeyValue);
    }

    private static void PrintCopyrightInfo() 
    {
      PrintCopyrightInfo(false);
    }

    /// <summary>
    /// The silent check comes first, so no file is opened when output is suppressed.
    /// </summary>
    private static void PrintCopyrightInfo(bool silent) {
      if (silent)
      {
        return;
      }

      try {
        StreamReader sr = new StreamReader(ConfigurationSettings.AppSettings["CopyrightInfoFile"]);
        string line = "";
        // After the last line, ReadLine returns null and Console.WriteLine(null) prints an empty
        // line, so the banner always ends with a blank line.
        while (line != null) {
          line = sr.ReadLine();
          Console.WriteLine(line);
        }
        sr.Close(); 
      }
      catch (Exception) {
      }
    }

    private static bool IsInCustomFolder(string path) {
      // Both paths go through GetFullPath, which resolves ".." segments before the
      // case-insensitive prefix test. The custom folder ends with a separator, so a sibling folder
      // that shares its name as a prefix does not match. Example: Custom\pkg\..\..\x.dll resolves
      // outside the folder and returns false.
      string customFolder = Path.GetFullPath((Environment.CurrentDirectory + "\\" + ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\").Replace('\\', '/'));
      return Path.GetFullPath(path.Replace('\\', '/')).StartsWith(customFolder, StringComparison.OrdinalIgnoreCase);
    }

    private string GetFullDestinationFileName(string strDirectoryName, string strFileName) {
      // Same construction as CreateFile: it creates the package directory and returns the file
      // path inside it.
      string desFileName = Environment.CurrentDirectory;
      desFileName = desFileName + "\\" + ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
      Directory.CreateDirectory(desFileName);
      desFileName += strFileName;
      
      return desFileName;
    }

    private void Register(string strCCDFileName) {
      // Reads a package manifest, copies its files into the package folder and then records the
      // section in the metadata and level files.
      ResourceManager resManager = GetResource();

      string strSectionName = "";
      string strDirectoryName = "";
      string currentFileName = "";
      bool isNet = false;
      try {
        PrintCopyrightInfo(!verbose);

        if (File.Exists(strCCDFileName)) {
          /* Begin parse CCD-MANIFEST.XML */
          XmlDocument xDocument = new XmlDocument();
          xDocument.Load(strCCDFileName);
          
          // get CCD_NAME
          XmlNode parentNode = xDocument.SelectSingleNode("CCD_MANIFEST/CCD_NAME");
          if (parentNode != null) {
            // CCD_NAME becomes the section name; a manifest without it stops here with a message.
            strSectionName = parentNode.InnerText;
          }
          else {
            PrintConsole(resManager.GetString("MSG_027") + resManager.GetString("MSG_074"));
            return;
          }

          // Exactly one FILE with ID 0 must exist; its name up to the first dot becomes the
          // package folder name. A name without a dot makes Substring throw, which the outer catch
          // reports.
          string strXpath = "CCD_MANIFEST/FILES/FILE[@ID='0']";
          XmlNodeList nodes;
          
          // get CCR-FILE
          nodes = xDocument.SelectNodes(strXpath);
          if (nodes.Count != 0) {
            if (nodes.Count == 1) {
              XmlNode node = nodes.Item(0);
              string fileName = node.InnerText.Trim();
              int dot = fileName.IndexOf(".");
              strDirectoryName = fileName.Substring(0, dot);
            }
            else if (nodes.Count > 1) {
              PrintConsole(resManager.GetString("MSG_027") + resManager.GetString("MSG_073"));
              return;
            }
          }
          else {
            PrintConsole(resManager.GetString("MSG_027") + resManager.GetString("MSG_072"));
            return;
          }

          // copy the CCR-FILE to CUSTOM\'SECTION_NAME'\ directory
          nodes = xDocument.SelectNodes("CCD_MANIFEST/FILES/FILE");
          for (int i = 0; i < nodes.Count; i++) {
            XmlNode node = nodes.Item(i);
            currentFileName = node.InnerText.Trim();
            // Source files are looked up in the executable's folder, not beside the manifest.
            string strSourceFileName = Environment.CurrentDirectory + "\\" + currentFileName;
            // A listed name that would resolve outside the custom folder, for example through
            // "..", is reported and skipped.
            if (!IsInCustomFolder(Environment.CurrentDirectory + "\\" + ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\" + currentFileName)) {
              PrintConsole(resManager.GetString("MSG_027") + currentFileName);
              continue;
            }
            // A listed file that does not exist is skipped without a message.
            if (File.Exists(strSourceFileName)) {
              FileInfo fi = new FileInfo(strSourceFileName);
              string strDestFileName = GetFullDestinationFileName(strDirectoryName, currentFileName);
              // Copies overwrite files left by an earlier registration.
              fi.CopyTo(strDestFileName, true);

              // The match is case-sensitive and anywhere in the name; a file that loads as an
              // assembly sets isNet, and a load failure just leaves it false.
              if (currentFileName.IndexOf("dll") >= 0) {
                try {
                  Assembly.LoadFile(strSourceFileName);
                  isNet = true;
                }
                catch (Exception) {
                }
              }
            }
          }
          
          // update metadata
          if (strSectionName != "") {
            // The metadata file is updated before level.xml, and neither is updated when CCD_NAME
            // was empty.
            UpdateMetaDataFile("Register", strSectionName, strDirectoryName, isNet);

            // update level.xml
            UpdateLevelFile("Register", strSectionName);
          }
          else {
            PrintConsole(resManager.GetString("MSG_014"));
          }
        }
        else {
          PrintConsole(string.Format(resManager.GetString("MSG_008"), strCCDFileName));
        }
      }
      catch (Exception e) {
        PrintConsole(resManager.GetString("MSG_027") + e.Message);
      }
    }

    private void Unregister(string strCCDFileName) {
      // Parses the manifest with the same rules as Register but leaves the package files in place;
      // only the metadata and level entries are removed.
      ResourceManager resManager = GetResource();

      string strDirectoryName = "";
      string strSectionName = "";
      try {
        PrintCopyrightInfo(!verbose);

        if (File.Exists(strCCDFileName)) {
          XmlDocument xDocument = new XmlDocument();
          xDocument.Load(strCCDFileName);
          
          // get CCD_NAME
          XmlNode parentNode = xDocument.SelectSingleNode("CCD_MANIFEST/CCD_NAME");
          if (parentNode != null) {
            strSectionName = parentNode.InnerText;
          }
          else {
            PrintConsole(resManager.GetString("MSG_027") + resManager.GetString("MSG_074"));
            return;
          }

          string strXpath = "CCD_MANIFEST/FILES/FILE[@ID='0']";
          XmlNodeList nodes;

          // get CCR-FILE
          nodes = xDocument.SelectNodes(strXpath);
          if (nodes.Count != 0) {
            if (nodes.Count == 1) {
              XmlNode node = nodes.Item(0);
              string fileName = node.InnerText.Trim();
              int dot = fileName.IndexOf(".");
              strDirectoryName = fileName.Substring(0, dot);
            }
            else if (nodes.Count > 1) {
              PrintConsole(resManager.GetString("MSG_027") + resManager.GetString("MSG_073"));
              return;
            }
          }
          else {
            PrintConsole(resManager.GetString("MSG_027") + resManager.GetString("MSG_072"));
            return;
          }

          // update metadata
          UpdateMetaDataFile("Unregister", strSectionName, strDirectoryName, false);

          // update level.xml
          UpdateLevelFile("Unregister", strSectionName);
        }
        else {
          PrintConsole(string.Format(resManager.GetString("MSG_008"), strCCDFileName));
        }
      }
      catch (Exception e) {
        PrintConsole(resManager.GetString("MSG_027") + e.Message);
      }
    }

    private void Delete(string strCCDFileName) {
      // Removes the package files listed in the manifest, and then the package folder itself; the
      // metadata and level entries are removed only by Unregister.
      ResourceManager resManager = GetResource();

      try {
        PrintCopyrightInfo(!verbose);

        string strCurrentFileName = "";
        string strDirectoryName = "";
        string strPathAndDirectory = "";
        
        if (File.Exists(strCCDFileName)) {
          XmlDocument xDocument = new XmlDocument();
          xDocument.Load(strCCDFileName);
          XmlNode parentNode = xDocument.SelectSingleNode("CCD_MANIFEST/CCD_NAME");

          string strXpath = "CCD_MANIFEST/FILES/FILE[@ID='0']";
          XmlNodeList nodes;

          // get CCR-FILE
          nodes = xDocument.SelectNodes(strXpath);
          if (nodes.Count != 0) {
            if (nodes.Count == 1) {
              XmlNode node = nodes.Item(0);
              string fileName = node.InnerText.Trim();
              int dot = fileName.IndexOf(".");
              strDirectoryName = fileName.Substring(0, dot);
            }
            else if (nodes.Count > 1) {
              PrintConsole(resManager.GetString("MSG_027") + resManager.GetString("MSG_073"));
              return;
            }
          }
          else {
            PrintConsole(resManager.GetString("MSG_027") + resManager.GetString("MSG_072"));
            return;
          }

          // Each listed file is deleted from the package folder; names that resolve outside the
          // custom folder, or that do not exist, are reported and left alone.
          nodes = xDocument.SelectNodes("CCD_MANIFEST/FILES/FILE");
          for (int i = 0; i < nodes.Count; i++) {
            XmlNode node = nodes.Item(i);
            strCurrentFileName = node.InnerText.Trim();
            string strSourceFileName = Environment.CurrentDirectory + "\\" + ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\" + strCurrentFileName;
            if (!IsInCustomFolder(strSourceFileName)) {
              PrintConsole(resManager.GetString("MSG_027") + strCurrentFileName);
            }
            else if (File.Exists(strSourceFileName)) {
              FileInfo fi = new FileInfo(strSourceFileName);
              fi.Delete();
            }
            else {
              PrintConsole(string.Format(resManager.GetString("MSG_008"), strCurrentFileName));
            }
          }
          strPathAndDirectory = Environment.CurrentDirectory + "\\" + ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
          if (!IsInCustomFolder(strPathAndDirectory)) {
            PrintConsole(resManager.GetString("MSG_027") + strDirectoryName);
          }
          else if (Directory.Exists(strPathAndDirectory)) {
            DirectoryInfo di = new DirectoryInfo(strPathAndDirectory);
            // Recursive deletion also removes any files in the folder that the manifest does not
            // list.
            di.Delete(true);
          }
          else {
            PrintConsole(string.Format(resManager.GetString("MSG_047"), strPathAndDirectory));
          }
        }
        else {
          PrintConsole(string.Format(resManager.GetString("MSG_008"), strCCDFileName));
        }
      }
      catch (Exception e) {
        PrintConsole(resManager.GetString("MSG_027") + e.Message);
      }
    }

    private void GetVPD() {
      // Reads vendor, model, serial and UUID from the system summary table and writes them to the
      // registry path from configuration.
      ResourceManager resManager = GetResource();

      PrintCopyrightInfo(!verbose);
      if (verbose)
      {
        // Written without a newline, so the following status line completes the same console line.
        Console.Write(resManager.GetString("MSG_058"));
      }

      string strMachineVendor = "";
      string strMachineModel = "";
      string strMachineSerial = "";
      string strMachineUUID = "";
      Parser.Engine parser = new Parser.Engine(-1);

      try {
        string query = "select * from system_summary.system_summary";
        Parser.Relative.IResultSet irs = parser.Query(query);
        // Only the first row is used: its values are written and the method returns. No rows, or
        // an exception, fall through to " FAILED".
        while (irs.Next()) {
          strMachineVendor = irs.GetString("system_summary.system_summary.system_vendor");
          strMachineModel = irs.GetString("system_summary.system_summary.system_model");
          strMachineSerial = irs.GetString("system_summary.system_summary.system_serial_number");
          strMachineUUID = irs.GetString("system_summary.system_summary.UUID");
          WriteRegistry("Vendor", strMachineVendor, ConfigurationSettings.AppSettings["RegistryPathVPD"]);
          WriteRegistry("Model", strMachineModel, ConfigurationSettings.AppSettings["RegistryPathVPD"]);
          WriteRegistry("Serial", strMachineSerial, ConfigurationSettings.AppSettings["RegistryPathVPD"]);
          WriteRegistry("UUID", strMachineUUID, ConfigurationSettings.AppSettings["RegistryPathVPD"]);

          PrintConsole(resManager.GetString("MSG_059"));
          PrintConsole(resManager.GetString("MSG_055"));
          return;
        }
      }
      catch (Exception e) {
        PrintConsole(resManager.GetString("MSG_027") + e.Message);
      }
      
      PrintConsole(" FAILED");
    }

    /// <summary>
    /// 将信息打印到控制台上
    /// </summary>
    /// <param name="message">指定的信息</param>
    private void PrintConsole(string message) {
      // Uses the instance's verbose flag; static callers pass the silent flag themselves.
      PrintConsole(message, !verbose);
    }

    /// <summary>
    /// 将信息打印到控制台上
    /// </summary>
    /// <param name="message">指定的信息</param>
    /// <param name="silent">静默方式</param>
    private static void PrintConsole(string message, bool silent) 
    { 
      if (!silent)
      {
        Console.WriteLine(message);
      }
    }

    /// <summary>
    /// 执行指定等级的采集器集合
    /// </summary>
    /// <param name="level">任务标识</param>
    /// <param name="ia">实例</param>
    /// <param name="path">输出的路径</param>
    /// <param name="silent">静默方式</param>
    private void Scan(int level, IAMain ia, string path, bool silent)
    {
      // Runs a snapshot at the given level with the instance registered as consumer. The silent
      // argument only controls the banner; the messages follow verbose.
      ResourceManager resManager = GetResource();

      try 
      {
        PrintCopyrightInfo(silent);
        PrintConsole(resManager.GetString("MSG_050"));
        PrintConsole(resManager.GetString("MSG_051"));

        SnapshotManager sm = SnapshotManager.Instance();
        sm.RegisterConsumer(ia);

        //进行采集，并将其保存到文档中
        int index = -1;
        // An empty path lets the snapshot manager choose the file name; otherwise ".xml" is
        // appended to the given path.
        if (path.Length == 0)
        {
          index = sm.CreateSnapshot(level);
        }
        else
        {
          index = sm.CreateSnapshot(level, path + ".xml");
        }

        // Only an index below -1 is reported as failure.
        if(index < -1) 
        {
          PrintConsole(resManager.GetString("MSG_065"));
        } 
        else 
        {
          if(path.Length==0)
          {
            // With a manager-chosen file, only its file name is printed, taken from the snapshot's
            // stored path.
            PrintConsole(resManager.GetString("MSG_053") + Public.GetFileNameFromPath(sm.GetPath(index)));
          }
          else
          {
            PrintConsole(resManager.GetString("MSG_053") + path + ".xml");
          }
          PrintConsole(resManager.GetString("MSG_054"));
          PrintConsole(resManager.GetString("MSG_055"));
        }

        // Runs only on the normal path; an exception skips it and prints the error instead.
        sm.UnregisterConsumer(ia);
      }
      catch(Exception e) 
      {
        PrintConsole(resManager.GetString("MSG_027") + e.Message);
      }
    }
  }
}
