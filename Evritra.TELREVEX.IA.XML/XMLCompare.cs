/*
 * Compares CHK values between two snapshot XML files, each opened from a path looked up by version
 * number. The results go either to a tree view flag or to an HTML report. SetCHKList must run
 * first: it flattens each file into a list of XMLCHK entries (section, table or empty, CHK text)
 * kept in chkList1 and chkList2. CompareVersionsForTreeViewDisplay, CompareVersions(section,
 * table) and CompareVersionsAndOutputHtml read only those lists. The static CompareVersions
 * instead streams the first file and calls GetCHK, which scans the second file again for each CHK
 * found. GetResource supplies localized messages and resets the thread culture each time it is
 * called.
 */
using System;
using System.Collections;
using System.Xml;
using System.Reflection;
using System.Resources;
using System.Threading;
using Evritra.TELREVEX.IA.Pub;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;

namespace Evritra.TELREVEX.IA.XML
{
	/// <summary>
	/// Summary description for XMLCompare.
	/// </summary>
	public class XMLCompare
	{
		/// <summary>
		/// Entries of the first snapshot in document order; chkList2 holds the second's. Both start
		/// empty, so the instance methods see nothing until SetCHKList has run.
		/// </summary>
		ArrayList chkList1;
		ArrayList chkList2;

		public XMLCompare()
		{
			chkList1=new ArrayList();
			chkList2=new ArrayList();
		}

