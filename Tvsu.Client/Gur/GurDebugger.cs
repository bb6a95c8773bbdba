/*
 * Loads an applicability-rules XML file into a tree of Node objects, evaluates that tree against
 * the current machine, and writes or logs the tree as text. Start must run first: it parses the
 * file into the XPathDocument field and builds root by recursing through CreatTree, which uses
 * GetMultipleValues to select child elements. EvaluateNode then walks any subtree, sets Status and
 * Eval on each node from detection calls and external tools, and combines the sons' results
 * according to the element type. ShowTree, WriteFile and LogIt render root afterwards, and Main
 * runs Start then WriteFile for each command-line path.
 */
using System;
using System.Xml.XPath;
using System.IO;
using Telrevex.Util;
using Telrevex.Util.Log;
using Tvsu.Egather;
using System.Diagnostics;
using Tvsu.Environment;
using Tvsu.Engine;
using Tvsu.Util.Log;

namespace Tvsu.Gur
{
	public class GurDebugger
	{
		/// <summary>
		/// Tree built by Start; its direct sons are the children of the document element. It is
		/// only replaced when Start finds the file, so after a missing file it keeps whatever tree
		/// it held before.
		/// </summary>
		public Node root;
        private static TvsuLogger logger = TvsuLogger.Instance;
		/// <summary>
		/// Document parsed by Start; GetSingleValue and GetMultipleValues query it, so they can
		/// only run after a successful Start.
		/// </summary>
		XPathDocument doc;
		/// <summary>
		/// Path passed to Start; WriteFile derives the output name from it and stores that name
		/// back here.
		/// </summary>
		string file;
		/// <summary>
		/// Static, so it is shared by every instance: constructing another GurDebugger or setting
		/// Parser changes the parser used by all of them. EvaluateNode builds a fresh edm from it
		/// on each call.
		/// </summary>
		static EgatherParser parser;
		/// <summary>
		/// Recreated at the top of each EvaluateNode call that gets past the null checks, so
		/// recursive calls keep replacing it.
		/// </summary>
		EgatherDetectionMethods edm;
		/// <summary>
		/// Registry checks used by the _RegistryKey and _RegistryKeyValue cases.
		/// </summary>
		RegistryDetectionMethods rdm = new RegistryDetectionMethods();

