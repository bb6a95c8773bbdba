/*
 * Checks whether two versioned snapshot XML files hold the same CHK text for a given SECTION, or
 * for a TABLE inside it. CompareVersions streams the first file forward. For each CHK element it
 * reaches in scope, it calls GetCHK, which opens the second file afresh and returns the first
 * matching CHK text. Both methods use the same nested scan, and an empty table name widens the
 * scope to the whole section.
 */
using System;
using System.Resources;
using System.Xml;
using Evritra.TELREVEX.IA.Pub;
using System.Configuration;
namespace Evritra.TELREVEX.IA.XML
{
	/// <summary>
	/// COMPARE 的摘要说明。
	/// </summary>
	public class Compare
	{
		public Compare()
		{
		}

		/// <summary>
		/// 比较两个文件中指定段指定表的属性CHK值
		/// </summary>
		/// <param name="strSectionName">指定段</param>
		/// <param name="strTableName">指定表</param>
		/// <param name="intVersion1">第一个文件版本号</param>
		/// <param name="intVersion2">第二个文件版本号</param>
		/// <returns>两个文件中指定段指定表的属性CHK值是否相同</returns>
		public bool CompareVersions(string strSectionName,string strTableName,int intVersion1,int intVersion2)
		{
			try
			{
				// Starts false and is only ever set to true, so one matching CHK anywhere in scope
				// is enough for a true result.
				bool returnFlag=false;
				// A blank section name skips both files and yields false.
				if(strSectionName.Trim()!="")
				{
                    // The reader only moves forward, so each scope is found by reading on from the
                    // point where the enclosing element matched.
                    XmlTextReader tr1 = new XmlTextReader(Source.Provider.SnapshotManager.Instance().GetPath(intVersion1));
					tr1.Read();
					while(tr1.Read())
					{
						if(tr1.NodeType==XmlNodeType.Element)
						{
							if(tr1.Name.Trim()=="SECTION" && tr1.GetAttribute("ID").Trim()==strSectionName.Trim())
							{
								if(strTableName.Trim()!="")
								{
									while(tr1.Read())
									{
										if(tr1.NodeType==XmlNodeType.Element)
										{
											// End tags are not Element nodes, so the section's end
											// is seen only when the next SECTION start tag
											// appears.
											if(tr1.Name.Trim()=="SECTION")
												break;
											if(tr1.Name.Trim()=="TABLE" && tr1.GetAttribute("ID").Trim()==strTableName.Trim())
											{
												while(tr1.Read())
												{
													if(tr1.NodeType==XmlNodeType.Element)
													{
														if(tr1.Name.Trim()=="TABLE")
															break;
														// ReadString consumes the CHK text; GetCHK reopens
														// and rescans the second file for every CHK reached
														// here.
														if(tr1.Name.Trim()=="CHK" && tr1.ReadString()==GetCHK(strSectionName,strTableName,intVersion2))
															returnFlag=true;
													}
											
												}											
											}
										}											
									}
								}
								else
								{									
									while(tr1.Read())
									{
										if(tr1.NodeType==XmlNodeType.Element)
										{
											if(tr1.Name.Trim()=="SECTION")
												break;
											if(tr1.Name.Trim()=="CHK" && tr1.ReadString()==GetCHK(strSectionName,strTableName,intVersion2))
												returnFlag=true;
										}							
									}
								}
							}
						}
					}
					tr1.Close();
				}
				// False when the section or table is absent, or when no CHK text equals the second
				// file's value.
				return returnFlag;
		
			}
			catch(Exception e)
			{
				// Any exception, such as a SECTION or TABLE without an ID attribute making Trim
				// fail on null, is printed and counted as a mismatch.
				Console.WriteLine("Error:" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// 获得指定段指定表的属性CHK值
		/// </summary>
		/// <param name="strSectionName"> 指定段</param>
		/// <param name="strTableName"> 指定表</param>
		/// <param name="intVersion"> 指定版本</param>
		/// <returns> 指定段指定表的CHK</returns>
		private string GetCHK(string strSectionName,string strTableName,int intVersion)
		{
			try
			{

				if(strSectionName.Trim()!="")
				{
                    XmlTextReader tr = new XmlTextReader(Source.Provider.SnapshotManager.Instance().GetPath(intVersion));
					tr.Read();
					while(tr.Read())
					{
						if(tr.NodeType==XmlNodeType.Element)
						{
							if(tr.Name.Trim()=="SECTION" && tr.GetAttribute("ID").Trim()==strSectionName.Trim())
							{
								if(strTableName.Trim()!="")
								{
									while(tr.Read())
									{
										if(tr.NodeType==XmlNodeType.Element)
										{
											if(tr.Name.Trim()=="SECTION")
												break;
											if(tr.Name.Trim()=="TABLE" && tr.GetAttribute("ID").Trim()==strTableName.Trim())
											{
												while(tr.Read())
												{
													if(tr.NodeType==XmlNodeType.Element)
													{
														if(tr.Name.Trim()=="TABLE")
															break;
														// Only the first CHK in the table is returned; later
														// ones are never read.
														if(tr.Name.Trim()=="CHK")
															return tr.ReadString();
													}
											
												}											
											}
										}											
									}
								}
								else
								{									
									while(tr.Read())
									{
										if(tr.NodeType==XmlNodeType.Element)
										{
											if(tr.Name.Trim()=="SECTION")
												break;
											// Without a table name, the first CHK inside the
											// section is taken, even one nested in a TABLE.
											if(tr.Name.Trim()=="CHK")
												return tr.ReadString();
										}							
									}
								}
							}
						}
					}
					tr.Close();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Error:" + e.Message);
			}
			// An empty string means no CHK was found, the section name was blank, or reading
			// failed.
			return "";
		}
	}
}