		/// <summary>
		/// 按两个版本号分别获取CHK列表
		/// </summary>
		/// <param name="intVersion1">第一个文件BIOS Table版本号</param>
		/// <param name="intVersion2">第二个文件BIOS Table版本号</param>
		public void SetCHKList(int intVersion1,int intVersion2)
		{
				// Each list is fully replaced. A read error inside GetCHKList is only printed, so
				// a list may be partial or empty.
				chkList1=GetCHKList(intVersion1);
				chkList2=GetCHKList(intVersion2);
		}
		/// <summary>
		/// 获取所有版本的SectionName、TableName、CHK
		/// </summary>
		/// <returns></returns>
		private ArrayList GetCHKList(int intVersion)
		{
			
			//Dictionary structure
			//<SECTION ID="###"
			//	<TABLE ID="***"
			//		<CHK
			XmlTextReader tr=null;
			ArrayList returnArrayList=new ArrayList();
			int intSectionDepth=0,intTableDepth=0;
			string strKey="",strEndKey="",strTableName="",strSectionName="",strAttrID="",strTextCHK="";
			int intDepth=0;
			XmlNodeType nType = XmlNodeType.None;
			// Fetched before the try so both catch blocks can use it; a failure here is not
			// caught.
			ResourceManager resManager=GetResource();
			try
			{
                tr = new XmlTextReader(Source.Provider.SnapshotManager.Instance().GetPath(intVersion));
			
				// Read the root node.
				tr.Read();

				while (tr.Read())
				{
					nType = tr.NodeType;
					// Only elements, text and end tags change the state below. Whitespace,
					// comments and other nodes are skipped, so the last values seen carry over.
					if(nType == XmlNodeType.Element || nType == XmlNodeType.Text || nType == XmlNodeType.EndElement)
					{
						
						// Cleared for each node so that only a Text node carries CHK text.
						strTextCHK="";
						if(nType == XmlNodeType.Element)
						{
							// strKey keeps the last start-tag name, so the Text node that follows
							// still sees the name of the element holding it, such as CHK.
							strKey=tr.Name.Trim();
							if(tr.MoveToFirstAttribute())
							{
								// The first attribute is taken whatever its name. If an element
								// has no attributes, strAttrID keeps the previous element's value.
								// MoveToFirstAttribute leaves the reader on that attribute.
								strAttrID=tr.GetAttribute(0).Trim();
							}
						}
						else if(nType == XmlNodeType.Text)
						{
							strTextCHK=tr.Value;
						}
						else if(nType == XmlNodeType.EndElement)
							strEndKey=tr.Name;

						// While the reader sits on an attribute, Depth is one more than the
						// element's. Example: a SECTION at depth 1 with an ID gives
						// intSectionDepth 2. Its TABLE at depth 2 reads 3, which is 2+1, so it is
						// accepted. The CHK text at depth 4 equals intTableDepth+1 and is
						// recorded.
						intDepth=tr.Depth;
						//end of loop Section,根层级定义为intSectionDepth
						if(strEndKey=="SECTION" && nType == XmlNodeType.EndElement)
						{
							intSectionDepth=0;
						}
						else if(strEndKey=="TABLE" && nType == XmlNodeType.EndElement)
						{
							intTableDepth=0;
						}
						else if(intSectionDepth==0)
						{
							//find Element,Here can fixed attribute Element section
							if(strKey=="SECTION" && strAttrID!="")
							{
								strSectionName=strAttrID;
								intSectionDepth=intDepth;
							}
						}
						else if(intTableDepth==0 && intSectionDepth>0)
						{
							if(strKey=="TABLE" && strAttrID!="" && intDepth==intSectionDepth+1)
							{
								strTableName=strAttrID;
								intTableDepth=intDepth;
							}
							else if(strKey=="CHK" && intDepth==intSectionDepth+1 && strTextCHK!="")
							{
								XMLCHK xmlChk=new XMLCHK();
								xmlChk.SectionName=strSectionName;
								xmlChk.TableName="";
								xmlChk.CHK=strTextCHK;
								returnArrayList.Add(xmlChk);
							}
						}
						else if(intTableDepth>0 && intSectionDepth>0 && strKey=="CHK" && intDepth==intTableDepth+1 && strTextCHK!="")
						{
							XMLCHK xmlChk=new XMLCHK();
							xmlChk.SectionName=strSectionName;
							xmlChk.TableName=strTableName;
							xmlChk.CHK=strTextCHK;
							returnArrayList.Add(xmlChk);
						}
					}
				}
				tr.Close();
			}
			catch(OverflowException e)
			{
				// An OverflowException becomes a plain Exception carrying the MSG_003 text and
				// goes to the caller. Any other error is printed, and the entries read so far are
				// returned.
				throw new Exception(resManager.GetString("MSG_003"));//"Version over flow"
			}
			catch(Exception ex)
			{
				Console.WriteLine(resManager.GetString("MSG_040") + ex.Message + ex.GetType());
			}
			finally
			{
				if(tr!=null)
				{
					tr.Close();
				}
			}
			return returnArrayList;
		}
		/// <summary>
		/// 比较两个文件中指定段指定表的属性CHK值。TreeView中有strTableName,Information中无strTableName，
		/// 故使用了不同的参数以示区分
		/// </summary>
		/// <param name="strSectionName">指定段</param>
		/// <param name="strTableName">指定表</param>
		/// <returns>两个文件中指定段指定表的属性CHK值是否相同</returns>
		public int CompareVersionsForTreeViewDisplay(string strSectionName,string strTableName)
		{
			// The first chkList1 entry matching the section is paired with the first such entry in
			// chkList2. It must also match the table or, for a blank table, have an empty
			// TableName. Names compare case-insensitively, with the arguments trimmed.
			for(int i=0;i<chkList1.Count;i++)
			{
				XMLCHK xmlChk1=(XMLCHK)chkList1[i];
				//比较段名称与表名称
				if(strTableName.Trim()=="")
				{
					if(xmlChk1.SectionName.ToLower()==strSectionName.Trim().ToLower() && xmlChk1.TableName.Trim()=="")
					{
						for(int j=0;j<chkList2.Count;j++)
						{
							XMLCHK xmlChk2=(XMLCHK)chkList2[j];
							if(xmlChk2.SectionName.ToLower()==strSectionName.Trim().ToLower() && xmlChk2.TableName.Trim()=="")
							{
								//比较CHK
								return CompareCHKs(xmlChk1,xmlChk2);			
							}
						}
					}
				}
				else
				{
					if(xmlChk1.SectionName.ToLower()==strSectionName.Trim().ToLower() && xmlChk1.TableName.ToLower()==strTableName.Trim().ToLower())
					{
						for(int j=0;j<chkList2.Count;j++)
						{
							XMLCHK xmlChk2=(XMLCHK)chkList2[j];
							if(xmlChk2.SectionName.ToLower()==strSectionName.Trim().ToLower() && xmlChk2.TableName.ToLower()==strTableName.Trim().ToLower())
							{
								return CompareCHKs(xmlChk1,xmlChk2);			
							}
						}
					}
				}
			}
			// Also returned when the pair is missing from either list, the same value as for equal
			// CHKs.
			return (int)FlagTreeView.NEITHER;
		}
		/// <summary>
		/// 比较
		/// </summary>
		/// <param name="chk1"></param>
		/// <param name="chk2"></param>
		/// <returns></returns>
		private int CompareCHKs(XMLCHK chk1,XMLCHK chk2)
		{
			// Blankness is tested after Trim, and equality case-insensitively without Trim.
			// Example: AB against ab gives NEITHER, AB against an empty CHK gives PARAMETERRIGHT,
			// and two blank values give NEITHER.
			if(chk1.CHK.Trim()!="" && chk2.CHK.Trim()!="" && chk1.CHK.ToLower()!=chk2.CHK.ToLower())
				return (int)FlagTreeView.DIFFERENT;
			else if(chk1.CHK.Trim()=="" && chk2.CHK.Trim()!="")
				return (int)FlagTreeView.PARAMETERLEFT;
			else if(chk1.CHK.Trim()!="" && chk2.CHK.Trim()=="")
				return (int)FlagTreeView.PARAMETERRIGHT;
			else if(chk1.CHK.Trim()!="" && chk2.CHK.Trim()!="" && chk1.CHK.ToLower()==chk2.CHK.ToLower())
				return (int)FlagTreeView.NEITHER;
			return (int)FlagTreeView.NEITHER;
		}
		/// <summary>
		/// 比较两个文件中指定段指定表的属性CHK值
		/// </summary>
		/// <param name="strSectionName">指定段,如果不指定段，那么返回FALSE，因为没指明需要比较的段</param>
		/// <param name="strTableName">指定表,如果不指定表，那么会检查该指定段的所有表</param>
		/// <returns>两个文件中指定段指定表的属性CHK值是否相同</returns>
		public bool CompareVersions(string strSectionName,string strTableName)
		{
			// Entries are checked from chkList1 against chkList2; entries found only in chkList2
			// are ignored.
			bool returnFlag=false;
			for(int i=0;i<chkList1.Count;i++)
			{
				XMLCHK xmlChk1=(XMLCHK)chkList1[i];
				bool boolFound=false;
				// Blank table: every chkList1 entry of the section, section-level or table-level,
				// needs a chkList2 entry with the same section and table and an equal CHK. One
				// mismatch or one missing partner returns false, and true needs at least one
				// match.
				if(strTableName.Trim()=="")
				{
					if(xmlChk1.SectionName.ToLower()==strSectionName.Trim().ToLower())
					{
						
						for(int j=0;j<chkList2.Count;j++)
						{
							XMLCHK xmlChk2=(XMLCHK)chkList2[j];
							if(xmlChk2.SectionName.ToLower()==strSectionName.Trim().ToLower() && xmlChk2.TableName.ToLower()==xmlChk1.TableName.ToLower())
							{
								if(xmlChk1.CHK.ToLower()==xmlChk2.CHK.ToLower())
								{
									returnFlag=true;
									boolFound=true;
								}
								else
								{
									return false;
								}
							}
						}
						if(!boolFound)
							return false;
					}
				}
				else
				{
					// Named table: the first matching chkList1 entry and the first matching
					// chkList2 entry decide. If chkList2 lacks the table, the result is false.
					if(xmlChk1.SectionName.ToLower()==strSectionName.Trim().ToLower() && xmlChk1.TableName.ToLower()==strTableName.Trim().ToLower())
					{
						for(int j=0;j<chkList2.Count;j++)
						{
							XMLCHK xmlChk2=(XMLCHK)chkList2[j];
							if(xmlChk2.SectionName.ToLower()==strSectionName.Trim().ToLower() && xmlChk2.TableName.ToLower()==strTableName.Trim().ToLower())
							{
								if(xmlChk1.CHK.ToLower()==xmlChk2.CHK.ToLower())
								{
									return true;
								}
								else
								{
									return false;
								}
							}
						}
					}
				}
			}
			return returnFlag;
		}

