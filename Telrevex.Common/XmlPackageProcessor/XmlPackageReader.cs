/*
 * Turns an XML package descriptor into a PackageElement object tree. Load parses the reader into
 * an XmlDocument and hands its root element to loadPackage. loadPackage finds each top-level child
 * by position in the getElementsList result and passes it to its own load method; which children
 * it reads depends on the descriptor version string in the static pcd singleton, which loadPackage
 * sets first and loadOS reads again later. Conditions are read recursively: loadRule sends And, Or
 * and Not to loadLogicalEnclosure and every other recognised name to loadMethod, which builds one
 * element per verification method. XML comments that directly precede an element become that
 * element's Comment strings, and logger and pcd are static fields shared by every call.
 */
namespace Telrevex.XmlPackageProcessor
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Xml;

	using Log = Telrevex.Util.Log;
	using XmlPackageProcessor.Util;

	/*
	 *<summary>
	 * This class parses an xml file and creates a package class representing the xml file.
	 *</summary>
	 * 
	 */
	class XmlPackageReader
	{
		#region Names
		/// <summary>
		/// Full language list that getOsLanguages returns as is when an OSLang entry is "*". The
		/// same array instance is handed out each time rather than a copy, so changing an element
		/// of a returned array changes it for every later "*" lookup.
		/// </summary>
		private static Language[] languages = new Language[]   {Language.AR,   //Arabic
																Language.CHS,    //Simplified Chinese
																Language.CHT,    //Traditional Chinese
																Language.CS,   //Czech
																Language.DA,   // Danish
																Language.DE,    //German
																Language.EL,   //Greek
																Language.EN,   //English
																Language.ES,   //Spanish
																Language.FI,   //Finnish
																Language.FR,   //French
																Language.HE,   //Hebrew
																Language.HU,   //Hungarian
																Language.IT,   //Italian
																Language.JP,   //Japanese								
																Language.KO,   //Korean
																Language.NL,   //Netherland					
																Language.NO,   //Norway
																Language.PL,   //Polish
																Language.PTB,  //Brazilian Portuguese
																Language.PTG,  //Portuguese
																Language.RU,   //Russian 
																Language.SV,    //Swedish
																Language.TR}; //Turkish

		/// <summary>
		/// Top-level element names in a fixed order. loadPackage reads the getElementsList result
		/// by position, so elements[0] is Title, elements[18] is Summary and elements[24] is Brand;
		/// inserting or reordering a name here shifts every index used in loadPackage.
		/// </summary>
		private static string[] packageElements = new string[] {"Title", "Radio", "Order", "Severity", "SeverityOverride", "Vendor", "ExtractCommand", "ReleaseDate", "DiskSpaceNeeded", "Reboot", "TargetApps",
																"Preload", "Install",  "Uninstall", "DetectInstall", "Dependencies", "Files", "PublishingInfo","Summary","URL", "DetectVersion",
																"ManualInstall", "ImageFiles", "PackageType","Brand"};

		/// <summary>
		/// Names that isLogicalEnclosureName treats as logical groupings, matched exactly and
		/// case-sensitively; loadLogicalEnclosure handles any name from this list that is not And
		/// or Or as Not.
		/// </summary>
		private static string[] logicalEncNames = new string[] { "Or", "And", "Not" };

		/// <summary>
		/// Verification method names accepted by isMethodName. Each one has a matching case in
		/// loadMethod, so a new method needs both an entry here and a case there; otherwise
		/// isRuleName accepts the name but loadMethod returns null for it.
		/// </summary>
		private static string[] methodsNames = new string[] 
							{    "_AddRemovePrograms",
								 "_Bios",
								 "_BiosDate",
								 "_Coreq",
								 "_CPUAddressWidth",
								 "_Driver",
								 "_EmbeddedControllerVersion",
								 "_ExternalDetection",
								 "_FileDate",
								 "_FileVersion",
								 "_FileExists",
								 "_FreeSpace",
								 "_HDD",
								 "_Ioctl",
								 "_MemDetect",
								 "_OpticalDriveDetection",
								 "_OS",
								 "_OSLang",
								 "_OSNLang",
								 "_PnPID",
								 "_RegistryKey",
								 "_RegistryKeyValue",
								 "_SupportedSystems",
								 "_SystemVendor",
								 "_WindowsBuildVersion",
								 "_Firmware"
							};
		#endregion Names

		/// <summary>
		/// Descriptor version singleton. loadPackage fetches it before reading anything and uses it
		/// for its version branches, and loadOS reads it too, so rules can only be loaded after
		/// loadPackage has set it.
		/// </summary>
		private static PCDDescriptorVersionValue pcd;
		/// <summary>
		/// Shared logging sink for every static method. It starts as a NullLogger, so logging is
		/// discarded until a caller sets Logger.
		/// </summary>
		private static Log.ILogger logger = new Log.NullLogger();

		#region Public Methods
		/**
		 *<summary>
		 * The logging utility used by all methods. NullLogger by default
		 *</summary>
		 */
		public static Log.ILogger Logger
		{
			set
			{
				// Rejecting null means every logger.Log call in the class can rely on a non-null
				// sink. The check throws NullReferenceException rather than ArgumentNullException.
				if (value == null)
				{
					throw new System.NullReferenceException("The logger can not be null");
				}
				logger = value;
			}
			get
			{
				return logger;
			}
		}


		/**
		 *<summary>
		 *Takes an XmlTextReader and load all the contents to the PackageElement Class.
		 *</summary>
		 */
		public static PackageElement Load(XmlTextReader reader)
		{
			// loadPackage's result replaces this instance on success, and on failure the method
			// throws, so this initial object is never returned.
			PackageElement packageE = new PackageElement();
			try
			{
				logger.Log(Log.Level.Fine, "Loading Document");
				XmlDocument xmlDoc = new XmlDocument();
				// Malformed XML throws here, and the catch below turns it into a
				// PackageConversionException like any other load failure.
				xmlDoc.Load(reader);
				packageE = loadPackage(xmlDoc.DocumentElement);

			}
			catch (Exception e)
			{
				logger.Log(Log.Level.Fine, "An error ocurred while loading the XML Descriptor", e);
				// Every exception from parsing or from the load methods ends up here, for example
				// a missing name attribute or a non-numeric Severity type. It leaves as a
				// PackageConversionException that appends the original message and keeps the
				// original as the inner exception.
				throw new PackageConversionException("Package could not be loaded: " + e.Message, e);
			}
			return packageE;
		}

		#endregion Public Methods

		#region LoadPackage
		private static PackageElement loadPackage(XmlNode node)
		{
			// pcd must be set before any child is read, because both the branches below and loadOS
			// compare its PCDDescriptorVersion.
			pcd = PCDDescriptorVersionValue.Instance;
			logger.Log(Log.Level.Finer, "Loading Package Elements");
			PackageElement package = new PackageElement();

			if (node != null)
			{
				package.Comment = getNodeCommentList(node);
				// One slot per packageElements name, null where the root has no such child; only
				// the first child with each name is used.
				XmlNode[] elements = getElementsList(node, packageElements);

				package.Name = getAttribute(node, "name").Trim();
				package.Id = getAttribute(node, "id").Trim();
				package.Priority = getAttribute(node, "priority");
				// Priority stays an untrimmed string, and "5" is used when the attribute is
				// absent.
				if (package.Priority == null)
				{
					package.Priority = "5";
				}
				package.Version = getAttribute(node, "version").Trim();
				// Hide is assigned only when the attribute exists. Because of ToLower, "True" and
				// "TRUE" give true; any other value gives false.
				if (getAttribute(node, "hide") != null)
					package.Hide = "true" == getAttribute(node, "hide").ToLower() ? true : false;

				package.Title = loadTitle(elements[0]);
				// Summary is read only for 230, 230X and 231, and the comparison is
				// case-sensitive.
				if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "231")
				{
					package.Summary = loadSummary(elements[18]);
				}

				// Version 231 descriptors carry radio options and an offer order in place of
				// Severity and SeverityOverride. The code builds a fixed Offer severity, and any
				// Severity or SeverityOverride children are not read for this version.
				if (pcd.PCDDescriptorVersion == "231")
				{
					List<RadioOptionElement> radios = loadRadioOption(elements[1]);
					if (radios != null)
					{
						foreach (RadioOptionElement radio in radios)
						{
							// Only orders 1 and 2 are kept. When several options share an order,
							// the last one in document order wins, and options with order 0
							// (missing or non-numeric attribute) are dropped.
							if (radio.Order == 1)
							{
								package.OfferRadio1 = radio;
							}
							if (radio.Order == 2)
							{
								package.OfferRadio2 = radio;
							}
						}
					}
					SeverityElement severity = new SeverityElement();
					severity.Type = SeverityType.Offer;
					// An empty array, the same shape getSeverityOverrideCommentList returns when
					// no comments follow.
					severity.SeverityOverridecomment = new string[0];
					package.Severity = severity;

                    int order = 0;
                    // TryParse accepts null and leaves order at 0 when the Order element or its
                    // level attribute is missing or not an integer. For example, level="3" gives 3
                    // and level="x" gives 0.
                    int.TryParse((elements[2] != null) ? getAttribute(elements[2], "level") : null, out order);
                    package.OfferOrderID = order;
				}
				else
				{
					package.Severity = loadSeverity(elements[3]);
					package.SeverityOverride = loadSeverityOverride(elements[4]);
				}
				package.Vendor = loadVendor(elements[5]);
				package.ReleaseDate = loadReleaseDate(elements[7]);
				// DiskSpaceNeeded, Install and ManualInstall are read for 200, 229, 230 and 231,
				// but not for 230X.
				if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "229" || (pcd.PCDDescriptorVersion == "200") || pcd.PCDDescriptorVersion == "231")
				{
					package.DiskSpaceNeeded = loadDiskSpaceNeeded(elements[8]);
					package.Install = loadInstall(elements[12]);
					package.ManualInstall = loadManualInstall(elements[21]);
				}
				package.ExtractCommand = loadExtractCommand(elements[6]);
				package.Reboot = loadReboot(elements[9]);
				package.Brand = loadBrand(elements[24]);
				package.TargetApps = loadTargetApps(elements[10]);
				package.Preload = loadPreload(elements[11]);
				package.Uninstall = loadUnistall(elements[13]);
				package.DetectInstall = loadDetectInstall(elements[14]);
				package.Dependencies = loadDependencies(elements[15]);
				package.Files = loadFiles(elements[16]);
				package.PublishingInfo = loadPublishingInfo(elements[17]);
				// DetectVersion uses the same version set as Install: 200, 229, 230 and 231.
				if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "229" || (pcd.PCDDescriptorVersion == "200") || pcd.PCDDescriptorVersion == "231")
				{
					package.DetectVersion = loadDetectVersion(elements[20]);
				}
				// URL and image files are read only for the 230X variant, and this check also
				// accepts lowercase 230x.
				if (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
				{
					package.Url = loadURL(elements[19]);
                    package.ExtrasImages = loadImagesFiles(elements[22]);
				}
				// PackageType is read only when the version is exactly 230.
				if (pcd.PCDDescriptorVersion == "230")
				{
					package.PackageType = loadPackageType(elements[23]);
				}
			}
			// A null root node gives an empty PackageElement whose members keep their initial
			// values.
			return package;
		}

        /// <summary>
        /// Reads the numeric type attribute and casts it to PackageType without checking that the
        /// value is defined. A missing or non-numeric attribute, or any other exception from the
        /// parse, falls back to Others, and an absent element gives null.
        /// </summary>
        private static PackageTypeElement loadPackageType(XmlNode node)
        {
            PackageTypeElement pkgType = null;
            if (node != null)
            {
                logger.Log(Log.Level.Finer, "Loading PackageType Element");
                pkgType = new PackageTypeElement();
                try
                {
                    pkgType.Type = (PackageType)(int.Parse(getAttribute(node, "type")));
                }
                catch
                {
                    pkgType.Type = PackageType.Others;
                }
            }
            return pkgType;
        }
		/// <summary>
		/// Builds the title's default language and its Desc entries. A missing default makes
		/// Enum.Parse throw ArgumentNullException, and an unknown name throws ArgumentException;
		/// the catch handles both and uses EN.
		/// </summary>
		private static TitleElement loadTitle(XmlNode node)
		{
			TitleElement title = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Title Element");
				title = new TitleElement();

				try
				{
					title.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
				}
				catch (ArgumentException)
				{
					title.Default = Language.EN;
				}


				XmlNodeList children = node.ChildNodes;
				// The buffer is sized for every child node, including comments and non-Desc
				// elements, and only Desc entries are written, packed into positions 0 to i-1.
				DescElement[] descList = new DescElement[children.Count];
				int i = 0;
				foreach (XmlNode child in children)
				{
					if (child.Name.Equals("Desc"))
					{
						descList[i++] = loadDesc(child);
					}
				}
				// When every child was a Desc, the buffer is used as is. Otherwise a new array of
				// exactly i entries is allocated and filled from the buffer by Misc.CopyArray; for
				// example, a comment plus two Desc children give i = 2 and a two-entry array.
				if (i == children.Count)
				{
					title.Descs = descList;
				}
				else
				{
					title.Descs = new DescElement[i];
					Misc.CopyArray(descList, title.Descs);
				}
			}
			return title;
		}

		/// <summary>
		/// Each child node of Radio becomes one RadioOptionElement, without any filter on the
		/// child's name. The returned list is empty, never null, when Radio is absent.
		/// </summary>
		private static List<RadioOptionElement> loadRadioOption(XmlNode node)
		{
			List<RadioOptionElement> radioOption = new List<RadioOptionElement>();

			if ((node != null) && (node.ChildNodes != null))
			{
				logger.Log(Log.Level.Finer, "Loading RadioOption Element");
				foreach (XmlNode childNode in node.ChildNodes)
				{
					RadioOptionElement radioElement = new RadioOptionElement();
					try
					{
                        int tmpOrder = 0;
                        // TryParse does not throw, so a missing or non-numeric order leaves 0, and
                        // loadPackage later ignores that option; for example, order="x" gives 0.
                        int.TryParse(getAttribute(childNode, "order"), out tmpOrder);
                        radioElement.Order = tmpOrder;
					}
					catch (ArgumentException)
					{
						radioElement.Order = 1;
					}

					try
					{
						// Default language, parsed case-insensitively, with EN when it is missing
						// or unknown.
						radioElement.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(childNode, "default"), true);
					}
					catch (ArgumentException)
					{
						radioElement.Default = Language.EN;
					}

					XmlNodeList children = childNode.ChildNodes;
					// Same buffer-then-trim pattern as loadTitle, but with TextElement entries
					// built by loadText.
					TextElement[] descList = new TextElement[children.Count];
					int i = 0;
					foreach (XmlNode child in children)
					{
						if (child.Name.Equals("Desc"))
						{
							descList[i++] = loadText(child);
						}
					}
					if (i == children.Count)
					{
						radioElement.Descs = descList;
					}
					else
					{
						radioElement.Descs = new TextElement[i];
						Misc.CopyArray(descList, radioElement.Descs);
					}
					radioOption.Add(radioElement);

				}

			}
			return radioOption;
		}
		/// <summary>
		/// Reads how a package's installed version is detected: by file, by INF PnP id, by registry
		/// value or by service name, as chosen by the type attribute. Returns null when the element
		/// is absent.
		/// </summary>
		private static DetectVersionElement loadDetectVersion(XmlNode node)
		{
			DetectVersionElement detectVersion = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading DetectVersion Element");

				detectVersion = new DetectVersionElement();

				try
				{
					// The type is parsed first inside the try, so when it is missing or unknown
					// the show attribute is never read and ShowFlag keeps its initial value; the
					// catch then selects File. The parse ignores case, so type="registry" selects
					// Registry.
					detectVersion.Type = (DetectVersionType)Enum.Parse(DetectVersionType.File.GetType(), getAttribute(node, "type"), true);
					string IsShow = getAttribute(node, "show");
					if (IsShow != null)
					{
                        // ShowFlag is false only for "false" in any letter case, with surrounding
                        // spaces ignored; any other value that is present gives true.
                        if ("false" == IsShow.Trim().ToLower()){
						    detectVersion.ShowFlag = false;
                        }
                        else {
						    detectVersion.ShowFlag = true;
                        }
					}

                    logger.Log(Log.Level.Info, "Loading DetectVersion type: "+ Telrevex.Util.EnumName.Of(detectVersion.Type)+" Show: "+detectVersion.ShowFlag);
				}
				catch (ArgumentException argEx)
				{
                    logger.Log(Log.Level.Severe, "Loading DetectVersion type failed: "+ argEx.Message);
                    detectVersion.Type = DetectVersionType.File;
                }

				XmlNodeList children = node.ChildNodes;
				// Each branch allocates one entry per child node and writes an entry only at the
				// index of a matching child. Entries therefore keep the child's position, and
				// slots of other children stay at their defaults; for example, children File,
				// comment, File fill entries 0 and 2 of a three-entry array.
				switch (detectVersion.Type)
				{
					case DetectVersionType.File:
                        detectVersion.DetectFileVersion = new DetectVersionElement.FileVersion[children.Count];
						{
							for (int i = 0; i < children.Count; i++)
							{
								if (children[i].Name.Equals("File"))
								{
									detectVersion.DetectFileVersion[i].Redirect = getAttribute(children[i], "redirect");
									detectVersion.DetectFileVersion[i].FilePath = children[i].InnerText;
                                    logger.Log(Log.Level.Info, "Load Version String, type: File, Value: "+ children[i].InnerText);
								}
							}
							break;
						}

					case DetectVersionType.Inf:
                        detectVersion.DetectInfVersion = new DetectVersionElement.InfVersion[children.Count];
						{
							for (int i = 0; i < children.Count; i++)
							{
								if (children[i].Name.Equals("_PnPID"))
								{
									detectVersion.DetectInfVersion[i].PnPID = children[i].InnerText;
                                    logger.Log(Log.Level.Info, "Load Version String, type: Inf, Value: "+ children[i].InnerText);
								}
							}
							break;
                        }
					case DetectVersionType.Registry:
                        detectVersion.DetectRegistryVersion = new DetectVersionElement.RegistryVersion[children.Count];
						{
							for (int i = 0; i < children.Count; i++)
							{
								if (children[i].Name.Equals("Registry"))
								{
									detectVersion.DetectRegistryVersion[i].Redirect = (getAttribute(children[i], "redirect"));
									// Key and ValueName come from the first child of each name
									// under this Registry node, and a missing one leaves null.
									XmlNode[] tmp = getElementsList(children[i], new string[] { "Key", "ValueName" });
									detectVersion.DetectRegistryVersion[i].Key = (tmp[0] != null) ? tmp[0].InnerText : null;
									detectVersion.DetectRegistryVersion[i].ValueName = (tmp[1] != null) ? tmp[1].InnerText : null;
                                    logger.Log(Log.Level.Info, "Load Version String, type: RegistryKey, Key =  "+ detectVersion.DetectRegistryVersion[i].Key + ", Value = "+ detectVersion.DetectRegistryVersion[i].ValueName);
								}
							}
							break;
						}
					case DetectVersionType.ServiceName:
						{
                            detectVersion.DetectServiceVersion = new DetectVersionElement.ServiceVersion[children.Count];
							for (int i = 0; i < children.Count; i++)
							{
								if (children[i].Name.Equals("ServiceName"))
								{
									detectVersion.DetectServiceVersion[i].ServiceName = children[i].InnerText;
                                    logger.Log(Log.Level.Info, "Load Version String, type: ServiceName, Value: "+ children[i].InnerText);
								}
							}
							break;
						}
				}
			}

			return detectVersion;
		}

		/// <summary>
		/// Same structure as loadTitle: a default language falling back to EN plus the Desc
		/// children, stored as TextElement entries trimmed to the number found.
		/// </summary>
		private static SummaryElement loadSummary(XmlNode node)
		{
			SummaryElement summary = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Summary Element");

				summary = new SummaryElement();

				try
				{
					summary.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
				}
				catch (ArgumentException)
				{
					summary.Default = Language.EN;
				}

				XmlNodeList children = node.ChildNodes;
				TextElement[] descList = new TextElement[children.Count];
				int i = 0;
				foreach (XmlNode child in children)
				{
					if (child.Name.Equals("Desc"))
					{
						descList[i++] = loadText(child);
					}
				}
				if (i == children.Count)
				{
					summary.Descs = descList;
				}
				else
				{
					summary.Descs = new TextElement[i];
					Misc.CopyArray(descList, summary.Descs);
				}
			}
			return summary;
		}
		/// <summary>
		/// The type attribute's integer is cast to SeverityType. A missing attribute makes
		/// int.Parse throw ArgumentNullException, which the ArgumentException handler catches, so
		/// Optional is used; a non-numeric value throws FormatException, which passes on to Load.
		/// </summary>
		private static SeverityElement loadSeverity(XmlNode node)
		{
			SeverityElement severity = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Severity Element");
				severity = new SeverityElement();

				try
				{
					severity.Type = (SeverityType)int.Parse(getAttribute(node, "type"));
				}
				catch (ArgumentException)
				{
					severity.Type = SeverityType.Optional;
				}

				// Takes the comments that follow the Severity element up to SeverityOverride,
				// because getNodeCommentList only looks at preceding siblings.
				severity.SeverityOverridecomment = getSeverityOverrideCommentList(node);
			}

			return severity;
		}

		/// <summary>
		/// Uses the same type parsing rules as loadSeverity, but falls back to Recommended. The
		/// rule is the first child that is And, Or, Not or a known method, and any later rule
		/// children are ignored.
		/// </summary>
		private static SeverityOverrideElement loadSeverityOverride(XmlNode node)
		{
			SeverityOverrideElement overrideX = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading SeverityOverride Element");

				overrideX = new SeverityOverrideElement();

				try
				{
					overrideX.Type = (SeverityType)int.Parse(getAttribute(node, "type"));
				}
				catch (ArgumentException)
				{
					overrideX.Type = SeverityType.Recommended;
				}
				overrideX.Rule = loadRule(node.ChildNodes);
			}

			return overrideX;
		}

		private static VendorElement loadVendor(XmlNode node)
		{
			VendorElement vendor = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Vendor Element");

				vendor = new VendorElement();
				// InnerText concatenates all nested text, so markup inside Vendor is flattened.
				vendor.VendorValue = node.InnerText;
			}
			return vendor;
		}

		private static ExtractCommandElement loadExtractCommand(XmlNode node)
		{
			ExtractCommandElement extractCommand = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading ExtractCommand Element");
				extractCommand = new ExtractCommandElement();
				extractCommand.Command = node.InnerText;
			}
			return extractCommand;
		}

		private static ReleaseDateElement loadReleaseDate(XmlNode node)
		{
			ReleaseDateElement releaseDate = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading ReleaseDate Element");

				releaseDate = new ReleaseDateElement();
				// An empty or unparsable date becomes default(DateTime) through parseDateString
				// rather than failing the load.
				releaseDate.Date = parseDateString(node.InnerText);
			}
			return releaseDate;
		}
		private static DiskSpaceNeededElement loadDiskSpaceNeeded(XmlNode node)
		{
			DiskSpaceNeededElement diskSpaceNeed = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading DiskSpaceNeeded Element");
				diskSpaceNeed = new DiskSpaceNeededElement();
				try
				{
					// Any failure, including empty text or a value beyond the range of long,
					// stores -1.
					diskSpaceNeed.Space = long.Parse(node.InnerText);
				}
				catch (Exception)
				{
					diskSpaceNeed.Space = -1;
				}
			}
			return diskSpaceNeed;
		}

		private static RebootElement loadReboot(XmlNode node)
		{
			RebootElement reboot = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Reboot Element");

				reboot = new RebootElement();

				try
				{
					// A missing type falls back to RebootType.Default through the caught
					// ArgumentNullException; a non-numeric one escapes as FormatException. The
					// integer is cast without a range check.
					int type = int.Parse(getAttribute(node, "type"));
					reboot.Type = (RebootType)type;
				}
				catch (ArgumentException)
				{
					reboot.Type = RebootType.Default;
				}
			}
			return reboot;
		}

		private static BrandElement loadBrand(XmlNode node)
		{
			BrandElement brand = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Brand Element");
				brand = new BrandElement();

				try
				{
					// Same parse rules as loadReboot, falling back to Brand.All when the attribute
					// is absent.
					int type = int.Parse(getAttribute(node, "type"));
					brand.Type = (Brand)type;
				}
				catch (ArgumentException)
				{
					brand.Type = Brand.All;
				}
			}

			return brand;
		}

		private static TargetAppsElement loadTargetApps(XmlNode node)
		{
			TargetAppsElement targetApps = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading TargetApp Element");
				targetApps = new TargetAppsElement();
				// Holds the text of every direct Name child, in document order, and is an empty
				// array when there are none.
				targetApps.Names = getTextFromElements(node.ChildNodes, "Name");
			}

			return targetApps;
		}

		private static PreloadElement loadPreload(XmlNode node)
		{
			PreloadElement preload = null;

			if (node != null)
			{
				preload = new PreloadElement();
				// Preload content is kept verbatim as inner XML markup, not parsed into elements.
				preload.Comment = node.InnerXml;
			}
			return preload;
		}
        /// <summary>
        /// Every child node of ImageFiles, whatever its name, is passed to loadFile, unlike
        /// loadFileList, which keeps only File children. The ArrayList exists even when node is
        /// null, but it is converted only when images was created.
        /// </summary>
        private static ExtrasImagesElement loadImagesFiles(XmlNode node)
        {
            ExtrasImagesElement images = null;
            ArrayList fileList = new ArrayList();
            if (node != null)
            {
                logger.Log(Log.Level.Finer, "Loading Extras Images element");
                images = new ExtrasImagesElement();

                try
                {
                    images.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    images.Default = Language.EN;
                }

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    fileList.Add(loadFile(childNode));
                }
            }
            if (images != null)
            {
                // ToArray with typeof(FileElement) produces a FileElement[], so the as-cast yields
                // the array and not null.
                images.ImageFiles = fileList.ToArray(typeof(FileElement)) as FileElement[];
            }
            return images;
        }

        /// <summary>
        /// Default language, falling back to EN, plus the Desc children as UrlTextElement entries.
        /// </summary>
        private static URLElement loadURL(XmlNode node)
        {
            URLElement url = null;

            if (node != null)
            {
                logger.Log(Log.Level.Finer, "Loading URL Element");
                url = new URLElement();

                try
                {
                    url.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    url.Default = Language.EN;
                }

                url.Descs = loadURLList(node.ChildNodes);
            }

            return url;
        }

        /// <summary>
        /// Collects Desc children as UrlTextElement entries and trims the array to the number
        /// actually found. Returns null only for a null list.
        /// </summary>
        private static UrlTextElement[] loadURLList(XmlNodeList childs)
        {
            UrlTextElement[] retList = null;

            if (childs != null)
            {
                UrlTextElement[] tmpList = new UrlTextElement[childs.Count];
                int i = 0;
                foreach (XmlNode childNode in childs)
                {
                    if (childNode.Name.Equals("Desc"))
                    {
                        tmpList[i++] = loadURLs(childNode);
                    }
                }
                if (i == childs.Count)
                {
                    retList = tmpList;
                }
                else
                {
                    retList = new UrlTextElement[i];
                    Misc.CopyArray(tmpList, retList);
                }
            }

            return retList;
        }

        private static UrlTextElement loadURLs(XmlNode node)
        {
            UrlTextElement ret = null;

            if (node != null)
            {
                ret = new UrlTextElement();
                try
                {
                    // A missing or unknown id falls back to EN; the Desc text itself is the URL
                    // string.
                    ret.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
                }
                catch (ArgumentException)
                {
                    ret.Id = Language.EN;
                }
                ret.Desc = node.InnerText;
            }
            return ret;
        }

		/// <summary>
		/// Type and default language fall back to cmd and EN. Command lines come only from Cmdline
		/// children; unlike Install, ManualInstall never reads INFCmd children, whatever its type.
		/// </summary>
		private static ManualInstallElement loadManualInstall(XmlNode node)
		{
			ManualInstallElement manualInstall = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading ManualInstall Element");
				manualInstall = new ManualInstallElement();

				try
				{
					manualInstall.Type = (ManualInstallType)Enum.Parse(ManualInstallType.cmd.GetType(), getAttribute(node, "type"), true);
				}
				catch (ArgumentException)
				{
					manualInstall.Type = ManualInstallType.cmd;
				}

				try
				{
					manualInstall.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
				}
				catch (ArgumentException)
				{
					manualInstall.Default = Language.EN;
				}

				manualInstall.Cmdline = loadCmdlineList(node.ChildNodes);
			}
			return manualInstall;
		}
		/// <summary>
		/// Reads the install command definition: its type, default language and return-code
		/// attributes, plus either INF commands or command lines depending on the type.
		/// </summary>
		private static InstallElement loadInstall(XmlNode node)
		{
			InstallElement install = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Install element");

				install = new InstallElement();
				try
				{
					// Case-insensitive parse, with cmd when the type is missing or unknown.
					install.Type = (InstallType)Enum.Parse(InstallType.cmd.GetType(), getAttribute(node, "type"), true);
				}
				catch (ArgumentException)
				{
					install.Type = InstallType.cmd;
				}

				try
				{
					install.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
				}
				catch (ArgumentException)
				{
					install.Default = Language.EN;
				}
				// rc takes precedence. When rc is present, rcfailure is not read and ReturnType is
				// rc; ReturnType becomes rcfailure only when rc is absent. When neither attribute
				// exists, ReturnType keeps its initial value.
				if (getAttribute(node, "rc") != null)
				{
					try
					{
						install.RC = getAttribute(node, "rc");
						install.ReturnType = ReturnCodeType.rc;
					}
					catch (ArgumentException)
					{
					}
				}
				else if (getAttribute(node, "rcfailure") != null)
				{
					try
					{
						install.RCfailure = getAttribute(node, "rcfailure");
						install.ReturnType = ReturnCodeType.rcfailure;
					}
					catch (ArgumentException)
					{
					}

				}
				// rccancel is read regardless of which return-code style was chosen above.
				if (getAttribute(node, "rccancel") != null)
				{
					try
					{
						install.RCcancel = getAttribute(node, "rccancel");
					}
					catch (ArgumentException)
					{
					}
				}
				// A pnp install is described by INFCmd children, and every other type uses Cmdline
				// children, so only one of INFCmd and Cmdline is ever set.
				if (install.Type == InstallType.pnp)
				{
					XmlNodeList children = node.ChildNodes;
					INFCmdElement[] infList = new INFCmdElement[children.Count];
					int i = 0;
					foreach (XmlNode child in children)
					{
						if (child.Name.Equals("INFCmd"))
						{
							infList[i++] = loadINFCmd(child);
						}
					}
					if (i == children.Count)
					{
						install.INFCmd = infList;
					}
					else
					{
						install.INFCmd = new INFCmdElement[i];
						Misc.CopyArray(infList, install.INFCmd);
					}
				}
				else
				{
					install.Cmdline = loadCmdlineList(node.ChildNodes);
				}
			}
			return install;
		}

		/// <summary>
		/// Unlike loadInstall, an unknown or missing type leaves Type at its initial value, and an
		/// unknown default language becomes NULLTYPE instead of EN.
		/// </summary>
		private static UninstallElement loadUnistall(XmlNode node)
		{
			UninstallElement uninstallX = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Uninstall Element");

				uninstallX = new UninstallElement();
				try
				{
					uninstallX.Type = (UninstallType)Enum.Parse(UninstallType.cmd.GetType(), getAttribute(node, "type"), true);
				}
				catch (ArgumentException)
				{
				}

				try
				{
					uninstallX.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
				}
				catch (ArgumentException)
				{
					uninstallX.Default = Language.NULLTYPE;
				}
				try
				{
					uninstallX.RC = getAttribute(node, "rc");
				}
				catch (ArgumentException)
				{
				}

				// The type decides which children are read: pnp reads PnPID texts, arp reads
				// Command texts, and everything else reads Cmdline elements.
				if (uninstallX.Type == UninstallType.pnp)
				{
					uninstallX.PNPID = getTextFromElements(node.ChildNodes, "PnPID");
				}
				else if (uninstallX.Type == UninstallType.arp)
				{
					uninstallX.Command = getTextFromElements(node.ChildNodes, "Command");
				}
				else
				{
					uninstallX.Cmdline = loadCmdlineList(node.ChildNodes);
				}
			}
			return uninstallX;
		}

		/// <summary>
		/// Keeps the first rule child as the detection condition, along with the comments directly
		/// preceding the DetectInstall element.
		/// </summary>
		private static DetectInstallElement loadDetectInstall(XmlNode node)
		{
			DetectInstallElement detectInstall = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading DetectInstall Element");

				detectInstall = new DetectInstallElement();
				detectInstall.Rule = loadRule(node.ChildNodes);
				detectInstall.Comment = getNodeCommentList(node);
			}

			return detectInstall;
		}

		/// <summary>
		/// Same shape as DetectInstall: the first rule child plus the comments that precede the
		/// Dependencies element.
		/// </summary>
		private static DependenciesElement loadDependencies(XmlNode node)
		{
			DependenciesElement dependencies = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Dependencies Element");
				dependencies = new DependenciesElement();
				dependencies.Rule = loadRule(node.ChildNodes);
				dependencies.Comment = getNodeCommentList(node);
			}

			return dependencies;
		}

		/// <summary>
		/// Each of the four sub-lists is built from the first child with its name and tagged with
		/// its FileListType; an absent child gives a null list.
		/// </summary>
		private static FilesElement loadFiles(XmlNode node)
		{
			FilesElement files = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading Files element");

				files = new FilesElement();

				XmlNode[] elements = getElementsList(node, new string[] { "Installer", "Readme", "License", "External" });

				files.Installers = loadFileList(elements[0], FileListType.Installer);
				files.Readmes = loadFileList(elements[1], FileListType.Readme);
				files.Licenses = loadFileList(elements[2], FileListType.License);
				files.Externals = loadFileList(elements[3], FileListType.External);

			}

			return files;
		}

		/// <summary>
		/// Each list is read only when its container element exists and is left unset otherwise.
		/// OSLang texts that are not Language names are skipped by getLanguageFromElements.
		/// </summary>
		private static PublishingInfoElement loadPublishingInfo(XmlNode node)
		{
			PublishingInfoElement info = null;

			if (node != null)
			{
				logger.Log(Log.Level.Finer, "Loading PublishingInfo Element");
				info = new PublishingInfoElement();

				XmlNode[] elements = getElementsList(node, new string[] {"MTMs", "OSs", "OSLangs"});
				if (elements != null)
				{
					if (elements[0] != null)
						info.MTMs = getTextFromElements(elements[0].ChildNodes,"MTM");

					if (elements[1] != null)
						info.OSs = getTextFromElements(elements[1].ChildNodes, "OS");

					if (elements[2] != null)
						info.OSLangs = getLanguageFromElements(elements[2].ChildNodes, "OSLang");
				}
			}

			return info;
		}
		#endregion loadPackage
		#region loadVerificationMethod

		/// <summary>
		/// Collects every Id child's text plus the preceding comments.
		/// </summary>
		private static _AddRemoveProgramsElement loadAddRemovePrograms(XmlNode node)
		{
			_AddRemoveProgramsElement addRemoveProgram = null;
			if (node != null)
			{
				addRemoveProgram = new _AddRemoveProgramsElement();

				addRemoveProgram.Id = getTextFromElements(node.ChildNodes, "Id");
				addRemoveProgram.Comment = getNodeCommentList(node);
			}

			return addRemoveProgram;
		}

		/*
		 *<summary>
		 *Loads the _Bios element and this will be using the ChildNodes to find the Level string
		 *in the ChildNodes and store the string(s) into an Array of string.
		 *</summary>
		 */
		private static _BiosElement loadBios(XmlNode node)
		{
			_BiosElement bios = null;
			if (node != null)
			{
				bios = new _BiosElement();
				bios.Level = getTextFromElements(node.ChildNodes, "Level");
				bios.Comment = getNodeCommentList(node);
			}

			return bios;
		}

		/*
		 *<summary>
		 *Loads the _BiosDate element and this will be using the ChildNodes to find the Date string
		 *in the ChildNodes and parse the string(s) into an Array of dates.
		 *</summary>
		 */
		private static _BiosDateElement loadBiosDate(XmlNode node)
		{
			_BiosDateElement biosDate = null;
			if (node != null)
			{
				biosDate = new _BiosDateElement();

				// Each Date child is parsed on its own, and unparsable ones become
				// default(DateTime) at the same index, so the array length always equals the
				// number of Date children.
				string[] dateArray = getTextFromElements(node.ChildNodes, "Date");
				DateTime[] parsedDates = new DateTime[dateArray.Length];
				for (int i = 0; i < parsedDates.Length; i++)
				{
					parsedDates[i] = parseDateString(dateArray[i]);
				}
				biosDate.Date = parsedDates;
				biosDate.Comment = getNodeCommentList(node);
			}

			return biosDate;
		}

		/// <summary>
		/// Level wins over Version: when a Level child exists, Version is not read, so at most one
		/// of the two is set. The name attribute may be null.
		/// </summary>
		private static _CoreqElement loadCoreq(XmlNode node)
		{
			_CoreqElement coreq = null;
			if (node != null)
			{
				coreq = new _CoreqElement();
				XmlNode[] ele = getElementsList(node, new string[] { "Level", "Version" });
				coreq.Name = getAttribute(node, "name");
				if (ele[0] != null)
				{
					coreq.Level = ele[0].InnerText;
				}
				else if (ele[1] != null)
				{
					coreq.Version = ele[1].InnerText;
				}
				coreq.Comment = getNodeCommentList(node);
			}


			return coreq;
		}

		/// <summary>
		/// HasDate separates an absent Date child from one that failed to parse, since both would
		/// otherwise leave a default DateTime. File and ServiceName come from the first child of
		/// each name, and Level again takes precedence over Version.
		/// </summary>
		private static _DriverElement loadDriver(XmlNode node)
		{
			_DriverElement driver = null;
			if (node != null)
			{
				driver = new _DriverElement();
				driver.HardwareID = getTextFromElements(node.ChildNodes, "HardwareID");
				XmlNode[] elements = getElementsList(node, new string[] { "File", "ServiceName", "Date", "Level", "Version" });

				driver.File = (elements[0] != null) ? elements[0].InnerText : null;
				driver.ServiceName = (elements[1] != null) ? elements[1].InnerText : null;
				if (elements[2] != null)
				{
					driver.Date = parseDateString(elements[2].InnerText);
					driver.HasDate = true;
				}
				else
				{
					driver.HasDate = false;
				}
				if (elements[3] != null)
				{
					driver.Level = elements[3].InnerText;
				}
				else if (elements[4] != null)
				{
					driver.Version = elements[4].InnerText;
				}
				driver.Comment = getNodeCommentList(node);
			}

			return driver;
		}

		/// <summary>
		/// Unlike loadCoreq, both the Level and Version lists may be set. Each is assigned only
		/// when at least one matching child exists; otherwise the property keeps its initial value.
		/// </summary>
		private static _EmbeddedControllerVersionElement loadEmbeddedControllerVersion(XmlNode node)
		{
			_EmbeddedControllerVersionElement ecVer = null;

			if (node != null)
			{
				ecVer = new _EmbeddedControllerVersionElement();
				string[] level = getTextFromElements(node.ChildNodes, "Level");
				if ((level != null) && (level.Length > 0))
				{
					ecVer.Level = level;
				}

				string[] ver = getTextFromElements(node.ChildNodes, "Version");
				if ((ver != null) && (ver.Length > 0))
				{
					ecVer.Version = ver;
				}
				ecVer.Comment = getNodeCommentList(node);
			}

			return ecVer;
		}

		/// <summary>
		/// Same rules as loadEmbeddedControllerVersion: Level and Version lists are each assigned
		/// only when non-empty.
		/// </summary>
		private static _WindowsBuildVersionElement loadWindowsBuildVersion(XmlNode node)
		{
			_WindowsBuildVersionElement windowsBuildVersion = null;

			if (node != null)
			{
				windowsBuildVersion = new _WindowsBuildVersionElement();
				string[] level = getTextFromElements(node.ChildNodes, "Level");
				if ((level != null) && (level.Length > 0))
				{
					windowsBuildVersion.Level = level;
				}

				string[] ver = getTextFromElements(node.ChildNodes, "Version");
				if ((ver != null) && (ver.Length > 0))
				{
					windowsBuildVersion.Version = ver;
				}
				windowsBuildVersion.Comment = getNodeCommentList(node);
			}

			return windowsBuildVersion;
		}


		/// <summary>
		/// HardwareIDs collects every HardwareIDs child's text. HexToDecimal comes from the first
		/// attribute of the Version child as checked by getNodeHexVersion, and with no Version
		/// child it is false and Version is null.
		/// </summary>
		private static _FirmwareElement loadFirmware(XmlNode node)
        {
            _FirmwareElement version = null;

            if (node != null)
            {
                version = new _FirmwareElement();

				version.HardwareIDs = getTextFromElements(node.ChildNodes, "HardwareIDs");

                XmlNode[] versionEle = getElementsList(node, new string[] { "Version" });

				version.HexToDecimal = ((versionEle[0] != null) ? getNodeHexVersion(versionEle[0]) : false);
				version.Version = (versionEle[0] != null) ? versionEle[0].InnerText : null;

				version.Comment = getNodeCommentList(node);
			}

			return version;
        }

		/// <summary>
		/// The detection command is the whole inner text, and the rc attribute is stored raw, null
		/// when absent.
		/// </summary>
		private static _ExternalDetectionElement loadExternalDetection(XmlNode node)
		{
			_ExternalDetectionElement extDetection = null;
			if (node != null)
			{
				extDetection = new _ExternalDetectionElement();
				try
				{
					extDetection.RC = getAttribute(node, "rc");
				}
				catch (ArgumentException)
				{
				}
				extDetection.Value = node.InnerText;
				extDetection.Comment = getNodeCommentList(node);
			}

			return extDetection;
		}

		/// <summary>
		/// The Operator decides the shape of the data: BT means a range, so Date and TimeZone each
		/// carry two comma-separated values. Any other operator, or none, uses a single date and
		/// time zone.
		/// </summary>
		private static _FileDateElement loadFileDate(XmlNode node)
		{
			_FileDateElement fileDate = null;
			if (node != null)
			{
				fileDate = new _FileDateElement();
				DateTime[] dates;
				short[] TZs;
				XmlNode[] eles = getElementsList(node, new string[] { "File", "Date", "Operator" });
				fileDate.File = (eles[0] != null) ? eles[0].InnerText : null;
				fileDate.OperatorDT = (eles[2] != null) ? eles[2].InnerText : null;
				if (!Telrevex.Util.StringUtilities.Compare(fileDate.OperatorDT, "BT", true))
				{
					if (eles[1] != null)
					{
						dates = new DateTime[1];
						TZs = new short[1];
						dates[0] = parseDateString(eles[1].InnerText);
						fileDate.Date = dates;
						try
						{
							// A missing TimeZone attribute makes short.Parse throw
							// ArgumentNullException, which is caught, so the zone is 0. A
							// non-numeric zone throws FormatException on to Load.
							TZs[0] = short.Parse(getAttribute(eles[1], "TimeZone"));
							fileDate.TimeZone = TZs;
						}
						catch (ArgumentException)
						{
							TZs[0] = 0;
							fileDate.TimeZone = TZs;
						}
					}
				}
				else
				{
					if (eles[1] != null)
					{
						// The date text is split on commas. With fewer than two parts Date stays
						// unset, and parts beyond the second are ignored.
						string[] dateStr = eles[1].InnerText.Split(',');
						if (dateStr.Length >= 2)
						{
							dates = new DateTime[2];
							dates[0] = parseDateString(dateStr[0].Trim());
							dates[1] = parseDateString(dateStr[1].Trim());

							fileDate.Date = dates;
						}
						// A missing TimeZone defaults to "0,0". For example, TimeZone="-5, 2"
						// gives [-5, 2] after each part is trimmed, while a single value such as
						// "3" gives one part and leaves TimeZone unset.
						string[] TZStr = (getAttribute(eles[1], "TimeZone") ?? "0,0").Split(',');


						if (TZStr.Length >= 2)
						{
							TZs = new short[2];
							try
							{
								TZs[0] = short.Parse(TZStr[0].Trim());
								TZs[1] = short.Parse(TZStr[1].Trim());
							}
							catch (ArgumentException)
							{
								TZs[0] = 0;
								TZs[1] = 0;
								fileDate.TimeZone = TZs;
							}
							fileDate.TimeZone = TZs;
						}

					}

				}

				fileDate.Comment = getNodeCommentList(node);
			}

			return fileDate;
		}
		/// <summary>
		/// The path comes from the File child, and Level takes precedence over Version, so at most
		/// one of them is set.
		/// </summary>
		private static _FileVersionElement loadFileVersion(XmlNode node)
		{
			_FileVersionElement fileVersion = null;
			if (node != null)
			{
				fileVersion = new _FileVersionElement();
				XmlNode[] eles = getElementsList(node, new string[] { "File", "Level", "Version" });
				fileVersion.File = (eles[0] != null) ? eles[0].InnerText : null;
				if (eles[1] != null)
				{
					fileVersion.Level = eles[1].InnerText;
				}
				else if (eles[2] != null)
				{
					fileVersion.Version = eles[2].InnerText;
				}

				fileVersion.Comment = getNodeCommentList(node);
			}
			return fileVersion;
		}

		/// <summary>
		/// The file path is the whole inner text. OrComment is filled only when hasOrNode accepts
		/// the parent Or group, and it then holds the comments preceding that Or element.
		/// </summary>
		private static _FileExistsElement loadFileExists(XmlNode node)
		{
			_FileExistsElement fileExists = null;
			if (node != null)
			{
				fileExists = new _FileExistsElement();
				fileExists.File = node.InnerText;
				fileExists.Comment = getNodeCommentList(node);
				if (hasOrNode(node))
				{
					fileExists.OrComment = getOrNodeCommentList(node);
				}

			}

			return fileExists;
		}
		/// <summary>
		/// Space and Operator are kept as raw strings, and no numeric parsing or operator
		/// validation happens here.
		/// </summary>
		private static _FreeSpaceElement loadFreeSpace(XmlNode node)
		{
			_FreeSpaceElement space = null;
			if (node != null)
			{
				space = new _FreeSpaceElement();
				XmlNode[] spaceEles = getElementsList(node, new string[] { "Space", "Operator" });
                space.DiskSpace = (spaceEles[0] != null) ? spaceEles[0].InnerText : null;
                space.OperatorFS = (spaceEles[1] != null) ? spaceEles[1].InnerText : null;
				space.Comment = getNodeCommentList(node);
			}

			return space;
		}

		/// <summary>
		/// The model comes from the Model child, and Level takes precedence over Version.
		/// </summary>
		private static _HDDElement loadHDD(XmlNode node)
		{
			_HDDElement hdd = null;
			if (node != null)
			{
				hdd = new _HDDElement();
				XmlNode[] hddEles = getElementsList(node, new string[] { "Model", "Level", "Version" });
				hdd.Model = (hddEles[0] != null) ? hddEles[0].InnerText : null;
				if (hddEles[1] != null)
				{
					hdd.Level = hddEles[1].InnerText;
				}
				else if (hddEles[2] != null)
				{
					hdd.Version = hddEles[2].InnerText;
				}
				hdd.Comment = getNodeCommentList(node);
			}

			return hdd;
		}

		/// <summary>
		/// Keeps only Device children, trimmed to the number found, plus the preceding comments.
		/// </summary>
		private static _IoctlElement loadIoctl(XmlNode node)
		{
			_IoctlElement ioctl = null;
			if (node != null)
			{
				logger.Log(Log.Level.Fine, "Loading Ioctl Element...");
				ioctl = new _IoctlElement();

				XmlNodeList children = node.ChildNodes;
				DeviceElement[] devList = new DeviceElement[children.Count];
				int i = 0;
				foreach (XmlNode child in children)
				{
					if (child.Name.Equals("Device"))
					{
						devList[i++] = loadDevice(child);
					}
				}
				if (i == children.Count)
				{
					ioctl.Devices = devList;
				}
				else
				{
					ioctl.Devices = new DeviceElement[i];
					Misc.CopyArray(devList, ioctl.Devices);
				}

				ioctl.Comment = getNodeCommentList(node);
			}

			return ioctl;

		}

		private static DeviceElement loadDevice(XmlNode node)
		{
			DeviceElement device = null;

			if (node != null)
			{
				device = new DeviceElement();

				try
				{
					// The device type is parsed case-insensitively; a missing or unknown type
					// leaves Type at its initial value.
					device.Type = (DeviceType)Enum.Parse(typeof(DeviceType), getAttribute(node, "type"), true);
				}
				catch (ArgumentException)
				{
				}

				// An absent index gives -1, and a non-numeric one makes Convert.ToInt32 throw
				// FormatException, which reaches Load.
				device.Index = getAttribute(node, "index") != null ? Convert.ToInt32(getAttribute(node, "index")) : -1;

				device.Parameter = node.InnerText;

			}

			return device;
		}

		/// <summary>
		/// Size and Operator are stored as raw strings from their first matching children.
		/// </summary>
		private static _MemDetectElement loadMemDetect(XmlNode node)
		{
			_MemDetectElement mem = null;
			if (node != null)
			{
				mem = new _MemDetectElement();
				XmlNode[] memEles = getElementsList(node, new string[] { "Size", "Operator" });

				mem.Memory = (memEles[0] != null) ? memEles[0].InnerText : null;

                mem.OperatorMD = (memEles[1] != null) ? memEles[1].InnerText : null;

				mem.Comment = getNodeCommentList(node);
			}

			return mem;
		}

		private static _OpticalDriveDetectionElement loadOpticalDriveDetection(XmlNode node)
		{
			_OpticalDriveDetectionElement detect = null;

			if (node != null)
			{
				detect = new _OpticalDriveDetectionElement();
				// Type children feed DriveType; both lists are empty when no matching children
				// exist.
				detect.DriveType = getTextFromElements(node.ChildNodes, "Type");
				detect.DeviceName = getTextFromElements(node.ChildNodes, "DeviceName");
				detect.Comment = getNodeCommentList(node);
			}

			return detect;
		}

		/// <summary>
		/// Every name is upper-cased first, so the shorthand matching below does not depend on the
		/// letter case in the descriptor.
		/// </summary>
		private static _OSElement loadOS(XmlNode node)
		{
			_OSElement os = null;
			if (node != null)
			{
				os = new _OSElement();
				os.OsNames = getTextFromElements(node.ChildNodes, "OS");

				int i;
				for (i = 0; i < os.OsNames.Length; i++)
				{
					if (os.OsNames[i] != os.OsNames[i].ToUpper())
					{
						os.OsNames[i] = os.OsNames[i].ToUpper();
					}
				}
				ArrayList retOSList = new ArrayList();
				// For 200 and 229 descriptors, shorthand names expand to one entry per edition,
				// and any name not listed here is dropped. For example, xp.sp1 and abc become
				// XP.SP1 and ABC, then WXP-HOME.SP1 and WXP-PRO.SP1, with ABC discarded; other
				// versions keep the upper-cased names as given.
				if ((pcd.PCDDescriptorVersion == "229") || (pcd.PCDDescriptorVersion == "200"))
				{
					for (i = 0; i < os.OsNames.Length; i++)
					{
						if (os.OsNames[i].CompareTo("2K") == 0)
						{
							retOSList.Add("W2K-ADVSRV");
							retOSList.Add("W2K-SRV");
							retOSList.Add("W2K-PRO");
						}
						else if (os.OsNames[i].CompareTo("2K.SP1") == 0)
						{
							retOSList.Add("W2K-ADVSRV.SP1");
							retOSList.Add("W2K-SRV.SP1");
							retOSList.Add("W2K-PRO.SP1");
						}
						else if (os.OsNames[i].CompareTo("2K.SP2") == 0)
						{
							retOSList.Add("W2K-ADVSRV.SP2");
							retOSList.Add("W2K-SRV.SP2");
							retOSList.Add("W2K-PRO.SP2");
						}
						else if (os.OsNames[i].CompareTo("2K.SP3") == 0)
						{
							retOSList.Add("W2K-ADVSRV.SP3");
							retOSList.Add("W2K-SRV.SP3");
							retOSList.Add("W2K-PRO.SP3");
						}
						else if (os.OsNames[i].CompareTo("2K.SP4") == 0)
						{
							retOSList.Add("W2K-ADVSRV.SP4");
							retOSList.Add("W2K-SRV.SP4");
							retOSList.Add("W2K-PRO.SP4");
						}
						else if ((os.OsNames[i].CompareTo("2K.*") == 0) || (os.OsNames[i].CompareTo("2K*") == 0))
						{
							retOSList.Add("W2K-ADVSRV.*");
							retOSList.Add("W2K-SRV.*");
							retOSList.Add("W2K-PRO.*");
						}
						else if (os.OsNames[i].CompareTo("XP") == 0)
						{
							retOSList.Add("WXP-HOME");
							retOSList.Add("WXP-PRO");
						}
						else if (os.OsNames[i].CompareTo("XP.SP1") == 0)
						{
							retOSList.Add("WXP-HOME.SP1");
							retOSList.Add("WXP-PRO.SP1");
						}

						else if (os.OsNames[i].CompareTo("XP.SP2") == 0)
						{
							retOSList.Add("WXP-HOME.SP2");
							retOSList.Add("WXP-PRO.SP2");
						}
						else if ((os.OsNames[i].CompareTo("XP.*") == 0) || (os.OsNames[i].CompareTo("XP*") == 0))
						{
							retOSList.Add("WXP-HOME.*");
							retOSList.Add("WXP-PRO.*");
						}

					}
					// The expanded list replaces the input names entirely.
					os.OsNames = null;
					os.OsNames = new string[retOSList.Count];

					for (i = 0; i < retOSList.Count; i++)
					{
						os.OsNames[i] = retOSList[i].ToString();
					}
				}
				os.Comment = getNodeCommentList(node);
			}

			return os;
		}

		/// <summary>
		/// Only the exact strings 32 and 64 survive, without trimming; for example, 32, "64 " and
		/// 128 yield just 32. An empty input list stays empty.
		/// </summary>
		private static _CPUElement loadCPUAddressWidth(XmlNode node)
		{
			ArrayList tmpCpuArray = new ArrayList();
			_CPUElement cpu = null;
			if (node != null)
			{
				cpu = new _CPUElement();
				cpu.CPUTypes = getTextFromElements(node.ChildNodes, "AddressWidth");
				if (cpu.CPUTypes.Length != 0)
				{
					for (int i = 0; i < cpu.CPUTypes.Length; i++)
					{
						if ((cpu.CPUTypes[i] == "32") || (cpu.CPUTypes[i] == "64"))
						{
							tmpCpuArray.Add(cpu.CPUTypes[i]);
						}
					}
					cpu.CPUTypes = null;
					cpu.CPUTypes = new string[tmpCpuArray.Count];
					for (int i = 0; i < tmpCpuArray.Count; i++)
					{
						cpu.CPUTypes[i] = tmpCpuArray[i].ToString();
					}
				}
				cpu.Comment = getNodeCommentList(node);
			}
			return cpu;
		}

		private static _OSLangElement loadOSLang(XmlNode node)
		{
			_OSLangElement osLang = null;
			if (node != null)
			{
				osLang = new _OSLangElement();

                // getOsLanguages parses Lang children into Language values, and a "*" entry
                // expands to every supported language.
                osLang.Langs = getOsLanguages(node.ChildNodes);


				osLang.Comment = getNodeCommentList(node);
			}

			return osLang;
		}

		private static _OSNLangElement loadOSNLang(XmlNode node)
		{
			_OSNLangElement osNLang = null;
			if (node != null)
			{
				osNLang = new _OSNLangElement();

				// Unlike _OSLang, these Lang texts stay raw strings and are not checked against
				// Language.
				osNLang.Langs = getTextFromElements(node.ChildNodes, "Lang");


				osNLang.Comment = getNodeCommentList(node);
			}
			return osNLang;
		}

		private static _PnPIDElement loadPnPID(XmlNode node)
		{
			_PnPIDElement pnpId = null;
			if (node != null)
			{
				pnpId = new _PnPIDElement();
				// The PnP id is the whole inner text. The Or-group comments are handled as in
				// loadFileExists.
				pnpId.PnPId = node.InnerText;
				pnpId.Comment = getNodeCommentList(node);
				if (hasOrNode(node))
				{
					pnpId.OrComment = getOrNodeCommentList(node);
				}
			}

			return pnpId;
		}

		private static _RegistryKeyElement loadRegistryKey(XmlNode node)
		{
			_RegistryKeyElement key = null;
			if (node != null)
			{
				key = new _RegistryKeyElement();
				// Collects every Key child's text and the preceding comments.
				key.Key = getTextFromElements(node.ChildNodes, "Key");
				key.Comment = getNodeCommentList(node);
			}
			return key;
		}

		/// <summary>
		/// At most one of KeyValue, Level and Version is set, in that order of precedence. Type is
		/// parsed case-insensitively and keeps its initial value when missing or unknown.
		/// </summary>
		private static _RegistryKeyValueElement loadRegistryKeyValue(XmlNode node)
		{
			_RegistryKeyValueElement keyValue = null;
			if (node != null)
			{
				keyValue = new _RegistryKeyValueElement();
				try
				{
					keyValue.Type = (KeyType)Enum.Parse(KeyType.REG_BINARY.GetType(), getAttribute(node, "type"), true);
				}
				catch (ArgumentException)
				{
				}

				XmlNode[] keyEles = getElementsList(node, new string[] { "Key", "KeyName", "KeyValue", "Level", "Version" });
				keyValue.Key = (keyEles[0] != null) ? keyEles[0].InnerText : null;
				keyValue.KeyName = (keyEles[1] != null) ? keyEles[1].InnerText : null;
				if (keyEles[2] != null)
				{
					keyValue.KeyValue = keyEles[2].InnerText;
				}
				else if (keyEles[3] != null)
				{
					keyValue.Level = keyEles[3].InnerText;
				}
				else if (keyEles[4] != null)
				{
					keyValue.Version = keyEles[4].InnerText;
				}
				keyValue.Comment = getNodeCommentList(node);
			}

			return keyValue;
		}

		private static _SupportedSystemsElement loadSupportedSystems(XmlNode node)
		{
			_SupportedSystemsElement system = null;
			if (node != null)
			{
				system = new _SupportedSystemsElement();
				// Collects every System child's text and the preceding comments.
				system.System = getTextFromElements(node.ChildNodes, "System");
				system.Comment = getNodeCommentList(node);
			}

			return system;
		}

		private static _SystemVendorElement loadSystemVendor(XmlNode node)
		{
			_SystemVendorElement vendor = null;
			if (node != null)
			{
				vendor = new _SystemVendorElement();
				// Collects every Name child's text and the preceding comments.
				vendor.Name = getTextFromElements(node.ChildNodes, "Name");
				vendor.Comment = getNodeCommentList(node);
			}
			return vendor;
		}
		#endregion loadVerificationMethod

		#region load rules
		/// <summary>
		/// Collects every direct child that is a rule name, in document order, going through
		/// loadRule, so nested And, Or and Not groups become nested RuleLists. Comments, text and
		/// unrecognised elements are skipped, and the result is null only for a null list.
		/// </summary>
		private static RuleList loadRuleList(XmlNodeList nodeList)
		{
			if (nodeList != null)
			{
				ArrayList list = new ArrayList();
				foreach (XmlNode node in nodeList)
				{
					if (isRuleName(node.Name))
					{
						list.Add(loadRule(node));
					}
				}
				return new RuleList((IRule[])list.ToArray(typeof(IRule)));
			}
			return null;
		}

		/// <summary>
		/// Returns only the first rule child and ignores the rest. It serves places that expect one
		/// condition, such as Not, DetectInstall, Dependencies and SeverityOverride, and returns
		/// null when no child is a rule.
		/// </summary>
		private static IRule loadRule(XmlNodeList nodeList)
		{
			if (nodeList != null)
			{
				foreach (XmlNode node in nodeList)
				{
					if (isRuleName(node.Name))
					{
						return loadRule(node);
					}
				}
			}
			return null;
		}

		private static IRule loadRule(XmlNode node)
		{
			if (node != null)
			{
				// The recursion ends at method elements, which never read rule children.
				if (isLogicalEnclosureName(node.Name))
				{
					return loadLogicalEnclosure(node);
				}
				else
				{
					return loadMethod(node);
				}
			}
			return null;
		}

		/// <summary>
		/// Called only for names in logicalEncNames, so the final branch handles Not. And and Or
		/// hold all their rule children; Not holds at most one, the first rule child, and stays
		/// empty when there is none.
		/// </summary>
		private static IRule loadLogicalEnclosure(XmlNode node)
		{
			if (node.Name.Equals("And"))
			{
				return new AndElement()
				{
					Rules = loadRuleList(node.ChildNodes),
					Comment = getNodeCommentList(node)
				};
			}
			else if (node.Name.Equals("Or"))
			{
				return new OrElement()
				{
					Rules = loadRuleList(node.ChildNodes),
					Comment = getNodeCommentList(node)
				};
			}
			else
			{
				NotElement not = new NotElement();
				IRule rule = loadRule(node.ChildNodes);
				not.Comment = getNodeCommentList(node);
				if (rule != null)
				{
					not.Rules.Add(rule);
				}
				return not;
			}
		}

		/// <summary>
		/// Maps each verification method name to its loader. The default null is reached only for
		/// names that have no case here.
		/// </summary>
		private static IRule loadMethod(XmlNode node)
		{

			switch (node.Name)
			{
				case "_AddRemovePrograms":
					{
						return loadAddRemovePrograms(node);
					}
				case "_Bios":
					{
						return loadBios(node);
					}
				case "_BiosDate":
					{
						return loadBiosDate(node);
					}

				case "_Coreq":
					{
						return loadCoreq(node);
					}

				case "_Driver":
					{
						return loadDriver(node);
					}
				case "_EmbeddedControllerVersion":
					{
						return loadEmbeddedControllerVersion(node);
					}
				case "_Firmware":
					{
						return loadFirmware(node);
					}
				case "_WindowsBuildVersion":
					{
						return loadWindowsBuildVersion(node);
					}
				case "_ExternalDetection":
					{
						return loadExternalDetection(node);
					}

				case "_FileDate":
					{
						return loadFileDate(node);
					}

				case "_FileVersion":
					{
						return loadFileVersion(node);
					}

				case "_FileExists":
					{
						return loadFileExists(node);
					}
				case "_FreeSpace":
					{
						return loadFreeSpace(node);
					}
				case "_HDD":
					{
						return loadHDD(node);
					}
				case "_Ioctl":
					{
						return loadIoctl(node);
					}
				case "_MemDetect":
					{
						return loadMemDetect(node);
					}
				case "_OpticalDriveDetection":
					{
						return loadOpticalDriveDetection(node);
					}
				case "_OS":
					{
						return loadOS(node);
					}

				case "_OSLang":
					{
						return loadOSLang(node);
					}

				case "_OSNLang":
					{
						return loadOSNLang(node);
					}

				case "_PnPID":
					{
						return loadPnPID(node);
					}
				case "_RegistryKey":
					{
						return loadRegistryKey(node);
					}
				case "_RegistryKeyValue":
					{
						return loadRegistryKeyValue(node);
					}


				case "_SupportedSystems":
					{
						return loadSupportedSystems(node);
					}
				case "_CPUAddressWidth":
					{
						return loadCPUAddressWidth(node);
					}
				case "_SystemVendor":
					{
						return loadSystemVendor(node);
					}
				default:
					{

						return null;
					}
			}
		}
		#endregion load rules

		#region Load Strings with Id Attribute
		/// <summary>
		/// A missing or unknown id leaves Id at its initial value. The case-insensitive Enum.Parse
		/// also accepts numeric strings, which it casts directly.
		/// </summary>
		private static DescElement loadDesc(XmlNode node)
		{
			DescElement desc = null;

			if (node != null)
			{
				desc = new DescElement();

				try
				{
					desc.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
				}
				catch (ArgumentException)
				{
				}
				desc.Value = node.InnerText;
			}
			return desc;
		}
		/// <summary>
		/// Same id rule as loadDesc, with the text stored in Desc instead of Value.
		/// </summary>
		private static TextElement loadText(XmlNode node)
		{
			TextElement desc = null;

			if (node != null)
			{
				desc = new TextElement();

				try
				{
					desc.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
				}
				catch (ArgumentException)
				{
				}
				desc.Desc = node.InnerText;
			}
			return desc;
		}
		#endregion Load String with Id Attribute

		#region LoadGeneralTags
		/// <summary>
		/// Keeps Cmdline children in document order and trims the array to the number found;
		/// returns null only for a null list.
		/// </summary>
		private static CmdlineElement[] loadCmdlineList(XmlNodeList childs)
		{
			CmdlineElement[] retList = null;

			if (childs != null)
			{
				CmdlineElement[] tmpList = new CmdlineElement[childs.Count];
				int i = 0;
				foreach (XmlNode childNode in childs)
				{
					if (childNode.Name.Equals("Cmdline"))
					{
						tmpList[i++] = loadCmdline(childNode);
					}
				}
				if (i == childs.Count)
				{
					retList = tmpList;
				}
				else
				{
					retList = new CmdlineElement[i];
					Misc.CopyArray(tmpList, retList);
				}
			}

			return retList;
		}

		/// <summary>
		/// Id falls back to EN. UserContext is true only for context "user" in any letter case; an
		/// absent or different value gives false.
		/// </summary>
		private static CmdlineElement loadCmdline(XmlNode node)
		{
			CmdlineElement retCmd = null;
			if (node != null)
			{
				retCmd = new CmdlineElement();
				try
				{
					retCmd.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
				}
				catch (ArgumentException)
				{
					retCmd.Id = Language.EN;
				}
				string context = getAttribute(node, "context");
				if ((context != null) && (context.ToUpper().CompareTo("USER") == 0))
				{
					retCmd.UserContext = true;
				}
				else
				{
					retCmd.UserContext = false;
				}
				retCmd.Commad = node.InnerText;
			}

			return retCmd;
		}

		/// <summary>
		/// INFfile and Mfg come from the first child of each name. Every DeviceDesc child adds its
		/// text in document order, so one INF command can list several device descriptions.
		/// </summary>
		private static INFCmdElement loadINFCmd(XmlNode node)
		{
			INFCmdElement retINFCmd = null;

			if (node != null)
			{
				retINFCmd = new INFCmdElement();
				XmlNode[] temNode = getElementsList(node, new string[] { "INFfile", "Mfg" });
				try
				{
					retINFCmd.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
				}
				catch (ArgumentException)
				{
					retINFCmd.Id = Language.EN;
				}
				if (temNode != null)
				{
					retINFCmd.INFfile = (temNode[0] != null) ? temNode[0].InnerText : null;
					retINFCmd.MFG = (temNode[1] != null) ? temNode[1].InnerText : null;
				}
				ArrayList _retDeviceDesc = new ArrayList();
				foreach (XmlNode cNode in node.ChildNodes)
				{
					if (cNode.Name.Equals("DeviceDesc"))
						_retDeviceDesc.Add(cNode.InnerText);
				}
				string[] retDeviceDesc = new string[_retDeviceDesc.Count];
				for (int i = 0; i < retDeviceDesc.Length; i++)
				{
					retDeviceDesc[i] = _retDeviceDesc[i] as string;
				}
				retINFCmd.DeviceDesc = retDeviceDesc;
			}

			return retINFCmd;
		}

		/// <summary>
		/// Entries are written through the FileList indexer in the order File children appear,
		/// starting at 0, and other children are skipped. Default keeps its initial value when
		/// missing or unknown.
		/// </summary>
		private static FileList loadFileList(XmlNode node, FileListType type)
		{
			FileList fileList = null;
			if (node != null)
			{
				fileList = new FileList(type);
				try
				{
					fileList.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
				}
				catch (ArgumentException)
				{
				}
				int i = 0;
				foreach (XmlNode childNode in node.ChildNodes)
				{
					if (string.Compare(childNode.Name, "File") == 0)
					{
						fileList[i++] = loadFile(childNode);
					}
				}

			}

			return fileList;
		}

		/// <summary>
		/// IsExist records which of CRC and Size were present: both give Exist, only Size gives
		/// SizeExist, only CRC gives CRCExist, and neither gives None. All of this is skipped when
		/// there is no Name child, leaving Name null and CRC, Size and IsExist unset.
		/// </summary>
		private static FileElement loadFile(XmlNode node)
		{
			FileElement file = null;
			if (node != null)
			{
				file = new FileElement();
				XmlNode[] tmpNode = getElementsList(node, new string[] { "Name", "CRC", "Size" });
				try
				{
					file.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
				}
				catch (ArgumentException)
				{
				}
				file.Name = (tmpNode[0] != null) ? tmpNode[0].InnerText : null;
				if (tmpNode[0] != null)
				{
					if ((tmpNode[1] != null) && (tmpNode[2] != null))
					{
						file.CRC = tmpNode[1].InnerText;
						// An empty Size stores -1; any other text must parse as a long or
						// long.Parse throws on to Load. For example, 1024 gives 1024 and 1k
						// throws.
						if (tmpNode[2].InnerText == string.Empty)
						{
							file.Size = -1L;
						}
						else
						{
							file.Size = long.Parse(tmpNode[2].InnerText);
						}
						file.IsExist = RMLicenseCRCSizeType.Exist;
					}
					else if ((tmpNode[1] == null) && (tmpNode[2] != null))
					{
						if (tmpNode[2].InnerText == string.Empty)
						{
							file.Size = -1L;
						}
						else
						{
							file.Size = long.Parse(tmpNode[2].InnerText);
						}
						file.IsExist = RMLicenseCRCSizeType.SizeExist;
					}
					else if ((tmpNode[1] != null) && (tmpNode[2] == null))
					{
						file.CRC = tmpNode[1].InnerText;
						file.IsExist = RMLicenseCRCSizeType.CRCExist;
					}
					else
					{
						file.IsExist = RMLicenseCRCSizeType.None;
					}
				}
			}

			return file;
		}


		/// <summary>
		/// Returns an array parallel to elementNames holding, for each name, the first direct child
		/// with exactly that name, or null. For example, names Key and ValueName on a node with
		/// only a ValueName child give [null, that child]. node must not be null.
		/// </summary>
		private static XmlNode[] getElementsList(XmlNode node, string[] elementNames)
		{
			XmlNode[] elements = new XmlNode[elementNames.Length];

			XmlNodeList children = node.ChildNodes;
			for (int j = 0; j < elementNames.Length; j++)
			{
				for (int i = 0; i < children.Count; i++)
				{
					if (elementNames[j].Equals(children[i].Name))
					{
						elements[j] = children[i];
						break;
					}
				}
			}

			return elements;
		}
		/// <summary>
		/// Walks forward from Severity, collecting consecutive comment siblings. If the run ends at
		/// an element other than SeverityOverride, the collected comments are discarded; if it ends
		/// at SeverityOverride, at another node type or at the last sibling, they are kept. For
		/// example, Severity, comment a, SeverityOverride give [a], while Severity, comment a,
		/// Vendor give an empty array.
		/// </summary>
		private static string[] getSeverityOverrideCommentList(XmlNode node)
		{
			string[] commentList = new string[0];
			ArrayList comments = new ArrayList();
			if (node != null)
			{
				while (node.NextSibling != null)
				{
					node = node.NextSibling;
					if (node.NodeType == XmlNodeType.Comment)
					{
						comments.Add(node.Value);
					}
					else if (node.NodeType == XmlNodeType.Element && node.Name != "SeverityOverride")
					{
						comments = new ArrayList();
						break;
					}
					else
					{
						break;
					}
				}
				commentList = comments.ToArray(typeof(string)) as string[];

			}
			return commentList;
		}

		/// <summary>
		/// Walks backwards over consecutive comment siblings and stops at the first non-comment
		/// node. A null node or no preceding comment gives an empty array, never null.
		/// </summary>
		private static string[] getNodeCommentList(XmlNode node)
		{
			string[] commentList = new string[0];
			ArrayList comments = new ArrayList();
			if (node != null)
			{
				while (node.PreviousSibling != null)
				{
					node = node.PreviousSibling;
					if (node.NodeType == XmlNodeType.Comment)
					{
						comments.Add(node.Value);
					}
					else
					{
						break;
					}
				}
				// The backward walk collects nearest first, so reversing restores document order;
				// for example, comments a then b before an element give [a, b].
				comments.Reverse();
				commentList = comments.ToArray(typeof(string)) as string[];
			}
			return commentList;
		}
		/// <summary>
		/// True only when the node's parent is an Or whose element children are either all _PnPID
		/// or all _FileExists. Mixing the two, or any other element in the group, gives false, as
		/// does a parent that is not Or or no parent at all. For example, Or with two _PnPID
		/// children gives true, and Or with _PnPID and _FileExists gives false.
		/// </summary>
		public static bool hasOrNode(XmlNode node)
		{
			bool ret = true;
			string orChildName = "";
			if (node != null)
			{
				if (node.ParentNode != null)
				{
					XmlNode parentNode = node.ParentNode;
					if (parentNode.Name == "Or")
					{
						foreach (XmlNode childNode in parentNode.ChildNodes)
						{
							if (childNode.NodeType == XmlNodeType.Element)
							{
								orChildName = childNode.Name;
								if ((childNode.Name != "_PnPID") && (childNode.Name != "_FileExists"))
								{
									ret = false;
									break;
								}
							}
						}
						// orChildName holds the name of the last element child, or of the first
						// one outside the two accepted names; the matching pass below then checks
						// the whole group against it.
						if (orChildName == "_PnPID")
						{
							foreach (XmlNode childNode in parentNode.ChildNodes)
							{
								if ((childNode.Name != "_PnPID") && (childNode.NodeType == XmlNodeType.Element))
								{
									ret = false;
									break;
								}
							}
						}
						else
						{
							foreach (XmlNode childNode in parentNode.ChildNodes)
							{
								if ((childNode.Name == "_PnPID") && (childNode.NodeType == XmlNodeType.Element))
								{
									ret = false;
									break;
								}
							}
						}
					}
					else
					{
						ret = false;
					}
				}
				else
				{
					ret = false;
				}
			}
			return ret;

		}

		/// <summary>
		/// Returns the comments preceding the node's parent, which is the Or element when hasOrNode
		/// has accepted it; otherwise an empty array.
		/// </summary>
		private static string[] getOrNodeCommentList(XmlNode node)
		{
			string[] commentList = new string[0];

			if (node != null)
			{
				XmlNode parentNode = node.ParentNode;
				if (parentNode != null)
				{


					commentList = getNodeCommentList(parentNode);

				}
			}

			return commentList;
		}
		/// <summary>
		/// Only the first attribute is checked: it must have a name containing hex2dec and a value
		/// of true in any letter case. For example, hex2dec="TRUE" gives true, but x="1"
		/// hex2dec="true" gives false.
		/// </summary>
		private static bool getNodeHexVersion(XmlNode node)
		{
			if (node.Attributes.Count > 0)
			{
				// The parent of the attribute's first text child is the attribute itself, so
				// tmpNode is the first attribute.
				XmlNode tmpNode = node.Attributes[0].ChildNodes[0].ParentNode;
				if (tmpNode != null)
				{
					if ((tmpNode.Name.Contains("hex2dec")) && (tmpNode.Value.ToLower() == "true"))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the attribute's value, or null when it is absent. Non-element nodes such as
		/// comments have a null Attributes collection, so callers must pass elements.
		/// </summary>
		private static string getAttribute(XmlNode node, string attributeName)
		{
			XmlAttributeCollection attributes = node.Attributes;

			if (attributes.GetNamedItem(attributeName) != null)
			{
				return attributes.GetNamedItem(attributeName).Value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns EN when the attribute is absent or not a Language name, otherwise the
		/// case-insensitively parsed value.
		/// </summary>
		private static Language getLanguageAttribute(XmlNode node, string attributeName)
		{
			string lang = getAttribute(node, attributeName);
			Language language = Language.EN;
			if (lang != null)
			{
				try
				{
					language = (Language)Enum.Parse(language.GetType(), lang, true);
				}
				catch (ArgumentException)
				{
				}
			}
			return language;
		}

		/// <summary>
		/// A rule is any logical grouping name or verification method name, matched exactly and
		/// case-sensitively.
		/// </summary>
		private static bool isRuleName(string elementName)
		{
			return (isLogicalEnclosureName(elementName) || isMethodName(elementName));
		}
		private static bool isLogicalEnclosureName(string elementName)
		{
			foreach (string name in logicalEncNames)
			{
				if (elementName.Equals(name))
				{
					return true;
				}
			}
			return false;
		}
		private static bool isMethodName(string elementName)
		{
			foreach (string name in methodsNames)
			{
				if (elementName.Equals(name))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Parses with the invariant culture, so the result does not depend on the machine's
		/// culture settings. Null, empty or unparsable text yields default(DateTime), which is
		/// DateTime.MinValue, instead of an exception.
		/// </summary>
		private static DateTime parseDateString(string dateStr)
		{
			DateTime date = new DateTime();
			try
			{
				System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
				date = System.DateTime.Parse(dateStr, invariantCulture);
			}
			catch (Exception)
			{
			}
			return date;
		}

		/// <summary>
		/// Returns the inner text of every node named elementName, in document order. The result is
		/// an empty array when none match and null only when the list or the name is null; for
		/// example, children Name a, comment, Name b give [a, b].
		/// </summary>
		private static string[] getTextFromElements(XmlNodeList nodeList, string elementName)
		{
			string[] textList = null;
			if ((nodeList != null) && (elementName != null))
			{
				string[] tmpList = new string[nodeList.Count];
				int i = 0;
				foreach (XmlNode childNode in nodeList)
				{
					if (childNode.Name.CompareTo(elementName) == 0)
					{
						tmpList[i++] = childNode.InnerText;
					}
				}
				if (i == nodeList.Count)
				{
					textList = tmpList;
				}
				else
				{
					textList = new string[i];
					Array.Copy(tmpList, 0, textList, 0, i);
				}
			}
			return textList;
		}

		/// <summary>
		/// Null-tolerant InnerText: returns null for a null node.
		/// </summary>
		private static string getTextFromElement(XmlNode node)
		{
			string retStr = null;
			if (node != null)
			{
				retStr = node.InnerText;
			}
			return retStr;
		}

		/// <summary>
		/// Parses each matching child's text case-insensitively as a Language and skips texts that
		/// do not parse. The array is trimmed to the number parsed, so OSLang en, xx, de gives [EN,
		/// DE].
		/// </summary>
		private static Language[] getLanguageFromElements(XmlNodeList nodeList, string elementName)
		{
			Language[] langList = null;
			if ((nodeList != null) && (elementName != null))
			{
				Language[] tmpList = new Language[nodeList.Count];
				int i = 0;
				foreach (XmlNode childNode in nodeList)
				{
					if (childNode.Name.Equals(elementName))
					{
						try
						{
							Language lang = (Language)Enum.Parse(Language.EN.GetType(), childNode.InnerText, true);
							tmpList[i++] = lang;
						}
						catch (ArgumentException)
						{
						}
					}
				}
				if (i == nodeList.Count)
				{
					langList = tmpList;
				}
				else
				{
					langList = new Language[i];
					for (int j = 0; j < langList.Length; j++)
					{
						langList[j] = tmpList[j];
					}
				}
			}
			return langList;
		}

        /// <summary>
        /// A "*" entry returns the static languages array immediately, discarding any languages
        /// already collected. Otherwise unparsable entries are skipped, so Lang en, xx, de gives
        /// [EN, DE]; the result is null only for a null list.
        /// </summary>
        private static Language[] getOsLanguages(XmlNodeList nodeList)
        {
            string elementName = "Lang";
            Language[] langList = null;
            if (nodeList != null)
            {
                ArrayList tmpList = new ArrayList();
                foreach (XmlNode childNode in nodeList)
                {
                    if (string.Compare(childNode.Name, elementName) == 0)
                    {
                        if (String.Compare(childNode.InnerText,"*") == 0)
                        {
                            return XmlPackageReader.languages;
                        }
                        try
                        {
                            Language lang = (Language)Enum.Parse(Language.EN.GetType(), childNode.InnerText, true);
                            tmpList.Add(lang);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                langList = tmpList.ToArray(typeof(Language)) as Language[];
            }
            return langList;
        }
		#endregion LoadGeneralTags
	}//class XmlPackageReader
}//namespace XmlPackageProcessor
