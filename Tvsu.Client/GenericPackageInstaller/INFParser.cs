namespace Tvsu.GenericPackageInstaller
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Text;
	using System.IO;
	using Tvsu.Util.Log;
	using Level = Telrevex.Util.Log.Level;

	//! INFParser public class.
	/*!
        INFParser is the public class used to get the Hardware Ids defined in an INF file
	*/
	public class INFParser
	{
        //! INFParser constructor.
        /*!
          Parses the INF file and collects the hardware ids of the local system that apply to the package.

          \param infFile path of the INF file
          \param manufacturer manufacturer entry to look for
          \param deviceDescription device descriptions to look for
        */
		public INFParser(string infFile, string manufacturer, string[] deviceDescription)
		{
			system = new SectionModel();

			this.infFile = infFile.Trim();
			this.manufacturer = manufacturer.Trim();
			this.deviceDescription= deviceDescription;

			INFManufacturerSection = getSection("[Manufacturer]");
			if(INFManufacturerSection.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "No [Manufacturer] section found");
				throw new Exception("Manufacturer section not found.");
			}
			loger.Logger.Log(Level.DEBUG, String.Format("Manufacturer section: {0}", INFManufacturerSection));

			INFManufacturerLine = getManufacturerLine(INFManufacturerSection);
			if(INFManufacturerLine.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "The Manufacturer section content is empty");
				throw new Exception(String.Format("The manufacturer {0} was not found.", manufacturer));
			}
			loger.Logger.Log(Level.DEBUG, String.Format("Manufacturer line: {0}", INFManufacturerLine));

			INFModelsSectionLine = getModelsForManufacturer();
			if(INFModelsSectionLine.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "No model sections found for the manufacturer");
				throw new Exception(String.Format("There are not sections defined for manufacturer: {0}", manufacturer));
			}
			loger.Logger.Log(Level.DEBUG, String.Format("Models: {0}", INFModelsSectionLine));

			INFApplicableModelSection = getApplicableSection();
			if(INFApplicableModelSection.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "No sections applicable for "+manufacturer+" were found.");
				throw new Exception(String.Format("No sections applicable for {0} were found.", manufacturer));
			}
			loger.Logger.Log(Level.DEBUG, String.Format("Applicable model section: {0}", INFApplicableModelSection));

			INFSectionContent = getSection(String.Format("[{0}]", INFApplicableModelSection));
			if(INFSectionContent.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "The models section is empty");
				throw new Exception(String.Format("The models section is empty for this device: {0}", this.deviceDescription));
			}
			loger.Logger.Log(Level.DEBUG, String.Format("Section {0} content: {1}", INFApplicableModelSection, INFSectionContent));

			INFApplicableDeviceLines = getLinesStartingWith(INFSectionContent, this.deviceDescription);
			if(INFApplicableDeviceLines.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "The corresponding install section does not contains DeviceDecs for the current Package");
				throw new Exception(String.Format("The corresponding install section for: {0} does not contain entries for it.", this.deviceDescription));
			}
			loger.Logger.Log(Level.DEBUG, String.Format("Device description lines: {0}", INFApplicableDeviceLines));

			INFHardwareIDs = getHardwareIDList();
			if(INFHardwareIDs == null || INFHardwareIDs.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "Now hardware IDs defined for the current data.");
				throw new Exception("Now hardware IDs defined for the current data.");
			}

			string [] PackageHardwareIDs = INFHardwareIDs.Split( commaDelimiter );
			loger.Logger.Log(Level.DEBUG, String.Format("Hardware IDs: {0}", INFHardwareIDs));


			string[] HardwareIDS_LOCALSYSTEM = Tvsu.Egather.EgatherManager.Egather.PnPIDs;

			string ids_temp = "";
			foreach(string temp in HardwareIDS_LOCALSYSTEM)
				ids_temp += string.Format("{0} \n\r",temp);
			loger.Logger.Log(Level.DEBUG, String.Format("Hardware ids return by Egather = {0}",ids_temp));

			foreach(string localHardwareID in HardwareIDS_LOCALSYSTEM)
			{
				foreach(string packageHardwareID in PackageHardwareIDs)
					{
						if(packageHardwareID.StartsWith("*"))
						{
							if((localHardwareID.ToLower(CultureInfo.InvariantCulture).EndsWith(packageHardwareID.Substring(1).ToLower(CultureInfo.InvariantCulture)))
								&& (hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(packageHardwareID.ToLower(CultureInfo.InvariantCulture))<0))
								ConcatIfNotIncluded(localHardwareID);
						}
						else if(Telrevex.Util.StringUtilities.Compare(localHardwareID, packageHardwareID, true))
						{		// Exact match
							if(hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(packageHardwareID.ToLower(CultureInfo.InvariantCulture))<0)
								ConcatIfNotIncluded(localHardwareID);
						}
						else if((localHardwareID.ToLower(CultureInfo.InvariantCulture).StartsWith(packageHardwareID.ToLower(CultureInfo.InvariantCulture)))
							// Additional criteria, HR is not included
							&& (hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(packageHardwareID.ToLower(CultureInfo.InvariantCulture))<0))
							ConcatIfNotIncluded(localHardwareID);
					}
			}

			if(hardwareID.EndsWith(","))
				hardwareID = hardwareID.Substring(0, hardwareID.Length-1);
			if(hardwareID.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "NO Hardware IDS applicables ofr the target system were found");
				throw new Exception("No hardware id found in the target machine.");
			}
			ids_temp = "";
			string[] ids_temp2 = hardwareID.Split( commaDelimiter );
			foreach(string temp in ids_temp2)
				ids_temp += string.Format("{0} \n\r",temp);
			loger.Logger.Log(Level.DEBUG, String.Format("Hardware ID's that apply to the system = {0}",ids_temp));

		}
        //! HardwareID public property.
        /*!
         HardwareID property gets the hardware id.

        */
		public string HardwareID{
			get{return hardwareID;}
		}

        //! ConcatIfNotIncluded private method.
        /*!
         This method is used to append the hardware ID to the hardware ID collection if it is not included
        */
		private void ConcatIfNotIncluded(string id)
		{
			foreach(string herdwareId in hardwareID.Split( commaDelimiter ))
				if(Telrevex.Util.StringUtilities.Compare(id, herdwareId, true))
					return;

			hardwareID+=id+",";
		}


        //! getLinesStartingWith private method.
        /*!
          getLinesStartingWith is used to retrieves a line from a content that starts with specific substring

          \param content is the content
          \param substring is the substring
        */
		private string getLinesStartingWith(string content, string [] substring)
		{
			StringBuilder returnedString = new StringBuilder("");
			string [] stringLines = content.Split( newLineDelimiter );
			foreach(string s in stringLines)
				if(startsWithInArrayElement(s.Trim(), substring))
					returnedString.Append(s.Trim() + "\n");
			return returnedString.ToString();
		}

        //! startsWithInArrayElement private method.
        /*!
          This method checks whether a string starts with any element of an array, ignoring case.

          \param cad is the string to check
          \param array is the list of prefixes
        */
		private bool startsWithInArrayElement(string cad, string []array)
		{
			foreach(string s in array)
				if(cad.Trim().ToLower(CultureInfo.InvariantCulture).StartsWith(s.Trim().ToLower(CultureInfo.InvariantCulture)))
					return true;
			return false;
		}


        //! getSection private method.
        /*!
          getSection is used to read the lines of a section of the INF file without comments.

          \param sectionName is the name of the section
        */
		private string getSection( string sectionName)
		{
			StringBuilder section = new StringBuilder("");
			StreamReader file= null;
			try{
				file= new StreamReader(infFile, true);
				string readLine= removeComments(file.ReadLine());
				while(readLine!= null)
				{
					if(String.Compare(readLine, sectionName, true, CultureInfo.InvariantCulture)==0)
					{
						readLine= removeComments(file.ReadLine());
						while(readLine!= null && !readLine.StartsWith("["))
						{
							if(!readLine.StartsWith(";") && readLine.Length>0)
								section.Append(readLine+"\n");
							readLine= removeComments(file.ReadLine());
						}
					}
					else
						readLine= removeComments(file.ReadLine());
				}

			}
			catch(IOException)
			{
				loger.Logger.Log(Level.DEBUG, String.Format("Cannot find file: "+infFile));
			}
			finally
			{
				if(file!= null)
					file.Close();
			}
			return section.ToString();
		}

        //! getHardwareIDList private method.
        /*!
          This method is used to retrieve the hardwareID in the list.
        */
		private string getHardwareIDList()
		{
			string [] lines = INFApplicableDeviceLines.Split( newLineDelimiter );
			string hardwareids="";
			foreach(string s in lines)
			{
				int commaPosition= s.IndexOf(",");
				if(commaPosition>0)
					foreach(string id in s.Substring(commaPosition+1).Split( commaDelimiter ))
						hardwareids+= id.Trim() + ",";
			}
			return hardwareids;
		}

        //! getManufacturerLine private method.
        /*!
          This method returns the line of the manufacturer section that starts with the manufacturer.

          \param manufacturerSection content of the manufacturer section
        */
		private string getManufacturerLine(string manufacturerSection)
		{
			string [] lines = manufacturerSection.Split( newLineDelimiter );
			foreach(string line in lines)
				if(line.ToLower(CultureInfo.InvariantCulture).StartsWith(manufacturer.ToLower(CultureInfo.InvariantCulture)))
					return line;
			return "";
		}


        //! getApplicableSection private method.
        /*!
          This method returns the models section decorated for the current system.
        */
		private string getApplicableSection()
		{
			string availableSections = INFModelsSectionLine;

			ArrayList pivots= new ArrayList();

			string []sectionList= INFModelsSectionLine.Split( commaDelimiter );
			if(sectionList.Length==1)
				return sectionList[0];
			else if(sectionList.Length==0)
				return "";
			else if(sectionList.Length>2)
			{
				string[] sectionList2= new  string[sectionList.Length-1];
				System.Array.Copy(sectionList, 1, sectionList2, 0,  sectionList.Length-1);
				MyArrayComparer comparer = new MyArrayComparer();
				System.Array.Sort(sectionList2, comparer);
				System.Array.Copy(sectionList2, 0, sectionList, 1,  sectionList2.Length);
			}
		foreach(string s in sectionList)
			{
				pivots.Add(s.Trim());
			}

			string currentPivot= (string)pivots[0];
			StringBuilder minPivot= new StringBuilder(currentPivot);
			int minPivotPos= 0;

			bool assign= false;
			for(int x= 1; x<pivots.Count; x--,x++)
			{
				string tempPivot= (string)pivots[x];
				if(isPivot(tempPivot))
				{
					currentPivot= tempPivot;

					pivots.RemoveAt(minPivotPos);
					minPivotPos= x-1;
					x-=1;
					assign= true;
					break;
				}
				else
					pivots.RemoveAt(x);
			}

			if(!assign)
				return currentPivot;

			if(pivots.Count==1)
				return minPivot.ToString() + "." + currentPivot;

			for(int x= 1; x<pivots.Count; x++)
			{
				string tempPivot= (string)pivots[x];
				if(isPivot(tempPivot))
				{
					if(comparePivots(tempPivot,currentPivot))
					{
						currentPivot= tempPivot;
						x--;
						pivots.RemoveAt(0);
					}
					else
					{
						pivots.RemoveAt(x);
						x--;
					}
				}
				else
				{
					pivots.RemoveAt(x);
					x--;
				}
			}
			return  minPivot.ToString()+ "." + currentPivot;
		}

        //! comparePivots private method.
        /*!
          comparePivots is used to compare both pivots.

          \param tempPivot temporary pivot value
          \param currentPivot current pivot value
        */
		private bool comparePivots(string tempPivot , string currentPivot)
		{
			SectionModel temp= new SectionModel(tempPivot);
			SectionModel current= new SectionModel(currentPivot);

				// T     -1
				// C       10
				if(temp.MajorVersion==-1 && current.MajorVersion!=-1)
					return false;

				// T      5
				// C      1
				if(temp.MajorVersion > current.MajorVersion)
					return true;
				if(temp.MajorVersion < current.MajorVersion)
					return false;

				// T      -1
				// C       10
				if(temp.MinorVersion==-1 && current.MinorVersion!=-1)
					return false;

				// T       5
				// C       3
				if(temp.MinorVersion > current.MinorVersion)
					return true;

				// T      -1
				// C       0x10
				if(temp.ProductType==-1 && current.ProductType!=-1)
					return false;
				// T      0x10
				// C       -1
				if(temp.ProductType!=-1 && current.ProductType==-1)
					return true;

				// T      -1
				// C       10
				if(temp.SuiteMask==-1 && current.SuiteMask!=-1)
					return false;
				// T      10
				// C       -1
				if(temp.SuiteMask!=-1 && current.SuiteMask==-1)
					return true;

				// T      ""
				// C       x86
				if(current.Architecture.Equals("") && !temp.Architecture.Equals(""))
					return true;
			return false;
		}

        //! isPivot private method.
        /*!
          isPivot is used to take the pivot.

          \param tempPivot temporary pivot value
        */
		private bool isPivot(string tempPivot)
		{
			SectionModel temp= new SectionModel(tempPivot);
			if(temp.MajorVersion != -1 && temp.MajorVersion > system.MajorVersion)
				return false;

			if(temp.MinorVersion != -1)
			{
				if(temp.MajorVersion != -1)
				{
					if(temp.MajorVersion == system.MajorVersion && temp.MinorVersion > system.MinorVersion )
						return false;
				}
				else if(temp.MinorVersion > system.MinorVersion )
					return false;
			}

			if(temp.ProductType != -1 && temp.ProductType != system.ProductType)
				return false;

			if(temp.SuiteMask != -1 && ((temp.SuiteMask & system.SuiteMask) != temp.SuiteMask))
				return false;

			if( !temp.Architecture.Equals("") && String.Compare(temp.Architecture, system.Architecture, true)!= 0)
				return false;

			return true;
		}

        //! removeComments public method.
        /*!
          removeComments is the public method used to remove the comments.

          \param s is the string
        */
		public string removeComments(string s)
		{
			int position;
			if(s!=null)
			{
				s = s.Trim();
				position = s.IndexOf(";");
				if(position != -1)
					s= s.Substring(0,position).Trim();
			}
			return s;
		}

        //! getModelsForManufacturer public method.
        /*!
          getModelsForManufacturer is the public method used to get the models assigned for the specific manufacturer.
        */
		public string getModelsForManufacturer()
		{
			string modelsSection= "";
			try{
				modelsSection= INFManufacturerLine.Substring(INFManufacturerLine.IndexOf("=")+1);
			}
			catch(System.ArgumentOutOfRangeException)
			{
				return "";
			}
			if(modelsSection.Equals(INFManufacturerLine))
				return "";
			else
				return removeComments(modelsSection);
		}

        //! Main private static method.
        /*!
          This method parses a sample INF file.
        */
		private static void Main()
		{
			string file= @"C:\Atmel\AtmelTpm.inf";
			string []some2= {"%TPMDESC%  "};
			INFParser parser = new INFParser(file, "\t\t%ATMEL%  ",some2);
		}

		private SectionModel system;
		private string [] deviceDescription;

		private Tvsu.Util.Log.TvsuLogger loger= TvsuLogger.Instance;
		private char[] commaDelimiter= {','};
		private char[] semiColonDelimiter= {';'};
		private char[] newLineDelimiter= {'\n'};

		private string INFManufacturerSection="";
		private string INFManufacturerLine="";
		private string INFModelsSectionLine="";
		private string INFApplicableModelSection="";
		private string INFSectionContent="";
		private string INFApplicableDeviceLines="";
		private string INFHardwareIDs="";
		private string hardwareID="";
		private string infFile="";
		private string manufacturer="";
	}

}