		public GurDebugger(EgatherParser Parser)
		{
			// Assigning the static field here also changes the parser seen by existing instances.
			parser = Parser;
		}
		public Tvsu.Egather.EgatherParser Parser
		{
			get{ return parser;	}
			set{ parser = value;}
		}
		/// <summary>
		/// GURDLG 분석 시작
		/// </summary>
		public void Start(string filePath)
		{
			// Stored before the existence check, so WriteFile uses this path even when the file
			// was not found.
			file = filePath;

			FileInfo fileInfo = new FileInfo(file);
			if(fileInfo.Exists==true)
			{
				// Parsing happens only for existing files; parse errors from XPathDocument are not
				// caught here.
				doc = new XPathDocument(file);
				
				//트리 만들기
				string PackagePath = "/Package";
				XPathNavigator navigator = doc.CreateNavigator();
				XPathExpression expr = navigator.Compile(PackagePath);
				XPathNodeIterator it = navigator.Select(expr);
				string packageName = "";
				// "/Package" can only match the document element, so the loop runs at most once;
				// when the root element is not Package, packageName stays empty.
				while (it.MoveNext())
				{
					packageName = it.Current.GetAttribute("id", it.Current.GetNamespace("id"));
				}
				// The package id is the first constructor argument and the fixed text "Package"
				// the second, unlike CreatTree, which passes the element name for both.
				root = new Node(packageName, "Package");
				Console.WriteLine("\nNode Id: " + root.Id + "\n");
				// Counter array for the top level; CreatTree increments its slots to number
				// repeated operator and rule elements.
				int[] rulesP = new int[22];
				Node[] sons = CreatTree("/*", 0, ref rulesP);
				for (int i = 0; i < sons.Length; i++)
				{
					root.AddSon(sons[i]);
				}
	
			}
			else
			{
				logger.Info("File " + file + " doesn't exist");
			}
		}
		/// <summary>
		/// 주어진 xPath 에 대한 트리 작성하기
		/// </summary>
		/// <param name="xPath">작성할 Path</param>
		Node[] CreatTree(string xPath, int it, ref int[] rulesP)
		{
			// Builds the Node array for the child elements of the element at xPath, recursing into
			// each child that has content. rulesP belongs to the caller's level and is shared by
			// all siblings there; subRulesP is new for this call and shared by this element's
			// children, so each parent numbers its own repeated children from 1.
			int[] subRulesP = new int[26];
			
			//operator의 경우 현재 몇번째 Rule인지 xPath에 추가
			string nodeName = xPath.Substring(xPath.LastIndexOf("/")+1);
			switch(nodeName)
			{
				case "And":
					rulesP[0]++;
					xPath = xPath + "[" + rulesP[0].ToString() + "]";
					break;
				case "Or":
					rulesP[1]++;
					xPath = xPath + "[" + rulesP[1].ToString() + "]";
					break;
				case "Not":
					rulesP[2]++;
					xPath = xPath + "[" + rulesP[2].ToString() + "]";
					break;
				case "_AddRemovePrograms":
					rulesP[3]++;
					xPath = xPath + "[" + rulesP[3].ToString() + "]";
					break;
				case "_Bios":
					rulesP[4]++;
					xPath = xPath + "[" + rulesP[4].ToString() + "]";
					break;
				case "_BiosDate":
					rulesP[5]++;
					xPath = xPath + "[" + rulesP[5].ToString() + "]";
					break;
				case "_Coreq":
					rulesP[6]++;
					xPath = xPath + "[" + rulesP[6].ToString() + "]";
					break;
				case "_Driver":
					rulesP[7]++;
					xPath = xPath + "[" + rulesP[7].ToString() + "]";
					break;
				case "_EmbeddedControllerVersion":
					rulesP[8]++;
					xPath = xPath + "[" + rulesP[8].ToString() + "]";
					break;
				case "_ExternalDetection":
					rulesP[9]++;
					xPath = xPath + "[" + rulesP[9].ToString() + "]";
					break;
				case "_FileDate":
					rulesP[10]++;
					xPath = xPath + "[" + rulesP[10].ToString() + "]";
					break;
				case "_FileExists":
					rulesP[11]++;
					xPath = xPath + "[" + rulesP[11].ToString() + "]";
					break;
				case "_FileVersion":
					rulesP[12]++;
					xPath = xPath + "[" + rulesP[12].ToString() + "]";
					break;
				case "_FreeSpace":
					rulesP[13]++;
					xPath = xPath + "[" + rulesP[13].ToString() + "]";
					break;
				case "_HDD":
					rulesP[14]++;
					xPath = xPath + "[" + rulesP[14].ToString() + "]";
					break;
				case "_Ioctl":
					rulesP[15]++;
					xPath = xPath + "[" + rulesP[15].ToString() + "]";
					break;
				case "_MemDetect":
					rulesP[16]++;
					xPath = xPath + "[" + rulesP[16].ToString() + "]";
					break;
				case "_OpticalDriveDetection":
					rulesP[17]++;
					xPath = xPath + "[" + rulesP[17].ToString() + "]";
					break;
				case "_OS":
					rulesP[18]++;
					xPath = xPath + "[" + rulesP[18].ToString() + "]";
					break;
				case "_OSLang":
					rulesP[19]++;
					xPath = xPath + "[" + rulesP[19].ToString() + "]";
					break;
				case "_PnPID":
					rulesP[20]++;
					xPath = xPath + "[" + rulesP[20].ToString() + "]";
					break;
				case "_RegistryKey":
					rulesP[21]++;
					xPath = xPath + "[" + rulesP[21].ToString() + "]";
					break;
				case "_RegistryKeyValue":
					rulesP[22]++;
					xPath = xPath + "[" + rulesP[22].ToString() + "]";
					break;
				case "_SupportedSystems":
					rulesP[23]++;
					xPath = xPath + "[" + rulesP[23].ToString() + "]";
					break;
				case "_SystemVendor":
					rulesP[24]++;
					xPath = xPath + "[" + rulesP[24].ToString() + "]";
					break;
			}
			// Children come back in document order, and sons keeps that order because
			// GetMultipleValues stores them by position.
			XPathNavigator[] selected = GetMultipleValues(xPath + "/*");
			Node[] sons = new Node[selected.Length];
			for (int i = 0; i < selected.Length; i++)
			{
				// The local name is passed for both constructor arguments; later code matches it
				// against Id here and against Type in EvaluateNode.
				sons[i] = new Node(selected[i].LocalName, selected[i].LocalName);
				// Default for elements whose attribute is not captured; the _FileDate case relies
				// on it, since a Date element without attributes yields the single time zone value
				// 0.
				string attributeValue = "0";
				if (sons[i].Id.Equals("_ExternalDetection"))
				{
					// Read without a HasAttributes check; XPathNavigator.GetAttribute returns an
					// empty string when the attribute is absent.
					attributeValue = selected[i].GetAttribute("rc", selected[i].NamespaceURI);
				}
				else if (sons[i].Id.Equals("Date") && selected[i].HasAttributes)
				{
					// The TimeZone text is a comma-separated list that the _FileDate case splits
					// and converts to integers.
					attributeValue = selected[i].GetAttribute("TimeZone", selected[i].NamespaceURI);
				}
				else if (sons[i].Id.Equals("_Coreq") && selected[i].HasAttributes)
				{
					// The name attribute becomes the first argument of the coreq checks in
					// EvaluateNode.
					attributeValue = selected[i].GetAttribute("name", selected[i].NamespaceURI);
				}
				else if (sons[i].Id.Equals("_RegistryKeyValue") && selected[i].HasAttributes)
				{
					// The type attribute chooses how the _RegistryKeyValue case parses its data
					// when the third son is neither Version nor Level.
					attributeValue = selected[i].GetAttribute("type", selected[i].NamespaceURI);
				}
				sons[i].Attribute = attributeValue;
				it++;
				// HasChildren is true for text content as well as child elements, so a leaf
				// element with text still recurses once; an empty element gets neither sons nor
				// NodeValue.
				if (selected[i].HasChildren)
				{
					// The recursive call reuses subRulesP, so numbering of repeated names
					// continues across all children of this element.
					Node[] sonsAux = CreatTree(xPath + "/" + selected[i].LocalName, it, ref subRulesP);
					if (sonsAux.Length != 0)
					{
						for (int j = 0; j < sonsAux.Length; j++)
						{
							sons[i].AddSon(sonsAux[j]);
						}
					}
					else
					{
						// No child elements came back, so the element is a leaf: its text becomes
						// NodeValue and its path, built with the qualified name, becomes NodePath.
						sons[i].NodeValue = selected[i].Value;
						sons[i].NodePath = xPath + "/" + selected[i].Name;
					}
				}
			}
			return sons;
		}