		/// <summary>
		/// 比较两个文件中指定段指定表的属性CHK值
		/// </summary>
		/// <param name="strSectionName">指定段</param>
		/// <param name="strTableName">指定表</param>
		/// <param name="intVersion1">第一个文件版本号</param>
		/// <param name="intVersion2">第二个文件版本号</param>
		/// <returns>两个文件中指定段指定表的属性CHK值是否相同</returns>
		public static bool CompareVersions(string strSectionName,string strTableName,int intVersion1,int intVersion2)
		{
			#region commonParameters
			// Streams the first snapshot instead of using the lists, so no SetCHKList call is
			// needed. For each CHK inside the target tables it asks GetCHK for the second
			// snapshot's value. The first unequal CHK returns false, and true needs at least one
			// equal CHK.
			XmlTextReader tr=null;
			bool returnFlag=false;
			string strAttrHead="",strEndHead="",strAttrID="",strCurrentTableName="",strTextCHK="";
			int intSectionDepth=0,intTableDepth=0;
			int intDepth=0;
			XmlNodeType nType = XmlNodeType.None;
			ResourceManager resManager=GetResource();
			#endregion 
			try
			{
                tr = new XmlTextReader(Source.Provider.SnapshotManager.Instance().GetPath(intVersion1));

				// Read the root node.
				tr.Read();
				// The file is already open here. Returning from inside the try still runs finally,
				// which closes it.
				if(strSectionName.Trim()=="")
					return false;
				while (tr.Read())
				{
					nType = tr.NodeType;
					if(nType == XmlNodeType.Element || nType == XmlNodeType.Text || nType == XmlNodeType.EndElement)
					{
						
						strTextCHK="";
						if(nType == XmlNodeType.Element)
						{
							strAttrHead=tr.Name.Trim();
							if(tr.MoveToFirstAttribute())
							{
								strAttrID=tr.GetAttribute(0).Trim();
							}
						}
						else if(nType == XmlNodeType.Text)
						{
							strTextCHK=tr.Value;
						}
						else if(nType == XmlNodeType.EndElement)
							strEndHead=tr.Name;

						intDepth=tr.Depth;

						// The depth rules follow GetCHKList: an element's Depth is read while the
						// reader sits on its first attribute.
						if(intSectionDepth==0)
						{
							//find Element,here fixed attribute Element section
							if(strAttrHead.ToUpper()=="SECTION" && strAttrID.ToLower()==strSectionName.ToLower())
							{
								intSectionDepth=intDepth;
							}
							else if(strAttrHead.ToUpper()=="SECTION" && nType == XmlNodeType.Element)
							{
								// A SECTION other than the target is skipped whole. MoveToElement
								// steps back from its attribute, and closing the ReadSubtree
								// reader leaves the reader on that section's end tag, so its
								// tables are never scanned.
								tr.MoveToElement();
								tr.ReadSubtree().Close();
							}
						}
						else if(intTableDepth==0 && intSectionDepth>0)
						{
							// The end of the target section stops the scan, and returnFlag is
							// returned below.
							if(strEndHead.ToUpper()=="SECTION" && nType == XmlNodeType.EndElement)
							{
								tr.Close();
								break;
							}
							else if(strTableName.Trim()!="")
							{
								if(strAttrHead.ToUpper()=="TABLE" && strAttrID.ToLower()==strTableName.Trim().ToLower() && intDepth==intSectionDepth+1)
								{
									intTableDepth=intDepth;
								}
							}
							else
							{
								if(strEndHead.ToUpper()=="TABLE" && nType == XmlNodeType.EndElement)
								{
									intTableDepth=0;//clean node
								}
								// With no table named, each TABLE with an ID opens scope in turn,
								// and its name is kept for the GetCHK lookup below.
								if(strAttrHead.ToUpper()=="TABLE" && strAttrID!="" && intDepth==intSectionDepth+1)
								{
									strCurrentTableName=strAttrID;
									intTableDepth=intDepth;
								}
							}
		
						}
						else if(intSectionDepth>0 && intTableDepth>0)
						{
							if(strEndHead.ToUpper()=="SECTION" && nType == XmlNodeType.EndElement)
							{
								tr.Close();
								break;
							}
							else if(strEndHead.ToUpper()=="TABLE" && nType == XmlNodeType.EndElement)
							{
								// Closing a table returns to section scope so the next TABLE can
								// be picked up.
								intTableDepth=0;//clean node
							}
							else if(strTableName.Trim()!="")
							{
								if(strAttrHead.ToUpper()=="CHK" && intDepth==intTableDepth+1 && strTextCHK!="")
								{
									// GetCHK trims its own result and returns an empty string when
									// the table is missing in the second snapshot. A CHK that is
									// not blank then counts as different.
									string CHK=GetCHK(strSectionName,strTableName,intVersion2);
									if(strTextCHK.Trim()==CHK)
										returnFlag=true;
									else
										return false;
								}
							}
							else
							{
								if(strAttrHead.ToUpper()=="CHK" && intDepth==intTableDepth+1 && strTextCHK!="")
								{
									string CHK=GetCHK(strSectionName,strCurrentTableName,intVersion2);
									if(strTextCHK.Trim()==CHK)
										returnFlag=true;
									else
										return false;
								}
							}
						}
					}
				}
				tr.Close();
				return returnFlag;
			}
			catch (Exception e)
			{
				Console.WriteLine(resManager.GetString("MSG_040") + e.Message);
			}
			finally
			{
				if(tr!=null)
				{
					tr.Close();
				}
			}
			// Reached only after an exception, which is printed and reported as false.
			return false;
		}

		
		/// <summary>
		/// 获得指定段指定表的属性CHK值
		/// </summary>
		/// <param name="strSectionName"> 指定段</param>
		/// <param name="strTableName"> 指定表</param>
		/// <param name="intVersion"> 指定版本</param>
		/// <returns> 指定段指定表的CHK</returns>
		private static string GetCHK(string strSectionName,string strTableName,int intVersion)
		{
			// Scans one snapshot with the same depth rules as CompareVersions. It returns the
			// trimmed text of the first CHK directly under the named TABLE of the named SECTION.
			XmlTextReader tr=null;
			string strAttrHead="",strEndHead="",strAttrID="",strTextCHK="";
			int intSectionDepth=0,intTableDepth=0;
			int intDepth=0;
			XmlNodeType nType = XmlNodeType.None;
			ResourceManager resManager=GetResource();
			try
			{
                tr = new XmlTextReader(Source.Provider.SnapshotManager.Instance().GetPath(intVersion));
				
				// Read the root node.
				tr.Read();

				while (tr.Read())
				{
					nType = tr.NodeType;
					if(nType == XmlNodeType.Element || nType == XmlNodeType.Text || nType == XmlNodeType.EndElement)
					{
						
						strTextCHK="";
						if(nType == XmlNodeType.Element)
						{
							strAttrHead=tr.Name.Trim();
							if(tr.MoveToFirstAttribute())
							{
								strAttrID=tr.GetAttribute(0).Trim();
							}
						}
						else if(nType == XmlNodeType.Text)
						{
							strTextCHK=tr.Value;
						}
						else if(nType == XmlNodeType.EndElement)
							strEndHead=tr.Name;

						intDepth=tr.Depth;

						if(intSectionDepth==0)
						{
							//find Element,Here can fixed attribute Element section
							if(strAttrHead.ToUpper()=="SECTION" && strAttrID.ToLower()==strSectionName.ToLower())
							{
								intSectionDepth=intDepth;
							}
							else if(strAttrHead.ToUpper()=="SECTION" && nType == XmlNodeType.Element)
							{
								tr.MoveToElement();
								tr.ReadSubtree().Close();
							}
						}
						else if(intTableDepth==0 && intSectionDepth>0)
						{
							if(strEndHead.ToUpper()=="SECTION" && nType == XmlNodeType.EndElement)
							{
								tr.Close();
								break;
							}
							else if(strAttrHead.ToUpper()=="TABLE" && strAttrID.ToLower()==strTableName.Trim().ToLower() && intDepth==intSectionDepth+1)
							{
								intTableDepth=intDepth;
							}
							else if(strAttrHead.ToUpper()=="TABLE" && nType == XmlNodeType.Element)
							{
								tr.MoveToElement();
								tr.ReadSubtree().Close();
							}
		
						}
						else if(intSectionDepth>0 && intTableDepth>0)
						{
							if(strEndHead.ToUpper()=="SECTION" && nType == XmlNodeType.EndElement)
							{
								tr.Close();
								break;
							}
							else if(strAttrHead.ToUpper()=="CHK" && intDepth==intTableDepth+1 && strTextCHK!="")
							{
								// The return happens inside the try, so finally still closes the
								// reader.
								return strTextCHK.Trim();
							}
						}
					}
				}
				tr.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(resManager.GetString("MSG_040") + e.Message);
			}
			finally
			{
				if(tr!=null)
				{
					tr.Close();
				}
			}

			// Empty when the section or table is not found, or after an error.
			return "";
		}

