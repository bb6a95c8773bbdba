namespace Tvsu.GenericPackageInstaller
{
	using System;
	using System.Collections;
	using Tvsu.GenericPackageInstaller;

	using Tvsu.Egather;

	//! SectionModel public class.
	/*!
      SectionModel is the public class used to get the system information
	*/
	public class SectionModel
	{
		private const String X86= "x86";
		private const String IA64= "ia64";
		private const String AMD64= "amd64";
		private const String NT= "NT"; 
		private const String X64= "x64";

		/// <summary>
		/// -1 and "" mean the value was not given or could not be parsed.
		/// </summary>
		private int majorVersion= -1;
		private int minorVersion= -1;
		private int productType= -1;
		private int suiteMask= -1;
		private string model= "";
		private string architecture= "";

		/// <summary>
		/// Values come from a model string that starts with NT. A null model throws here, outside
		/// the parser's catch.
		/// </summary>
		public SectionModel(string model)
		{
			this.model= model.Trim();
			splitDecoration();
		}
		
        //! SectionModel constructor.
        /*!
          This method is a constructor
        */
		public SectionModel()
		{
		    // This constructor describes the running system. It throws when egather data is
		    // missing or reports an address width other than 32 or 64.
		    minorVersion = OperatingSystemInfo.OSMinorVersion();
		    majorVersion = OperatingSystemInfo.OSMajorVersion();
		    suiteMask = OperatingSystemInfo.OSSuiteMask();
		    productType = OperatingSystemInfo.OSProductType();

		    EgatherParser parser=EgatherManager.Egather;			
			if(parser!=null)
			{
				string addressWidth= parser.CPUAddressWidth;
				// This local hides the field, so the field is assigned through this.architecture.
				string architecture= parser.CPUArchitecture;

				if(architecture==null || architecture=="")
					throw new Exception("Unknown architecture");
				if(addressWidth == null || addressWidth=="")
					throw new Exception("Unknown cpu address width");

				// Comparisons below use lowercased copies. Width "64" maps to ia64 only for
				// architecture "ipf"; any other 64-bit architecture maps to amd64.
				string local_architecture= architecture.ToLower();
				string local_addressWidth = addressWidth.ToLower();

				
				//32 bits
				if(local_addressWidth.Equals("32"))
					this.architecture= X86;
					//64 bits
				else if(local_addressWidth.Equals("64"))				
				{
					// amd64
					if(local_architecture.Equals("ipf"))
						this.architecture = IA64;
					else
						this.architecture = AMD64;
				}
					//bad value
				else
					throw new Exception("Unknown CPU Address Width");
			}
		    else
		        throw new Exception("SectionModel: Tvsu.Egather.EgatherParser parser==null ");
		}
        //! Architecture public property.
        /*!
          This property gets the architecture.
        */
		public string Architecture{
			get{return architecture;}
		}
        //! MajorVersion public property.
        /*!
         This property gets the major version.
        */
		public int MajorVersion{
			get{return majorVersion;}
		}
        //! MinorVersion public property.
        /*!
          This property gets the minor version.
        */
		public int MinorVersion{
			get{return minorVersion;}
		}
        //! ProductType public property.
        /*!
          This property gets the product type.
        */
		public int ProductType{
			get{return productType;}
		}
        //! SuiteMask public property.
        /*This property gets the suite mask.
        */
		public int SuiteMask{
			get{return suiteMask;}
		}
        //! toString public method.
        /*!
          This method returns the architecture, majorVersion, minorVersion, productType and suiteMask as string.
        */
		public string toString()
		{
			// Product type and suite mask print in hex without a 0x prefix, so 272 shows as "110".
			return "Architecture: "+ architecture + ", Major version: "+ majorVersion.ToString()+ 
				", Minor version: "+ minorVersion.ToString() + ", Product type: "+ productType.ToString("x") +
				", Suite mask: " + suiteMask.ToString("x");
		}

        //! StringTokenizer public method.
        /*!
          This method is used to retrieves the specired Character from the line using split function

          \param line abcdef
          \param c (d)
          \return abc,d,ef
        */
		public String[] StringTokenizer(String line, char c)
		{
			// Every piece is followed by the delimiter, the last piece included, and an empty
			// piece yields only the delimiter. ".5" gives ".", "5", "." and the unused slot stays
			// null.
			char[] delimiter= {c};
			String[] splitted= line.Split( delimiter );
			String[] splitted2= new String[splitted.Length*2];
			int cursor=0;
			foreach(string s in splitted)
			{
				if(s!="")
					splitted2[cursor++] = s;
				splitted2[cursor++]=c.ToString();
			}

			return splitted2;
		}

        //! splitDecoration private method.
        /*!
          This method splits the decoration of the model into architecture, versions, product type and suite mask.
        */
		private void splitDecoration()
		{
			// Every exception inside is caught and only printed. Fields parsed before a failure
			// keep their values and the rest keep their defaults.
			try
			{
				// The prefix is compared case-insensitively. A model shorter than two characters
				// throws here and ends in the catch below.
				if( String.Compare( model.Substring(0,2), NT, true)!=0 )
					throw new Exception("The string does not starts with NT: " + model);
				string data = model.Substring(2);
				// "NT" alone leaves every field at its default.
				if(data.Equals(""))
					return;
				string tempElement="";

				// Fields follow in a fixed order: architecture, major, minor, product type, suite
				// mask. A field left empty between dots is seen as a lone "." and keeps its
				// default.
				System.Collections.IEnumerator myEnumerator = new System.Collections.ArrayList(StringTokenizer(data, '.')).GetEnumerator();
				if(myEnumerator.MoveNext())
				{ // get the first one to look for .
					tempElement = (String)myEnumerator.Current;

					// A leading dot means no architecture was given.
					if( tempElement.Equals("."))
						architecture="";//unsuported
					else
					{	// its not dot, then its an arch, should be x86 or ia64 or amd64
						architecture= tempElement;
						if(
							String.Compare(architecture, X86, true)!=0 &&
							String.Compare(architecture, IA64, true)!=0 &&
							String.Compare(architecture, AMD64, true)!=0 )
								throw new Exception("Invalid architecture value: "+architecture+", in :"+model);
						// moves the following element, it should be a dot
						if(myEnumerator.MoveNext())
							tempElement=(String)myEnumerator.Current;
						else	//no more elements
							return;
					}
				}
				if(myEnumerator.MoveNext())
					tempElement=(String)myEnumerator.Current;
				else
					return;
				if(!tempElement.Equals("."))
				{	//Should be a number
					try
					{
						majorVersion= int.Parse(tempElement);
						//moves the following element, it should be a dot
						if(myEnumerator.MoveNext())
							tempElement=(String)myEnumerator.Current;
						else	//There are not elements anymore
							return;
					}
					catch(FormatException)
					{
						throw new Exception("The major version is not a valid number in: " + model);
					}
				}

				if(myEnumerator.MoveNext())
					tempElement=(String)myEnumerator.Current;
				else	//There are not elements anymore
					return;
				if(!tempElement.Equals("."))
				{
					try
					{
						minorVersion= int.Parse(tempElement);
						//moves the following element, it should be a dot
						if(myEnumerator.MoveNext())
							tempElement=(String)myEnumerator.Current;
						else	//There are not elements anymore
							return;
					}
					catch(FormatException)
					{
						throw new Exception("The minor version is not a valid number in: " + model);
					}
				}

				if(myEnumerator.MoveNext())
					tempElement=(String)myEnumerator.Current;
				else	//There are not elements anymore
					return;
				if(!tempElement.Equals("."))
				{
					try
					{
						// A "0x" prefix in any case switches to hex parsing, so "0x1A" gives 26.
						// Otherwise the value is parsed as decimal.
						if(tempElement.ToLower().StartsWith("0x"))
							productType= int.Parse(tempElement.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
						else
							productType= int.Parse(tempElement);
						//moves the following element, it should be a dot
						if(myEnumerator.MoveNext())
							tempElement=(String)myEnumerator.Current;
						else	//There are not elements anymore
							return;
					}
					catch(FormatException)
					{
						throw new Exception("The product type is not a valid number in: " + model);
					}
				}

				// The suite mask must be the last element, and anything after it is rejected.
				if(tempElement.Equals("."))
				{	//Should be a number
					if(myEnumerator.MoveNext())
					{
						tempElement= (String)myEnumerator.Current;
						try
						{
							if(tempElement.ToLower().StartsWith("0x"))
								suiteMask= int.Parse(tempElement.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
							else
								suiteMask= int.Parse(tempElement);
							if(myEnumerator.MoveNext())
								throw new Exception("Unknown elements in: " + model);
							return;
						}
						catch(FormatException)
						{
							throw new Exception("The suite mask is not a valid number in: " + model);
						}
					}
					else	//There are not elements anymore
						throw new Exception("Exception, missing suite mask in: " + model);
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
	}
}
