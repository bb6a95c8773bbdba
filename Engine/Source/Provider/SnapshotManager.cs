/*
 * Keeps a table of snapshot records mirrored in a LocalMachine registry key, and builds snapshot
 * XML files by running one collector per section and merging their output into one document. The
 * singleton loads the records when it is created. Each change to the records erases the key,
 * keeping only the lock count and baseline, then rewrites every occupied slot, so ErraseConfig and
 * SaveConfig run as a pair. Each new snapshot ages the unlocked ones, and when no slot is free the
 * oldest unlocked snapshot is replaced and its file deleted. Registered consumers receive progress
 * reports and can cancel a collection.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Schema;
using Source.Collector;
using Source.Util;
using Parser.Util;
using Parser.Source;

namespace Source.Provider
{
	/// <summary>
	/// 快照管理
	/// </summary>
	public sealed class SnapshotManager
	{
		/// <summary>
		/// Holds lockedcount, baseline and, for each occupied slot i, the values path{i}, age{i},
		/// index{i}, lock{i}, level{i} and comments{i}.
		/// </summary>
		private const string keyName = @"SOFTWARE\Evritra\TELREVEX\IA\Snapshot";
		/// <summary>
		/// A null slot is free. The length is the lock count plus the configured snapshot count. A
		/// slot's position is only its registry suffix; callers identify snapshots by the index
		/// field.
		/// </summary>
		private Snapshot[] snaps;
		private static SnapshotManager manager;
		/// <summary>
		/// Consumers are reported to in registration order.
		/// </summary>
		private LinkedList consumers;

		/// <summary>
		/// The index field stays with the snapshot when it changes slot. Age counts the snapshots
		/// added since, and it grows only while the snapshot is unlocked.
		/// </summary>
		private class Snapshot
		{
			public string path;
			public int age;
			public int index;
			public bool locked;
			public int level;
			public string comments;
		}

		/// <summary>
		/// Names a collector DLL by path and type. Equality ignores the case of the path, so a
		/// collector shared by several sections runs only once per collection.
		/// </summary>
		private class CollectorInfo
		{
			public string path;
			public int type;			//0 for regular, 1 for native, 2 for plugins
			
			public CollectorInfo(string path, int type)
			{
				this.path = path;
				this.type = type;
			}

			public override bool Equals(object obj)
			{
				CollectorInfo input = obj as CollectorInfo;
				if (input != null &&
					path.ToUpper().Equals(input.path.ToUpper()) &&
					type == input.type)
				{
					return true;
				}
				return false;
			}

			public override int GetHashCode()
			{
				return path.GetHashCode() ^ type.GetHashCode();
			}

			public override string ToString()
			{
				StringBuilder builder = new StringBuilder(path);
				builder.Append(" ").Append(type);
				return builder.ToString();
			}
		}

		/// <summary>
		/// The key must exist before MaxSnapCount reads the lock count, and the array must be sized
		/// before InitSnapshot fills it slot by slot.
		/// </summary>
		private SnapshotManager()
		{
			CheckRegistryKey(keyName);
			snaps = new Snapshot[MaxSnapCount()];
			InitSnapshot();
			consumers = new LinkedList();
		}
		/// <summary>
		/// 注册一个进度消费者
		/// </summary>
		/// <param name="cons"></param>
		public void RegisterConsumer(ISnapshotConsumer cons)
		{
			// Registering the same consumer twice has no effect.
			if (!consumers.contains(cons))
			{
				consumers.add(cons);
			}
		}
		/// <summary>
		/// 注销一个进度消费者
		/// </summary>
		/// <param name="cons"></param>
		public void UnregisterConsumer(ISnapshotConsumer cons)
		{
			consumers.remove(cons);
		}

		/// <summary>
		/// Returns false to cancel. Because of the &amp;&amp; short-circuit, once one consumer
		/// returns false the later consumers are no longer called. An exception from a consumer is
		/// ignored and leaves the result as it was.
		/// </summary>
		private bool NotifyProgress(string section, int status, int percent)
		{
			bool flag = true;
			//注意顺序
			Iterator iter = consumers.iterator();
			while (iter.hasNext())
			{
				ISnapshotConsumer consumer = (ISnapshotConsumer)iter.next();
				try
				{
					flag = flag && consumer.Report(section, status, percent);
				}
				catch (Exception)
				{
				}
			}
			return flag;
		}

		/// <summary>
		/// Creates the key if it is missing. If creation throws, the code tries to open the
		/// existing key instead, and any exception from that step propagates to the caller.
		/// </summary>
		private static void CheckRegistryKey(string keyName)
		{
			try
			{
				RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName);
				key.Close();
			}
			catch (Exception)
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName);
				key.Close();
			}
		}

		/// <summary>
		/// For example, 2 locked snapshots and a configured count of 3 give 5 slots.
		/// </summary>
		private int MaxSnapCount()
		{
			GlobalSetting setting = GlobalSetting.Instance();
			return GetLockCount() + setting.GetSnapCount();
		}

		/// <summary>
		/// 获取快照管理器的单实例
		/// </summary>
		/// <returns>返回快照管理器的实例</returns>
		public static SnapshotManager Instance()
		{
			// Locking on the type object ensures that only one instance is created when several
			// threads call this at the same time.
			lock (typeof(SnapshotManager))
			{
				if (manager == null)
				{
					manager = new SnapshotManager(); 	
				}
			}
			return manager;
		}
		/// <summary>
		/// 获取索引对应快照的路径
		/// </summary>
		/// <param name="index">快照的索引</param>
		/// <returns>快照的路径</returns>
		public string GetPath(int index)
		{
			return GetSnapshot(index).path;
		}
		/// <summary>
		/// 获取路径对应快照的索引
		/// </summary>
		/// <param name="path">快照的路径</param>
		/// <returns>快照的索引</returns>
		public int GetIndex(string path)
		{
			// The path comparison ignores case. An unknown path throws OverflowException.
			foreach (Snapshot shot in snaps)
			{
				if (shot != null && shot.path.ToUpper().Equals(path.ToUpper()))
				{
					return shot.index;
				}
			}
			throw new OverflowException("Not such Element - Snapshot");
		}
		/// <summary>
		/// 获取索引对应快照的收集层次
		/// </summary>
		/// <param name="index">快照的索引</param>
		/// <returns>快照的收集层次</returns>
		public int GetLevel(int index)
		{
			return GetSnapshot(index).level;
		}
		/// <summary>
		/// 获取确定快照是否锁定（保存在硬盘上）
		/// </summary>
		/// <param name="index">快照的索引</param>
		/// <returns>true, 锁定；false，不锁定（仅保存在内存中）</returns>
		public bool IsLocked(int index)
		{
			return GetSnapshot(index).locked;
		}
		/// <summary>
		/// 获取快照的年龄
		/// </summary>
		/// <param name="index">快照的索引</param>
		/// <returns></returns>
		public int GetAge(int index)
		{
			return GetSnapshot(index).age;
		}
		/// <summary>
		/// 删除一个快照
		/// </summary>
		/// <param name="index"></param>
		public void DeleteSnapshot(int index)
		{
			// If no snapshot has this index, the table stays as it is, but the registry is still
			// erased and rewritten.
			ErraseConfig();
			for (int i = 0; i < snaps.Length; i++)
			{
				if (snaps[i] != null && snaps[i].index == index)
				{
					DeleteFile(snaps[i].path);
					snaps[i] = null;
					break;
				}
			}
			SaveConfig();
		}
		/// <summary>
		/// 获取当前有效的快照索引
		/// </summary>
		/// <returns>快照索引的整型数组</returns>
		public int[] GetSnapIndexs()
		{
			// Indexes come back in slot order, not sorted by index.
			int offset = 0;
			int[] indexs = new int[GetSnapCount()];
			foreach (Snapshot shot in snaps)
			{
				if (shot != null)
				{
					indexs[offset++] = shot.index;
				}
			}
			return indexs;
		}

		private int GetSnapCount()
		{
			int counter = 0;
			foreach (Snapshot shot in snaps)
			{
				if (shot != null)
				{
					counter++;
				}
			}
			return counter;
		}

		private int AddSnapshot(string path, int level)
		{
			Snapshot shot = new Snapshot();
			shot.path = path;
			shot.locked = false;
			shot.age = 0;
			shot.level = level;
			shot.comments = "";
			return AddSnapshot(shot);
		}

		/// <summary>
		/// Existing snapshots are aged first, so the new one starts as the youngest with age 0.
		/// Taking an occupied slot reuses the evicted snapshot's index and deletes its file. A free
		/// slot gets the highest index plus one, which is 0 when the table is empty because
		/// MaxIndex starts at -1.
		/// </summary>
		private int AddSnapshot(Snapshot shot)
		{
			ErraseConfig();
			AgeSnapshots();
			int loc = GetReplaceLoc();
			if (snaps[loc] != null)
			{
				shot.index = snaps[loc].index;
				DeleteFile(snaps[loc].path);
			}
			else
			{
				shot.index = MaxIndex() + 1;
			}
			snaps[loc] = shot;
			SaveConfig();
			return shot.index;
		}

		private int MaxIndex()
		{
			int max = -1;
			foreach (Snapshot shot in snaps)
			{
				if (shot != null && shot.index > max)
				{
					max = shot.index;
				}
			}
			return max;
		}

		private void AgeSnapshots()
		{
			foreach (Snapshot shot in snaps)
			{
				if (shot != null && !shot.locked)
				{
					shot.age++;
				}
			}
		}

		/// <summary>
		/// The first null slot wins. Otherwise the unlocked slot with the greatest age wins, and on
		/// a tie the earliest such slot is kept. For ages 2, 4 (locked) and 3, slot 2 is chosen.
		/// The method returns -1 when no slot is null and no unlocked slot has an age above 0.
		/// </summary>
		private int GetReplaceLoc()
		{
			int loc = -1;
			int age = 0;
			for (int i = 0; i < snaps.Length; i++)
			{
				if (snaps[i] == null)
				{
					return i;
				}
				if (!snaps[i].locked && snaps[i].age > age)
				{
					age = snaps[i].age;
					loc = i;
				}
			}
			return loc;
		}

		/// <summary>
		/// Looks up by the index field, not by slot position. An unknown index throws
		/// OverflowException.
		/// </summary>
		private Snapshot GetSnapshot(int index)
		{
			foreach (Snapshot shot in snaps)
			{
				if (shot != null && shot.index == index)
				{
					return shot;
				}
			}
			throw new OverflowException("Not such Element - Snapshot");
		}

		/// <summary>
		/// A missing value reads as 0. The key itself is created by the constructor.
		/// </summary>
		private int GetLockCount()
		{
			RegistryKey root = Registry.LocalMachine.OpenSubKey(keyName);
			try
			{
				return (int)root.GetValue("lockedcount", 0);
			}
			finally
			{
				root.Close();
			}
		}

		public int GetBaseline()
		{
			RegistryKey root = Registry.LocalMachine.OpenSubKey(keyName);
			try
			{
				return (int)root.GetValue("baseline", 0);
			}
			finally
			{
				root.Close();
			}
		}

		private void WriteBaseline(int index)
		{
			RegistryKey root = Registry.LocalMachine.CreateSubKey(keyName);
			try
			{
				root.SetValue("baseline", index);
			}
			finally
			{
				root.Close();
			}
		}

		public void SetBaseline(int index)
		{
			// Locking first keeps the baseline snapshot from being aged out and replaced.
			LockSnapshot(index);
			WriteBaseline(index);
		}

		private void AddLockCount()
		{
			int count = GetLockCount();
			RegistryKey root = Registry.LocalMachine.CreateSubKey(keyName);
			try
			{
				root.SetValue("lockedcount", count += 1);
			}
			finally
			{
				root.Close();
			}
		}

		private void DecLockCount()
		{
			int count = GetLockCount();
			RegistryKey root = Registry.LocalMachine.CreateSubKey(keyName);
			try
			{
				root.SetValue("lockedcount", count -= 1);
			}
			finally
			{
				root.Close();
			}
		}
		/// <summary>
		/// 锁定一个快照（使其在硬盘上保存）
		/// </summary>
		/// <param name="index">要锁定的快照索引</param>
		public void LockSnapshot(int index)
		{
			Snapshot shot = GetSnapshot(index);
			if (shot.locked)
			{
				return;
			}
			AddLockCount();

			shot.locked = true;
			Snapshot[] temp = new Snapshot[snaps.Length + 1];
			Array.Copy(snaps, temp, snaps.Length);
			snaps = temp;
			ErraseConfig();
			SaveConfig();
		}
		/// <summary>
		/// 解锁一个快照（仅在内存中保存）
		/// </summary>
		/// <param name="index">要解几索引的快照索引</param>
		public void UnlockSnapshot(int index)
		{
			Snapshot shot = GetSnapshot(index);
			if (!shot.locked)
			{
				return;
			}
			DecLockCount();

			shot.locked = false;
			bool exceed = false;
			try
			{
				Snapshot[] temp = new Snapshot[snaps.Length - 1];
				for (int i = 0; i < snaps.Length; i++)
				{
					if (snaps[i] == shot)
					{
						exceed = true;
					}
					else if (exceed)
					{
						temp[i - 1] = snaps[i];
					}
					else
					{
						temp[i] = snaps[i];
					}
				}
				snaps = temp;
				AddSnapshot(shot);
				shot.index = index;
			}
			catch (Exception)
			{
				//维持平衡好
			}
			ErraseConfig();
			SaveConfig();
		}
		/// <summary>
		/// 获取快照的说明
		/// </summary>
		/// <param name="index">快照的索引</param>
		/// <returns>快照的说明</returns>
		public string GetComments(int index)
		{
			Snapshot shot = GetSnapshot(index);
			return shot.comments;
		}
		/// <summary>
		/// 设置快照的说明
		/// </summary>
		/// <param name="index">快照的索引</param>
		/// <param name="comments">说明</param>
		public void SetComments(int index, string comments)
		{
			ErraseConfig();
			Snapshot shot = GetSnapshot(index);
			// A null comment is stored as an empty string.
			if (comments == null)
			{
				shot.comments = "";
			}
			else
			{
				shot.comments = comments;
			}
			SaveConfig();
		}

		/// <summary>
		/// Only occupied slots are written. Values left over from slots that are now empty
		/// disappear only because ErraseConfig ran first.
		/// </summary>
		private void SaveConfig()
		{
			RegistryKey root = Registry.LocalMachine.CreateSubKey(keyName);
			try
			{
				for (int i = 0; i < snaps.Length; i++)
				{
					if (snaps[i] != null)
					{
						root.SetValue("path" + i, snaps[i].path);
						root.SetValue("age" + i, snaps[i].age);
						root.SetValue("index" + i, snaps[i].index);
						if (snaps[i].locked)
						{
							root.SetValue("lock" + i, 1);
						}
						else
						{
							root.SetValue("lock" + i, 0);
						}

						root.SetValue("level" + i, snaps[i].level);
						root.SetValue("comments" + i, snaps[i].comments);
					}
				}
			}
			finally
			{
				root.Close();
			}
		}
		
		/// <summary>
		/// Reads the lock count and baseline before deleting the whole key, then writes them back
		/// into the recreated key, so only the slot values are cleared.
		/// </summary>
		private void ErraseConfig()
		{
			int count = GetLockCount();
			int baseline = GetBaseline();
			Registry.LocalMachine.DeleteSubKey(keyName);
			RegistryKey root = Registry.LocalMachine.CreateSubKey(keyName);
			try
			{
				root.SetValue("lockedcount", count);
				root.SetValue("baseline", baseline);
			}	
			finally
			{
				root.Close();
			}
		}

		/// <summary>
		/// A slot is loaded only if its path is non-empty and its age, index, lock and level are
		/// all present; -1 marks a missing number. The comment is optional and defaults to empty.
		/// </summary>
		private void InitSnapshot()
		{
			RegistryKey root = Registry.LocalMachine.OpenSubKey(keyName);
			try
			{
				for (int i = 0; i < snaps.Length; i++)
				{
					Snapshot shot = new Snapshot();
					string path = (string)root.GetValue("path" + i, "");
					if (path.Length > 0)
					{
						shot.path = path;
						int age = (int)root.GetValue("age" + i, -1);
						if (age != -1)
						{
							shot.age = age;
							int index = (int)root.GetValue("index" + i, -1);
							if (index != -1)
							{
								shot.index = index;
								int locked = (int)root.GetValue("lock" + i, -1);
								if (locked != -1)
								{
									shot.locked = locked == 0 ? false : true;
									int level = (int)root.GetValue("level" + i, -1);
									if (level != -1)
									{
										shot.level = level;
										shot.comments = (string)root.GetValue("comments" + i, "");
										snaps[i] = shot;
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				root.Close();
			}
		}

		/// <summary>
		/// Builds tmp followed by the timestamp and .xml, placed in the TEMP or TMP directory, or
		/// in the application directory if neither variable is set.
		/// </summary>
		private string GetTempXmlPath()
		{
			GlobalSetting setting = GlobalSetting.Instance();
			StringBuilder tmp = new StringBuilder("tmp");
			tmp.Append(setting.GetTimestamp()).Append(".xml");
			string path = System.Environment.GetEnvironmentVariable("temp");
			if (path == null)
			{
				path = System.Environment.GetEnvironmentVariable("tmp");
			}
			if (path == null)
			{
				return setting.GetFullPath(tmp.ToString());
			}
			return path + "\\" + tmp.ToString();
		}

		/// <summary>
		/// Builds local\scans\vendor_model_serial_timestamp under the application directory,
		/// without an extension. CreateSnapshot appends .xml after collection.
		/// </summary>
		private string GetResultXmlPath()
		{
			GlobalSetting setting = GlobalSetting.Instance();
			StringBuilder res = new StringBuilder(@"local\scans\");
			res.Append(setting.GetVendor()).Append("_").Append(setting.GetModel()).Append("_").Append(setting.GetSerial()).Append("_").Append(setting.GetTimestamp());
			return setting.GetFullPath(res.ToString());
		}

		/// <summary>
		/// Any failure to delete, including a missing file, is ignored.
		/// </summary>
		private static void DeleteFile(string path)
		{
			try
			{
				File.Delete(path);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// 收集指定信息段，保存为xml文件。
		/// </summary>
		/// <param name="sections">欲获取的指定信息段</param>
		/// <param name="path">产生xml文件的路径</param>
		/// <returns>0,成功收集所有信息段，且没有读取数据的失败；1，收集数据过程中，存在读取数据失败，但仍旧产生文件；-1，存在未支持的信息段，但其他信息段成功收集，且没有读取数据的失败；2，使用收集器收集的过程中有读取数据的失败，但仍旧产生文件；-2，产生文件失败。</returns>
		public int SnapSections(string[] sections, string path)
		{
			List section = new ArrayList(sections.Length);
			for (int i = 0; i < sections.Length; i++)
			{
				section.add(sections[i]);
			}

			// Without TEMP or TMP, the scratch file is tmp.xml in the current directory.
			string temp = System.Environment.GetEnvironmentVariable("temp");
			if (temp == null)
			{
				temp = System.Environment.GetEnvironmentVariable("tmp");
			}
			if (temp == null)
			{
				temp = "tmp.xml";
			}
			else
			{
				temp += "\\snptmp.xml";
			}

			return CollectSections(section, path, temp);
		}

		/// <summary>
		/// For each section it reports status 1, finds the collector and, the first time that
		/// collector appears, clears the temp file, runs it and appends its output. A failed
		/// collector reports -1 and sets the result to -1. A repeated collector reports 0, and a
		/// missing one reports -1. A cancel from any consumer, or an append result of -2, deletes
		/// the temp file and the partial output and returns -2. Otherwise the method returns the
		/// last non-zero code.
		/// </summary>
		internal int CollectSections(List sections, string path, string temp)
		{
			int ret = 0;
			List collected = new LinkedList();
			XmlWriter writer = StartWrite(path);
			Iterator iter = sections.iterator();
			int total = sections.size();
			int percent = 0;
			while (iter.hasNext())
			{
				string name = (string)iter.next();
				// Percent counts finished sections. With 4 sections, 0, 25, 50 and 75 are reported
				// before each section and 25 through 100 after it. An empty list skips the loop,
				// so no division by zero occurs.
				if (!NotifyProgress(name, 1, 100 * percent / total))
				{
					DeleteFile(temp);
					writer.Close();
					DeleteFile(path);
					return -2;
				}
				percent++;
				CollectorInfo collector = GetCollector(name);
				if (!collected.contains(collector))
				{
					DeleteFile(temp);
					int collectResult = ExecuteCollect(collector, temp);
					if (collectResult == 0)
					{
						int result = AppendXmlFile(writer, temp);
						if (!NotifyProgress(name, result, 100 * percent / total))
						{
							DeleteFile(temp);
							writer.Close();
							DeleteFile(path);
							return -2;
						}
						if (result != 0)
						{
							ret = result;
							if (ret == -2)
							{
								DeleteFile(temp);
								writer.Close();
								DeleteFile(path);
								return ret;
							}
						}
					}
					else
					{
						if (!NotifyProgress(name, -1, 100 * percent / total))
						{
							DeleteFile(temp);
							writer.Close();
							DeleteFile(path);
							return -2;
						}
						ret = -1;
					}
					// A null collector is recorded as well, so later sections with no collector
					// take the else branch.
					collected.add(collector);
				}
				else
				{
					int flag = -1;	//not found
					if (collector != null)
					{
						flag = 0;	//this is not a result of collect, just notify a task completed
					}
					if (!NotifyProgress(name, flag, 100 * percent / total))
					{
						DeleteFile(temp);
						writer.Close();
						DeleteFile(path);
						return -2;
					}
				}
			}
			DeleteFile(temp);
			if (!EndWrite(writer))
			{
				DeleteFile(path);
				ret = -2;
			}
			return ret;
		}
		/// <summary>
		/// 创建一个新的快照
		/// </summary>
		/// <param name="level">快照收集层次</param>
		/// <returns>0,成功收集所有信息段，且没有读取数据的失败；1，收集数据过程中，存在读取数据失败，但仍旧产生文件；-1，存在未支持的信息段，但其他信息段成功收集，且没有读取数据的失败；2，使用收集器收集的过程中有读取数据的失败，但仍旧产生文件；-2，产生文件失败；-3，权限问题，文件不能生成或移动。</returns>
		public int CreateSnapshot(int level)
		{
			int ret = 0;
			string xmlpath = GetTempXmlPath();	//Provider中使用临时路径存储中间数据
			string respath = GetResultXmlPath();
			List sections = GetSections(level);

			ret = CollectSections(sections, respath, xmlpath);
			if (ret == 0 || ret == -1)
			{
				try
				{
					string path = respath + ".xml";
					DeleteFile(path);
					File.Move(respath, path);
					ret = AddSnapshot(path, level);
				}
				catch (System.Security.SecurityException)
				{
					DeleteFile(respath);
					DeleteFile(respath + ".xml");
					ret = -3;
				}
				catch (System.UnauthorizedAccessException)
				{
					DeleteFile(respath);
					DeleteFile(respath + ".xml");
					ret = -3;
				}
				catch (Exception)
				{
					DeleteFile(respath);
					ret = -2;
				}
			}
			return ret;
		}

		/// <summary>
		/// Writes the result straight to the given path, replacing an existing file, and does not
		/// register a snapshot.
		/// </summary>
		public int CreateSnapshot(int level, string path)
		{
			int ret = 0;
			string xmlpath = GetTempXmlPath();
			List sections = GetSections(level);

			DeleteFile(path);
			ret = CollectSections(sections, path, xmlpath);
			return ret;
		}

		/// <summary>
		/// Leaves the GATHERED_DATA root element open so that collector output can be appended
		/// inside it. EndWrite closes it.
		/// </summary>
		private XmlWriter StartWrite(string path)
		{
			XmlWriter writer = new XmlTextWriter(path, Encoding.UTF8);
			writer.WriteStartDocument(true);
			writer.WriteRaw("\r\n");
			writer.WriteStartElement("GATHERED_DATA");
			writer.WriteRaw("\r\n");
			writer.WriteStartElement("GATHERER_VERSION");
			writer.WriteString("1.00.0000.0");
			writer.WriteEndElement();
			writer.WriteRaw("\r\n");
			return writer;
		}

		/// <summary>
		/// Closes the root and the document. The writer is closed whether or not this succeeds;
		/// false means the output is incomplete.
		/// </summary>
		private bool EndWrite(XmlWriter writer)
		{
			try
			{
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				writer.Close();
			}
		}
		/// <param name="path">"temp.xml"</param>
		/// <param name="writer">"complete.xml"</param>
		/// <returns>0成功；-1xml解析出问题；-2系统操作出现问题</returns>
		private int AppendXmlFile(XmlWriter writer, string path)
		{
			if (!VerifyXml(path))
			{
				return -1;
			}
			XmlTextReader reader = new XmlTextReader(path);
			reader.XmlResolver = null;
			try
			{
				while (reader.Read())
				{
					if (reader.IsStartElement())
					{
						writer.WriteRaw(reader.ReadInnerXml());
					}
				}
			}
			catch (Exception)
			{
				return -2;
			}
			finally
			{
				reader.Close();
			}
			return 0;
		}

		/// <summary>
		/// Loads egather.xsd from the current directory, and skips validation if the collection is
		/// empty. With no validation handler set, any schema error throws and yields false, as does
		/// any read error.
		/// </summary>
		private bool VerifyXml(string path)
		{
			XmlSchemaCollection XsdCol = new XmlSchemaCollection();
			XsdCol.Add(null, "egather.xsd");
			if (XsdCol.Count > 0)
			{
				XmlTextReader xtr = new XmlTextReader(path);
				xtr.XmlResolver = null;
				XmlValidatingReader xvr = new XmlValidatingReader(xtr);
				xvr.XmlResolver = null;
				try
				{
					xvr.ValidationType = ValidationType.Schema;
					xvr.Schemas.Add(XsdCol);
					while (xvr.Read())
					{
					}
				}
				catch (Exception)
				{
					return false;
				}
				finally
				{
					xvr.Close();
					xtr.Close();
				}
			}
			return true;
		}

		/// <summary>
		/// Returns -1 for a missing collector or an unknown type. Otherwise it passes on the stub's
		/// code, where 0 is the success CollectSections checks for.
		/// </summary>
		private int ExecuteCollect(CollectorInfo info, string path)
		{
			if (info == null)
			{
				return -1;
			}
			switch (info.type)
			{
				case 0:
					{
						return RegularStub.StubExecute(info.path, path);
					}
				case 1:
					{
						return NativeStub.StubExecute(info.path, path);
					}
				case 2:
					{
						return NativeStub.StubExecute(info.path, path);
					}
				default:
					return -1;
			}
		}

		/// <summary>
		/// Types 0 and 1 map to local\collect\name.dll. Type 2 maps to custom\name\name.dll; for
		/// example, name x becomes app-dir\custom\x\x.dll. Any other type uses the name as a path
		/// under the application directory.
		/// </summary>
		private string GetFullPath(string part, int type)
		{
			GlobalSetting setting = GlobalSetting.Instance();
			if (type == 0)
			{
				return setting.GetFullPath(@"local\collect\" + part + ".dll");
			}
			else if (type == 1)
			{
				return setting.GetFullPath(@"local\collect\" + part + ".dll");
			}
			else if (type == 2)
			{
				return setting.GetFullPath(@"custom\" + part + @"\" + part + ".dll");
			}
			else
			{
				return setting.GetFullPath(part);
			}
		}

		/// <summary>
		/// Scans metadata.xml for a SECTION element whose ID matches after upper-casing and
		/// Helper.ReplaceName on both sides. When several match, the last one wins. A bad attribute
		/// skips that element, and a read error stops the scan and keeps what was found. Returns
		/// null if nothing matched.
		/// </summary>
		private CollectorInfo GetCollector(string section)
		{
			CollectorInfo ret = null;
			XmlTextReader reader = new XmlTextReader("metadata.xml");
			reader.XmlResolver = null;
			try
			{
				while (reader.Read())
				{
					if (reader.IsStartElement() && reader.Name.ToUpper().Equals("SECTION") && Helper.ReplaceName(reader.GetAttribute("ID").ToUpper()).Equals(Helper.ReplaceName(section.ToUpper())))
					{
						try
						{
							string name = reader.GetAttribute("CLTNAME");
							int type = int.Parse(reader.GetAttribute("CLTTYPE"));
							string path = GetFullPath(name, type);
							ret = new CollectorInfo(path, type);
						}
						catch (Exception)
						{
						}
					}
				}
				
			}
			catch (Exception)
			{
			}
			finally
			{
				reader.Close();
			}
			return ret;
		}
		/// <summary>
		/// This method read a xml wich define levels, expressing what sections are in a level
		/// </summary>
		/// <param name="level">which level to read</param>
		/// <returns>sections in the level, and not in lower level</returns>
		private Parser.Util.List GetSections(int level)
		{
			Parser.Util.List ret = new ArrayList();
			XmlTextReader textReader = new XmlTextReader("level.xml");
			textReader.ProhibitDtd = true;
			XmlReader reader = textReader;
			try
			{
				while (reader.Read())
				{
					// Only the first LEVEL element with a matching ID is read. The inner loop
					// collects SECTION IDs at any depth below it and stops at the first node that
					// is not deeper.
					if (reader.IsStartElement() && reader.Name.ToUpper().Equals("LEVEL") && int.Parse(reader.GetAttribute("ID")) == level)
					{
						int depth = reader.Depth;
						while (reader.Read() && reader.Depth > depth)
						{
							if (reader.Name.ToUpper().Equals("SECTION"))
							{
								ret.add(reader.GetAttribute("ID"));
							}
						}
						break;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				reader.Close();
			}
			return ret;
		}
	}
}