		/// <summary>
		/// Writes an HTML report from chkList1 and chkList2, so SetCHKList must run first. A
		/// section goes into the matched table when CompareVersions(section, "") is true for it.
		/// Otherwise it is listed as unmatched under each side whose list holds it.
		/// </summary>
		public void CompareVersionsAndOutputHtml()
		{
			#region commonParameters
			TextWriter writer=null;
			ResourceManager resManager=GetResource();
			// TABLE1 and TABLE2 start with their heading rows, are built up as strings, and are
			// written after the page head.
			string TABLE1="<TR><TD colSpan=\"2\" align=\"center\" class=\"type1\">" + resManager.GetString("MSG_019") + "</TD></TR>";
			string TABLE2="<TR><TD colSpan=\"2\" align=\"center\" class=\"type2\">" + resManager.GetString("MSG_020") + "</TD></TR>";
			bool Flag=false;
			ArrayList SectionSumLeft=new ArrayList();
			ArrayList SectionSumRight=new ArrayList();
			ArrayList SectionSumAll=new ArrayList();
			#endregion common Parameters
			try
			{
				#region get sectionSum
				// Collects the distinct lowercased section names of each side, with duplicates
				// caught by a linear search.
				for(int i=0;i<chkList1.Count;i++)
				{
					Flag=true;
					XMLCHK xmlSumChk1=(XMLCHK)chkList1[i];
					for(int j=0;j<SectionSumLeft.Count;j++)
					{
						if(xmlSumChk1.SectionName.ToLower()==SectionSumLeft[j].ToString())
						{
							Flag=false;
							break;
						}
					}
					if(Flag)
					{
						SectionSumLeft.Add(xmlSumChk1.SectionName.ToLower());
					}
				}
				for(int i=0;i<chkList2.Count;i++)
				{
					Flag=true;
					XMLCHK xmlSumChk2=(XMLCHK)chkList2[i];
					for(int j=0;j<SectionSumRight.Count;j++)
					{
						if(xmlSumChk2.SectionName.ToLower()==SectionSumRight[j].ToString())
						{
							Flag=false;
							break;
						}
					}
					if(Flag)
					{
						SectionSumRight.Add(xmlSumChk2.SectionName.ToLower());
					}
				}
				#endregion get Section Sum code done

				#region create html file name/html file writer

				string fileName=Public.GetFileName();
				// The report goes to the DirectoryTemp folder under the current directory, named
				// by Public.GetFileName, and replaces any file of that name. A missing folder
				// throws and ends in the catch below.
				writer = new StreamWriter(Environment.CurrentDirectory + "\\"+ ConfigurationSettings.AppSettings["DirectoryTemp"] 
					 + "\\" + fileName +  ".html", false, Encoding.Default);
				Console.WriteLine("Create HTML Output File ................. OK");
				#endregion file

				#region output html head
				writer.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
				writer.WriteLine("<html>");
				writer.WriteLine("<head>");
				writer.WriteLine("<META CONTENT=\"text/html; charset=" + resManager.GetString("MSG_022") + "\">");
				writer.WriteLine("<title>" + resManager.GetString("MSG_023") + "</title>");
				writer.WriteLine("<style> td { font-size:12px; color:#000000; } .title { font-size:16px; color:#00ccff; } .type1 { font-size:14px; color:#0000ff; } .type2 { font-size:14px; color:#ff0000; } </style>");
				writer.WriteLine("</head>");
				writer.WriteLine("<body>");
				writer.WriteLine("<TABLE id=\"Table1\" cellSpacing=\"0\" cellPadding=\"0\" width=\"760\" border=\"1\" align=\"center\">");
				writer.WriteLine("<TR><TD align=\"center\" class=\"title\">" + resManager.GetString("MSG_024") + "</TD><TD align=\"center\" class=\"title\">" + resManager.GetString("MSG_025") + "</TD></TR>");
				#endregion html head end

				#region matching parameters
				for(int i=0;i<chkList1.Count;i++)
				{
					XMLCHK xmlSum1=(XMLCHK)chkList1[i];
					// Several entries can share a section, so the same name may be removed again;
					// Remove then does nothing.
					bool boolMatchSec=CompareVersions(xmlSum1.SectionName,"");
					if(boolMatchSec)
					{
						SectionSumLeft.Remove(xmlSum1.SectionName.ToLower());
						SectionSumRight.Remove(xmlSum1.SectionName.ToLower());

						Flag=true;
						// Adds each matched section name once.
						for(int j=0;j<SectionSumAll.Count;j++)
						{
							if(xmlSum1.SectionName.ToLower()==SectionSumAll[j].ToString())
							{
								Flag=false;
								break;
							}
						}
						if(Flag)
						{
							SectionSumAll.Add(xmlSum1.SectionName.ToLower());
						}
					}
				}
				bool SectionOutPutFlag=true;
				for(int i=0;i<SectionSumAll.Count;i++)
				{
					SectionOutPutFlag=true;
					for(int j=0;j<chkList1.Count;j++)
					{
						XMLCHK xmlSum1=(XMLCHK)chkList1[j];
						if(xmlSum1.SectionName.ToLower()==SectionSumAll[i].ToString())
						{
							if(SectionOutPutFlag)
							{
								// Matched rows show the first snapshot's values in both columns,
								// since the CHKs compared equal. The section row is written once,
								// before its first entry.
								TABLE1+="<tr><td>" + xmlSum1.SectionName + "</td><td>" + xmlSum1.SectionName + "</td></tr>";
								SectionOutPutFlag=false;
							}
							TABLE1+="<tr><td>&nbsp;&nbsp;&nbsp;&nbsp;" + xmlSum1.TableName + "</td><td>&nbsp;&nbsp;&nbsp;&nbsp;" + xmlSum1.TableName + "</td></tr>";
							TABLE1+="<tr><td>&nbsp;&nbsp;&nbsp;&nbsp;CHK: " + xmlSum1.CHK + "</td><td>&nbsp;&nbsp;&nbsp;&nbsp;CHK: " + xmlSum1.CHK + "</td></tr>";
						}
					}
				}
				#endregion output parameter code done

				#region unmatching parameters
				//leftUnmatch
				TABLE2+="<tr><td width = \"50%\"><table cellSpacing=\"0\" cellPadding=\"0\" border=\"1\" width = \"100%\">";
				// Left column: sections of the first snapshot that did not fully match, each with
				// its tables and CHKs.
				for(int i=0;i<SectionSumLeft.Count;i++)
				{
					SectionOutPutFlag=true;
					for(int j=0;j<chkList1.Count;j++)
					{
						XMLCHK xmlSum1=(XMLCHK)chkList1[j];
						if(xmlSum1.SectionName.ToLower()==SectionSumLeft[i].ToString())
						{
							if(SectionOutPutFlag)
							{
								TABLE2+="<tr><td>" + xmlSum1.SectionName + "</td></tr>";
								SectionOutPutFlag=false;
							}
							TABLE2+="<tr><td>&nbsp;&nbsp;&nbsp;&nbsp;" + xmlSum1.TableName + "</td></tr>";
							TABLE2+="<tr><td>&nbsp;&nbsp;&nbsp;&nbsp;CHK: " + xmlSum1.CHK + "</td></tr>";
						}
					}
				}
				TABLE2+="</table></td>";
				//rightUnmatch
				TABLE2+="<td width = \"50%\"><table cellSpacing=\"0\" cellPadding=\"0\" border=\"1\" width = \"100%\">";
				// Right column: the same for the second snapshot. A section found in both but with
				// differing CHKs appears in both columns.
				for(int i=0;i<SectionSumRight.Count;i++)
				{
					SectionOutPutFlag=true;
					for(int j=0;j<chkList2.Count;j++)
					{
						XMLCHK xmlSum2=(XMLCHK)chkList2[j];
						if(xmlSum2.SectionName.ToLower()==SectionSumRight[i].ToString())
						{
							if(SectionOutPutFlag)
							{
								TABLE2+="<tr><td>" + xmlSum2.SectionName + "</td></tr>";
								SectionOutPutFlag=false;
							}
							TABLE2+="<tr><td>&nbsp;&nbsp;&nbsp;&nbsp;" + xmlSum2.TableName + "</td></tr>";
							TABLE2+="<tr><td>&nbsp;&nbsp;&nbsp;&nbsp;CHK: " + xmlSum2.CHK + "</td></tr>";
						}
					}
				}
				TABLE2+="</table></td></tr>";
				#endregion

				#region Output code
				writer.WriteLine(TABLE1);
				writer.WriteLine(TABLE2);
				writer.WriteLine("</TABLE>");
				writer.WriteLine("</body>");
				writer.WriteLine("</html>");
				// finally closes the writer again, and it is the only close when an error occurs
				// before this point.
				writer.Close();
				#region end
				Console.WriteLine("Close HTML Output File .................. " + fileName + ".html");
				Console.WriteLine("Run complete, rc = 0");
				#endregion end

				#endregion Output
			}
			catch(Exception er)
			{
				Console.WriteLine(resManager.GetString("MSG_040") + er.Message);

			}
			finally
			{
				if(writer!=null)
				{
					writer.Close();
				}
			}
		}

		private static ResourceManager GetResource()
		{
			// Runs on every call of the methods above. It reads the Culture setting, sets both
			// cultures of the current thread to it, and loads strings from Resource.dll. A missing
			// setting or assembly throws to the caller.
			string strCI=ConfigurationSettings.AppSettings["Culture"];
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCI);
			Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(strCI);
			Assembly asmbly = Assembly.LoadFrom("Resource.dll");
			return new ResourceManager("Resource.Strings", asmbly);
		}

	}
}