		/// <summary>
		/// 주어진 XPATH의 Value를 돌려준다
		/// </summary>
		string GetSingleValue(string xPath)
		{
			// Returns the string value of the first node matching xPath, or null when nothing
			// matches.
			XPathNavigator newNavigator = doc.CreateNavigator();
			XPathExpression expr = newNavigator.Compile(xPath);
			XPathNodeIterator iter = newNavigator.Select(expr);
			string selected = null;
			while (iter.MoveNext())
			{
				return iter.Current.Clone().Value.ToString();
			}
			return selected;
		}
		/// <summary>
		/// 주어진 XPATH의 Node하위 노드 모두를 돌려 준다
		/// </summary>
		XPathNavigator[] GetMultipleValues(string xPath)
		{
			// Returns clones of all nodes matching xPath in document order; cloning keeps each
			// entry fixed while the iterator moves on.
			XPathNavigator newNavigator = doc.CreateNavigator();
			XPathExpression expr = newNavigator.Compile(xPath);
			XPathNodeIterator iter = newNavigator.Select(expr);
			// Count is taken up front, and the loop relies on CurrentPosition being 0 before the
			// first MoveNext and 1-based afterwards.
			XPathNavigator[] selected = new XPathNavigator[iter.Count];
			while (iter.CurrentPosition < iter.Count)
			{
				iter.MoveNext();
				int i = iter.CurrentPosition;
				XPathNavigator cl = iter.Current.Clone();
				// The position is 1-based, so it is decremented to index the array. Example: with
				// three matches, positions 1, 2 and 3 fill slots 0, 1 and 2, and the loop ends
				// once CurrentPosition equals 3.
				selected[--i] = cl;
			}
			return selected;
		}
		/// <summary>
		/// 생성된 트리 화면에 표시
		/// </summary>
		public void ShowTree()
		{
			// Rendering is delegated to root, so Start must have built the tree first.
			root.ShowSons(0,2);
		}
		/// <summary>
		/// JHELP-GUR 이름으로 목표 Gur형식의 텍스트를 파일로 저장
		/// </summary>
		public void WriteFile()
		{
			// Replaces the last three characters of the input path with gur, so "rules.xml"
			// becomes "rules.gur".
			file = file.Substring(0,file.Length-3) + "gur";
			// The writer is opened before the try block, so a failure to create the file reaches
			// the caller, while failures during formatting or writing are swallowed.
			StreamWriter gurFile = new StreamWriter(file, false);
			try
			{
				// The text comes from root.SonsString, so Start must have built root first.
				string gurString = root.SonsString(0, 2);
				gurFile.Write(gurString);
			}
				// Do nothing, eat exception if we can't write
			catch(Exception)
			{
			}
				// Make sure file is closed
			finally
			{
				gurFile.Close();
			}
		}
		/// <summary>
		/// ApplicabilityRulesTrace.txt 파일에 주어진 Gur형식의 문자열을 출력한다
		/// </summary>
		public void LogIt(string subTree)
		{
			// Opens the trace file under the app data folder in append mode, so each call adds a
			// block after earlier ones; errors while opening are outside the try and reach the
			// caller.
			StreamWriter logFile = new StreamWriter(Path.Combine(Tvsu.Environment.EnvironmentManager.GetAppDataFolder(), "logs\\ApplicabilityRulesTrace.txt"), true);
			try
			{
				logFile.Write(subTree);
				logFile.WriteLine();
				// Separator line that divides one logged subtree from the next.
				logFile.WriteLine("-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-");
			}
				// Do nothing, eat exception if we can't log
			catch(Exception)
			{
			}
				// Make sure file is closed
			finally
			{
				logFile.Close();
			}
		}
		/// <summary>
		/// 로그에 트리의 Gur형식 문자열을 출력한다
		/// </summary>
		public void LogIt()
		{
			// Writes the whole tree through the shared logger instead of the trace file, framed by
			// line breaks.
			logger.Info("\n\r" + root.SonsString(0, 2) + "\n\r");
		}
		/// <summary>
		/// 트리의 각 노드 Evaluation
		/// </summary>
		public void EvaluateNode(Node n, bool compatible)
		{
			// Sets Status and Eval on n, and for most types on its sons, by recursing into
			// operator nodes and calling a detection method or external tool for rule nodes.
			// compatible is passed down unchanged and only the _OS case reads it. A node whose son
			// array is null, or whose Type matches no case, is left untouched.
			if(n==null || n.GetSons()==null)
      		{
				return;
			}
			
			this.edm = new EgatherDetectionMethods(parser);

			string nType = n.Type;
			switch (nType)
			{
				case "DetectInstall":
				{
					// Starts true and drops to false on the first false son; every son is still
					// evaluated, so each one has a Status for the trace.
					bool moreThanEqTaret = true;
					for(int i=0; i < n.GetSons().Length;i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);
						if(n.GetSons()[i].Status.Equals(false) && moreThanEqTaret)
						{
							moreThanEqTaret = false;
						}
					}
					// Negated result: DetectInstall is true when at least one son is false, and
					// false when all sons are true or there are none.
					n.Status	=	!moreThanEqTaret;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "Dependencies":
				{
					bool moreThanEqTaret = true;
					for(int i=0; i < n.GetSons().Length;i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);
						if(n.GetSons()[i].Status.Equals(false) && moreThanEqTaret)
						{
							moreThanEqTaret = false;
						}
					}
					// Conjunction: true only when every son is true, and also true when there are
					// no sons.
					n.Status	=	moreThanEqTaret;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "SeverityOverride":
				{
					bool moreThanEqTaret = true;
					for(int i=0; i < n.GetSons().Length;i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);
						if(n.GetSons()[i].Status.Equals(false) && moreThanEqTaret)
						{
							moreThanEqTaret = false;
						}
					}

					// Same conjunction as Dependencies and And.
					n.Status	=	moreThanEqTaret;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "And":
				{
					bool moreThanEqTaret = true;
					for(int i=0; i < n.GetSons().Length;i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);
						if(n.GetSons()[i].Status.Equals(false) && moreThanEqTaret)
						{
							moreThanEqTaret = false;
						}
					}
					n.Status	= moreThanEqTaret;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "Or":
				{
					// Disjunction without short-circuit: all sons are evaluated and the node
					// becomes true if any son is; no sons gives false.
					n.Status	=	false;
					for(int i=0; i < n.GetSons().Length;i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);
						if(n.GetSons()[i].Status)
						{
							n.Status = true;
						}
					}
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "Not":
				{
					// Only the first son is evaluated and negated; further sons are ignored, and a
					// Not with no sons throws IndexOutOfRangeException.
					EvaluateNode(n.GetSons()[0], compatible);
					n.Status	=	!n.GetSons()[0].Status;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_AddRemovePrograms":
				{
					// Each son is checked alone with a one-element array to set its own trace
					// Status, then all son values are checked together in one call, and only that
					// combined result sets the parent's Status. _Bios, _BiosDate, _OSLang,
					// _SupportedSystems, _SystemVendor and _CPUAddressWidth follow the same
					// pattern.
					string[] values = new string[n.GetSons().Length];
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status	=	edm.EvalAddRemovePrograms(temp);
						n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
						values[i] = temp[0];
					}
					
					n.Status	= edm.EvalAddRemovePrograms(values);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_Bios":
				{
					string[] values = new string[n.GetSons().Length];
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status	=	edm.EvalBiosByLevel(temp);
						n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
						values[i] = temp[0];
					}

					n.Status	= edm.EvalBiosByLevel(values);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_BiosDate":
				{
					string[] values = new string[n.GetSons().Length];
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status	=	edm.EvalBiosDate(temp);
						n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
						values[i] = temp[0];
					}

					n.Status	= edm.EvalBiosDate(values);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_Coreq":
				{
					// Only the first son is used; its Level or Version id chooses the check, with
					// the _Coreq name attribute as the first argument. Any other id leaves the
					// son's Status unchanged, and that value is still copied to the parent.
					string[] keyList = new string[1];
					keyList[0] = n.GetSons()[0].NodeValue;
					if(n.GetSons()[0].Id.Equals("Level"))
					{
						n.GetSons()[0].Status = NoEgatherDetectionMethods.evalCoreqByLevel(n.Attribute, keyList[0]);
					}
					else if(n.GetSons()[0].Id.Equals("Version"))
					{
						n.GetSons()[0].Status = NoEgatherDetectionMethods.evalCoreqByVersion(n.Attribute, keyList[0]);
					}
					n.Status = n.GetSons()[0].Status;
					n.GetSons()[0].Eval = n.Status.ToString();
					n.Eval = n.Status.ToString();
					break;
				}
				case "_Driver":
				{
					// The first son picks the lookup: File, ServiceName or HardwareID. With more
					// than two sons, sons[1] is passed as the third argument and sons[2] must be
					// Level or Version; with two sons, sons[1] is the Level or Version and null is
					// passed instead.
					Node[] sons = n.GetSons();
					if(sons[0].Id.Equals("File"))
					{
						if(sons.Length > 2)
						{
							if(sons[2].Id.Equals("Level"))
							{
								n.Status = edm.EvalDriverByFileByLevel(sons[0].NodeValue, sons[2].NodeValue, sons[1].NodeValue);
							}
							else if(sons[2].Id.Equals("Version"))
							{
								n.Status = edm.EvalDriverByFileByVersion(sons[0].NodeValue, sons[2].NodeValue, sons[1].NodeValue);
							}
						}
						else
						{
							if(sons[1].Id.Equals("Level"))
							{
								n.Status = edm.EvalDriverByFileByLevel(sons[0].NodeValue, sons[1].NodeValue, null);
							}
							else if(sons[1].Id.Equals("Version"))
							{
								n.Status = edm.EvalDriverByFileByVersion(sons[0].NodeValue, sons[1].NodeValue, null);
							}
						}
					}
					else if(sons[0].Id.Equals("ServiceName"))
					{
						if(sons.Length > 2)
						{
							if(sons[2].Id.Equals("Level"))
							{
								n.Status = edm.EvalDriverByServiceNameByLevel(sons[0].NodeValue, sons[2].NodeValue, sons[1].NodeValue);
							}
							else if(sons[2].Id.Equals("Version"))
							{
								n.Status = edm.EvalDriverByServiceNameByVersion(sons[0].NodeValue, sons[2].NodeValue, sons[1].NodeValue);
							}
						}
						else
						{
							if(sons[1].Id.Equals("Level"))
							{
								n.Status = edm.EvalDriverByServiceNameByLevel(sons[0].NodeValue, sons[1].NodeValue, null);
							}
							else if(sons[1].Id.Equals("Version"))
							{
								n.Status = edm.EvalDriverByServiceNameByVersion(sons[0].NodeValue, sons[1].NodeValue, null);
							}
						}
					}
					else if(sons[0].Id.Equals("HardwareID"))
					{
						// All HardwareID sons are collected and the code then indexes past them by
						// count, so they are expected to come first. Example: two HardwareID sons,
						// one other son and a Level son give 4 - 2 = 2 > 1, so sons[3] is the
						// Level and sons[2] the third argument.
						System.Collections.ArrayList hardwareIDList = new System.Collections.ArrayList(0);
						for(int i=0; i < sons.Length; i++)
						{
							if(sons[i].Id.Equals("HardwareID"))
							{
								hardwareIDList.Add(sons[i].NodeValue);
							
							}
						}
						string[] hardwareID = hardwareIDList.ToArray(typeof(string)) as string[];
						int hardwareIDlength = hardwareID.Length;
						bool IsDriverUnsigned = false;
						
						if(sons.Length-hardwareIDlength > 1)
						{
							if(sons[hardwareIDlength+1].Id.Equals("Level"))
							{
								n.Status = edm.EvalDriverVersionByHardwareIDByLevel(hardwareID, sons[hardwareIDlength+1].NodeValue, sons[hardwareIDlength].NodeValue, ref IsDriverUnsigned);
							}
							else if(sons[hardwareIDlength+1].Id.Equals("Version"))
							{
								n.Status = edm.EvalDriverVersionByHardwareIDByVersion(hardwareID, sons[hardwareIDlength+1].NodeValue, sons[hardwareIDlength].NodeValue, ref IsDriverUnsigned);
							}							
						}
						else
						{
							if(sons[hardwareIDlength].Id.Equals("Level"))
							{
								n.Status = edm.EvalDriverVersionByHardwareIDByLevel(hardwareID, sons[hardwareIDlength].NodeValue, null, ref IsDriverUnsigned);
							}
							else if(sons[hardwareIDlength].Id.Equals("Version"))
							{
								n.Status = edm.EvalDriverVersionByHardwareIDByVersion(hardwareID, sons[hardwareIDlength].NodeValue, null, ref IsDriverUnsigned);
							}
						}
					}
					// If no branch matched, Status keeps its previous value and only Eval is
					// refreshed from it.
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_EmbeddedControllerVersion":
				{
					string[] values = new string[n.GetSons().Length];
					// The first son's id decides whether every son is evaluated by level or by
					// version; any other id leaves Status unchanged.
					if(n.GetSons()[0].Id.Equals("Level"))
					{
						for(int i=0; i < n.GetSons().Length; i++)
						{
							string[] temp = new string[1];
							temp[0] = n.GetSons()[i].NodeValue;
							n.GetSons()[i].Status	=	edm.EvalEmbeddedControllerVersionByLevel(temp);
							n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
							values[i] = temp[0];
						}

						n.Status	= edm.EvalEmbeddedControllerVersionByLevel(values);
					}
					else if(n.GetSons()[0].Id.Equals("Version"))
					{
						for(int i=0; i < n.GetSons().Length; i++)
						{
							string[] temp = new string[1];
							temp[0] = n.GetSons()[i].NodeValue;
							n.GetSons()[i].Status	=	edm.EvalEmbeddedControllerVersionByVersion(temp);
							n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
							values[i] = temp[0];
						}

						n.Status	= edm.EvalEmbeddedControllerVersionByVersion(values);
					}
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_ExternalDetection":
				{
					string MethodName = n.NodeValue;
					bool result = false;

					// The check first runs with redirection disabled; if that returns false it
					// runs again after redirection is re-enabled, so a match in either view makes
					// the node true. _FileDate, _FileExists and _FileVersion use the same two-pass
					// pattern.
					Wow64.DisableRedirection();

					result = NoEgatherDetectionMethods.evalExternalDetection(MethodName, n.Attribute);								

					Wow64.EnableRedirection();

					if (!result)
					{
						result = NoEgatherDetectionMethods.evalExternalDetection(MethodName, n.Attribute);
					}

					n.Status	= result;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_FileDate":
				{
					Node[] sons = n.GetSons();
					string filePath = sons[0].NodeValue;
					// sons[0] holds the path and sons[1] the date list; a third son supplies the
					// comparator, otherwise "EQ" is used.
					string dataAuxString = sons[1].NodeValue;
					string comparatorType = "";
					if (sons.Length > 2) 
					{
						comparatorType = sons[2].NodeValue;
					} 
					else if (sons.Length == 2) 
					{
						comparatorType = "EQ";
					}
					string[] dateValue = dataAuxString.Split(new char[] {','});
					// Time zones come from the Date element's TimeZone attribute captured in
					// CreatTree, or "0" when it had no attributes, giving {0}. Example: "9, -5"
					// becomes {9, -5}; a non-numeric entry makes Convert.ToInt32 throw
					// FormatException.
					string[] timeZoneValue = sons[1].Attribute.Split(new char[] {','});
					int[] timeZone=new int[timeZoneValue.Length];
					for(int i=0;i<dateValue.Length;i++)
					{
						dateValue[i]=dateValue[i].Trim();
					}
					for(int i=0;i<timeZoneValue.Length;i++)
					{
						timeZone[i]=Convert.ToInt32(timeZoneValue[i].Trim());
					}

					bool result = false;

					Wow64.DisableRedirection();

					result = NoEgatherDetectionMethods.evalFileDate(filePath, comparatorType, dateValue, timeZone);

					Wow64.EnableRedirection();

					if (!result)
					{
						result = NoEgatherDetectionMethods.evalFileDate(filePath, comparatorType, dateValue, timeZone);
					}

					n.Status	= result;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_FileExists":
				{
					string[] keyList=new string[1];
					// The check uses this node's own text, not its sons.
					keyList[0]=n.NodeValue;
					bool result = false;

					Wow64.DisableRedirection();

					result = NoEgatherDetectionMethods.evalFileExists(keyList);								

					Wow64.EnableRedirection();

					if (!result)
					{
						result = NoEgatherDetectionMethods.evalFileExists(keyList);
					}

					n.Status	= result;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_FileVersion":
				{
					Node[] sons = n.GetSons();
					string filePath = sons[0].NodeValue;
					string fileVersion = sons[1].NodeValue;
					bool result = false;
					// Only Version and Level ids are handled; any other id leaves result false.
					if(sons[1].Id.Equals("Version"))
					{

						Wow64.DisableRedirection();

						result = NoEgatherDetectionMethods.evalFileVersionByVersion(filePath, fileVersion);

						Wow64.EnableRedirection();

						if (!result)
						{
							result = NoEgatherDetectionMethods.evalFileVersionByVersion(filePath, fileVersion);
						}
					}
					else if(sons[1].Id.Equals("Level"))
					{
						Wow64.DisableRedirection();

						result = NoEgatherDetectionMethods.evalFileVersionByLevel(filePath, fileVersion);

						Wow64.EnableRedirection();

						if (!result)
						{
							result = NoEgatherDetectionMethods.evalFileVersionByLevel(filePath, fileVersion);
						}
					}

					n.Status = result;
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_FreeSpace":
				{
					Node[] sons = n.GetSons();
					string drive = sons[0].NodeValue;
					// The drive comes from the first son and the required space from the second;
					// evalFreeSpace takes them in the opposite order.
					string freeSpace = sons[1].NodeValue;
					n.Status	= NoEgatherDetectionMethods.evalFreeSpace(freeSpace, drive);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_HDD":
				{
					Node[] sons = n.GetSons();
					string hard = sons[0].NodeValue;
					string levelVersion  = sons[1].NodeValue;
					// The second son's id selects version or level comparison; other ids leave
					// Status unchanged.
					if(sons[1].Id.Equals("Version"))
					{
						n.Status	= edm.EvalHDDByVersion(hard, levelVersion);
					}
					else if(sons[1].Id.Equals("Level"))
					{
						n.Status	= edm.EvalHDDByLevel(hard, levelVersion);
					}
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_MemDetect":
				{
					Node[] sons = n.GetSons();
					string hostMemory = sons[0].NodeValue;
					string levelMemory  = sons[1].NodeValue;
					// The arguments are passed as second son, then first son.
					n.Status	= NoEgatherDetectionMethods.evalMemDetect(levelMemory, hostMemory);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_OS":
				{
					string[] values = new string[n.GetSons().Length];
					// Starts false and becomes true if any son matches.
					n.Status = false;
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						if (compatible)
						{
							// In compatible mode each OS value is expanded into compatible OS
							// names before the check; when the expansion yields nothing the son is
							// skipped, leaving its Status and Eval as they were.
							string[] tempTrans = Telrevex.Util.Wildcard.TransToCompatibleOSs(temp[0]);
							if (tempTrans != null && tempTrans.Length != 0)
							{
								n.GetSons()[i].Status = edm.EvalOs(tempTrans);
							}
							else
							{
								continue;
							}
						}
						else
						{
							n.GetSons()[i].Status = edm.EvalOs(temp);
						}
						n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
						if(n.GetSons()[i].Status == true)
						{
							n.Status = true;
						}
						values[i] = temp[0];
					}
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_OSLang":
				{
					string[] values = new string[n.GetSons().Length];
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status	=	edm.EvalOsLangs(temp);
						n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
						values[i] = temp[0];
					}
					n.Status	= edm.EvalOsLangs(values);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_PnPID":
				{
					string[] keyList=new string[1];
					// Only this node's own text is checked, as a one-entry list.
					keyList[0]=n.NodeValue;
					n.Status	= edm.EvalPnPID(keyList);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_RegistryKey":
				{
					string[] values = new string[n.GetSons().Length];
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						try
						{
							// A NullReferenceException for one key marks only that son false and
							// passes an empty string into the combined check below; other
							// exceptions propagate.
							n.GetSons()[i].Status	=	rdm.EvalRegistryKey(temp);
							n.GetSons()[i].Eval	= n.GetSons()[i].Status.ToString();
							values[i] = n.GetSons()[i].NodeValue;
						} 
							//When Platform OS Version is different, Some RegistryKey could be not opened.
						catch(System.NullReferenceException)
						{
							n.GetSons()[i].Status = false;
							n.GetSons()[i].Eval	= n.GetSons()[i].Status.ToString();
							values[i] = "";
						}
					}
					// The combined call runs outside the try, so an exception here is not caught.
					n.Status	= rdm.EvalRegistryKey(values);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_RegistryKeyValue":
				{
					// Expects at least three sons: key, value name and data. When the third son is
					// a Version or Level element the data is compared that way; otherwise the type
					// attribute from CreatTree selects the parsing.
					string key = n.GetSons()[0].NodeValue;
					string value = n.GetSons()[1].NodeValue;
					string typeValue = n.GetSons()[2].NodeValue;
					if(n.GetSons()[2].Id.Equals("Version"))
					{
						n.Status = rdm.EvalRegistryValueByVersion(key, value, typeValue);
					}
					else if(n.GetSons()[2].Id.Equals("Level"))
					{
						n.Status = rdm.EvalRegistryValueByLevel(key, value, typeValue);
					}
					else if(n.Attribute.Equals("REG_BINARY"))
					{
						// REG_BINARY data is space-separated hex bytes. Example: "0A FF 10"
						// becomes {0x0A, 0xFF, 0x10}; a token outside 00 to FF makes
						// Convert.ToByte throw.
						string[] hex = typeValue.Split(' ');
						byte[] regBinaryValue = new byte[hex.Length];
						for(int i=0; i < hex.Length;i++)
						{
							regBinaryValue[i] = Convert.ToByte(hex[i],16);
						}
						n.Status = rdm.EvalRegistryKeyValueByValue(key, value, regBinaryValue);
					}
					else
					{
						if(n.Attribute.Equals("REG_DWORD"))
						{
							// REG_DWORD data is parsed as a decimal integer; an unrecognised type
							// attribute leaves Status unchanged.
							int iValue = Convert.ToInt32(typeValue);
							n.Status = rdm.EvalRegistryKeyValueByValue(key, value, iValue);
						}
						else if(n.Attribute.Equals("REG_SZ"))
						{
							n.Status = rdm.EvalRegistryKeyValueByValue(key, value, typeValue);
						}
						else if(n.Attribute.Equals("REG_EXPAND_SZ"))
						{
							n.Status = rdm.EvalRegistryKeyValueByValue(key, value, typeValue);
						}
					}
					n.Eval = n.Status.ToString();
					break;
				}
				case "_SupportedSystems":
				{
					string[] values = new string[n.GetSons().Length];
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status	=	edm.EvalSupportedSystems(temp);
						n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
						values[i] = temp[0];
					}
					n.Status	= edm.EvalSupportedSystems(values);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_SystemVendor":
				{
					string[] values = new string[n.GetSons().Length];
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						// Uses the same detection call as _SupportedSystems.
						n.GetSons()[i].Status	=	edm.EvalSupportedSystems(temp);
						n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
						values[i] = temp[0];
					}
					n.Status	= edm.EvalSupportedSystems(values);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_CPUAddressWidth":
				{
					string[] values = new string[n.GetSons().Length];
					for(int i=0; i < n.GetSons().Length; i++)
					{
						string[] temp = new string[1];
						temp[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status	=	edm.EvalCPU(temp);
						n.GetSons()[i].Eval	=	n.GetSons()[i].Status.ToString();
						values[i] = temp[0];
					}
					n.Status	= edm.EvalCPU(values);
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_Ioctl":
				{
					//If IOCTL node has no children it aborts evaluation
					if(n.GetSons().Length==0)
					{
						// Leaving here skips the node entirely, so Status and Eval keep their
						// previous values.
						break;
					}
					// Son values are joined with commas for the tool's argument. Example: sons "A"
					// and "B" build "A,B," and the trailing comma is removed before the call.
					string CmdLine=String.Empty;
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						CmdLine+=n.GetSons()[i].NodeValue;
						CmdLine+=",";
					}
					// int.MinValue marks the absence of a valid return code and is checked before
					// any bits are read.
					int retCode = int.MinValue;
					if(CmdLine!=null && 0 < CmdLine.Length)
					{
						CmdLine=CmdLine.Remove(CmdLine.Length-1,1);
						// Runs tpisysid3.exe from the install directory and treats its return code
						// as a set of bits.
						retCode = WindowsServiceInstaller.ExecuteHideCommand(EnvironmentManager.InstallDirectory, "tpisysid3.exe", CmdLine);
					}else{
						break;						
					}

					if(int.MinValue == retCode)
					{
						logger.Logger.Log(Level.ERROR, "Return code of tpisysid3 in GurDebugger is invalid.");
						n.Status = false;
						n.Eval = n.Status.ToString();
						break;
					}
					// Starts false; each son recognised by a case-insensitive name compare is true
					// when its bitmask is set in retCode, unknown names are false, and the node
					// becomes true if any son is.
					n.Status = false;//初期化
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						if(StringUtilities.Compare(n.GetSons()[i].NodeValue, NoEgatherDetectionMethods.GWWAN, true))
						{
							n.GetSons()[i].Status	=	(retCode & NoEgatherDetectionMethods.GWWAN_BITMASK) > 0;
						}
						else if(StringUtilities.Compare(n.GetSons()[i].NodeValue, NoEgatherDetectionMethods.TOSA, true))
						{
							n.GetSons()[i].Status	=	(retCode & NoEgatherDetectionMethods.TOSA_BITMASK) > 0;
						}
						else if(StringUtilities.Compare(n.GetSons()[i].NodeValue, NoEgatherDetectionMethods.KARAFUTO, true))
						{
							n.GetSons()[i].Status	=	(retCode & NoEgatherDetectionMethods.KARAFUTO_BITMASK) > 0;
						}
						else if(StringUtilities.Compare(n.GetSons()[i].NodeValue, NoEgatherDetectionMethods.AKITA, true))
						{
							n.GetSons()[i].Status	=	(retCode & NoEgatherDetectionMethods.AKITA_BITMASK) > 0;
						}
						else if(StringUtilities.Compare(n.GetSons()[i].NodeValue, NoEgatherDetectionMethods.APS, true))
						{
							n.GetSons()[i].Status	=	(retCode & NoEgatherDetectionMethods.APS_BITMASK) > 0;
						}
						else if(StringUtilities.Compare(n.GetSons()[i].NodeValue, NoEgatherDetectionMethods.UB, true))
						{
							n.GetSons()[i].Status	=	(retCode & NoEgatherDetectionMethods.UB_BITMASK) > 0;
						}
						else if(StringUtilities.Compare(n.GetSons()[i].NodeValue, NoEgatherDetectionMethods.BDCB, true))
						{
							n.GetSons()[i].Status	=	(retCode & NoEgatherDetectionMethods.BDCB_BITMASK) > 0;
						}
						else if(StringUtilities.Compare(n.GetSons()[i].NodeValue, NoEgatherDetectionMethods.SATAPM, true))
						{
							n.GetSons()[i].Status	=	(retCode & NoEgatherDetectionMethods.SATAPM_BITMASK) > 0;
						}else{
							n.GetSons()[i].Status	=	false;
						}

						n.GetSons()[i].Eval	= n.GetSons()[i].Status.ToString();
						if(n.GetSons()[i].Status)
						{
							n.Status = true;//OR関係
						}
					}
					n.Eval	=	n.Status.ToString();
					break;
				}
				case "_OpticalDriveDetection":
				{
					//If OpticalDriveDetection node has no children it aborts evaluation
					if(n.GetSons().Length==0)
					{
						break;
					}
					string CmdLine = null;
					int[] results = new int[n.GetSons().Length];
					// DEVICENAME sons get successive bits starting at 0x10000, so the first gets
					// 0x10000, the second 0x20000, and so on; TYPE sons get the fixed bitmask for
					// their drive type, and an unknown type leaves 0, which can never match.
					int returnValue = 0x10000;
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						string value = n.GetSons()[i].NodeValue;
						// This case switches on the upper-cased Type rather than Id; sons whose
						// type is neither TYPE nor DEVICENAME keep 0.
						string id = n.GetSons()[i].Type.ToUpper();
						switch(id)
						{
							case "TYPE":
							if(StringUtilities.Compare(value, NoEgatherDetectionMethods.CD_ROM, true))
							{
								results[i] = NoEgatherDetectionMethods.CD_ROM_BITMASK;
							}
							else if(StringUtilities.Compare(value, NoEgatherDetectionMethods.CD_R, true))
							{
								results[i] = NoEgatherDetectionMethods.CD_R_BITMASK;
							}
							else if(StringUtilities.Compare(value, NoEgatherDetectionMethods.CD_RW, true))
							{
								results[i] = NoEgatherDetectionMethods.CD_RW_BITMASK;
							}
							else if(StringUtilities.Compare(value, NoEgatherDetectionMethods.DVD_ROM, true))
							{
								results[i] = NoEgatherDetectionMethods.DVD_ROM_BITMASK;
							}
							else if(StringUtilities.Compare(value, NoEgatherDetectionMethods.DVD_R, true))
							{
								results[i] = NoEgatherDetectionMethods.DVD_R_BITMASK;
							}
							else if(StringUtilities.Compare(value, NoEgatherDetectionMethods.DVD_RAM, true))
							{
								results[i] = NoEgatherDetectionMethods.DVD_RAM_BITMASK;
							}
							else if(StringUtilities.Compare(value, NoEgatherDetectionMethods.BD_ROM, true))
							{
								results[i] = NoEgatherDetectionMethods.BD_ROM_BITMASK;
							}
							else if(StringUtilities.Compare(value, NoEgatherDetectionMethods.BD_RW, true))
							{
								results[i] = NoEgatherDetectionMethods.BD_RW_BITMASK;
							}
							else if(StringUtilities.Compare(value, NoEgatherDetectionMethods.HD_DVD, true))
							{
								results[i] = NoEgatherDetectionMethods.HD_DVD_BITMASK;
							}
							break;
							case "DEVICENAME":
							// CmdLine starts as null, and concatenating onto null in C# simply
							// yields the appended text.
							CmdLine+=value;
							CmdLine+=",";
							results[i] = returnValue;
							returnValue <<= 1;
							break;
						}
					}
					int retCode = int.MinValue;
					if(CmdLine!=null && 0 < CmdLine.Length)
					{
						CmdLine=CmdLine.Remove(CmdLine.Length-1,1);
						// The joined names are wrapped in quotes and passed after -n. Example:
						// names "X" and "Y" give -n "X,Y".
						CmdLine = "\"" + CmdLine + "\"";
						retCode = WindowsServiceInstaller.ExecuteHideCommand(EnvironmentManager.InstallDirectory, "EnumCD.exe", "-n " + CmdLine);
					}
					else
					{
						// With no DEVICENAME sons the tool runs without arguments.
						retCode = WindowsServiceInstaller.ExecuteHideCommand(EnvironmentManager.InstallDirectory, "EnumCD.exe", null);
					}

					if(int.MinValue == retCode)
					{
						logger.Logger.Log(Level.ERROR, "Return code of EnumCD in GurDebugger is invalid.");
						n.Status = false;
						n.Eval = n.Status.ToString();
						break;
					}
					n.Status = false;//初期化
					for(int i=0;i<results.Length;i++)
					{
						// A son is true when its mask shares any bit with the return code; the
						// node is true if any son is.
						if((results[i] & retCode) != 0)
						{
							n.GetSons()[i].Status = true;
							n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
							if(!n.Status)
							{
								n.Status = true;//OR関係
							}
						}
						else
						{
							n.GetSons()[i].Status = false;
							n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
						}
					}
					n.Eval	=	n.Status.ToString();
					break;
				}
			}
		}
		/// <summary>
		/// Debugger 실행 main
		/// </summary>
		public static void Main(string[] args)
		{
			// Each argument is treated as a rules file, parsed, then written beside it with a gur
			// suffix; all instances share the parser taken here.
			GurDebugger Debugger = new GurDebugger(Tvsu.Egather.EgatherManager.Egather);
			for(int i=0; i<args.Length; i++)
			{
				Debugger.Start(args[i]);
				// WriteFile runs whether or not Start found the file, so it renders whatever root
				// currently holds.
				Debugger.WriteFile();
			}

			// Keeps the console open until Enter is pressed.
			Console.ReadLine();
		}
	}
}
