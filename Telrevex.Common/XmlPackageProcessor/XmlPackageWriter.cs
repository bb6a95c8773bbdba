using System;
using System.Collections;
using System.Xml;

using Telrevex.Util.Log;
using Telrevex.Util;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// The Class XmlPackageWriter provides functions to save xmlpackage object
	/// into text stream of xmlpackage file.
	/// </summary>
	internal class XmlPackageWriter
	{
		private static PCDDescriptorVersionValue pcd;

		private static ILogger logger = new NullLogger();

		///<summary>
		/// Get the instance of ILogger
		/// </summary>
		public static ILogger Logger
		{
			//return the instance of logger
			get
			{

				return logger;
			}
			set
			{
				if (value == null)
				{
					throw new System.NullReferenceException("The logger can not be null");
				}
				logger = value;
			}
		}
		///<summary>
		/// This is a static method to save a package element to a xmlpackage file
		///</summary>
		///<param name="Package">PackageElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void Write(PackageElement package, XmlTextWriter writer)
		{
			logger.Log(Level.Fine, "Saving XML Descriptor");
			writer.WriteStartDocument();
			writePackage(package, writer);
			writer.WriteEndDocument();
			logger.Log(Level.Finer, "XML Descriptor saved");
		}

		///<summary>
		/// This is a static method to write a package element into a XmlTextWriter object
		///</summary>
		///<param name="Package">PackageElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writePackage(PackageElement package, XmlTextWriter writer)
		{
			pcd = PCDDescriptorVersionValue.Instance;
			#region write Pacakge
			if (package != null)
			{
				logger.Log(Level.Finer, "Writing Package Element");
				//if package comment can be written once
				if (package.Comment != null)
				{
					foreach (string m in package.Comment)
					{
						writer.WriteComment(m);
					}
				}
				//write package element
				writer.WriteStartElement("Package");
				writer.WriteAttributeString("name", package.Name);
				writer.WriteAttributeString("id", (package.Id).ToLower());

				if (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
				{
					writer.WriteAttributeString("priority", package.Priority);
				}

				writer.WriteAttributeString("version", package.Version);
				if (pcd.PCDDescriptorVersion != "230X" && pcd.PCDDescriptorVersion != "230x")
				{
					writer.WriteAttributeString("hide", (package.Hide).ToString());
					writer.WriteAttributeString("pcdDescriptor", "0" + pcd.PCDDescriptorVersion.ToString());
				}

				writeTitle(package.Title, writer);
				writeDetectVersion(package.DetectVersion, writer);
				writeSummary(package.Summary, writer);
				if (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
				{
					writeURL(package.Url, writer);
					writeExtrasImages(package.ExtrasImages, writer);
				}

				writeSeverity(package.Severity, writer, package.SeverityOverride);
				writeSeverityOverride(package.SeverityOverride, writer);

				#region vendor, extract cmd, etc

				if (package.Vendor.VendorValue.Trim().Length > 0)
					writeVendor(package.Vendor, writer);

				writeExtractCommand(package.ExtractCommand, writer);

				if ((package.ReleaseDate.Date).ToString().Length > 0)
					writeReleaseDate(package.ReleaseDate, writer);

				if ((package.DiskSpaceNeeded.Space).ToString().Length > 0)
				writeDiskSpaceNeeded(package.DiskSpaceNeeded, writer);

				writeReboot(package.Reboot, writer);
				writeTargetApps(package.TargetApps, writer);
				writePreload(package.Preload, writer);
				#endregion

				if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "200" || pcd.PCDDescriptorVersion == "231")
				{
					writeInstall(package.Install, writer);
					writeManualInstall(package.ManualInstall, writer);
					writeUnistall(package.Uninstall, writer);
				}
				writeDetectInstall(package.DetectInstall, writer);

				writeDependencies(package.Dependencies, writer);
				writeFiles(package.Files, writer);
				writePublishingInfo(package.PublishingInfo, writer);

				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a _Ioctl element to a xmlpackage file
		///</summary>
		///<param name="_Ioctl">_IoctlElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeIoctl(_IoctlElement ioctl, XmlTextWriter writer)
		{

			#region write Ioctl
			if (ioctl != null)
			{
				logger.Log(Level.Finer, "Writing Ioctl Element");
				// write comment
				if (ioctl.Comment != null)
				{
					foreach (string m in ioctl.Comment)
					{
						writer.WriteComment(m);
					}
				}
				// write element
				writer.WriteStartElement(ioctl.ElementName);
				foreach (DeviceElement i in ioctl.Devices)
				{
					writer.WriteStartElement("Device");
					writer.WriteAttributeString("type", EnumName.Of(i.Type));
					if (i.HasIndex)
						writer.WriteAttributeString("index", (i.Index).ToString());
					writer.WriteString(i.Parameter);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a _Title element to a xmlpackage file
		///</summary>
		///<param name="Title">TitleElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeTitle(TitleElement title, XmlTextWriter writer)
		{

			#region Write Title
			if (title != null)
			{
				logger.Log(Level.Finer, "Writing Title Element");

				// write title element
				writer.WriteStartElement(title.ElementName);
				writer.WriteAttributeString("default", (title.Default).ToString());
				foreach (DescElement i in title.Descs)
				{
					writer.WriteStartElement("Desc");
					writer.WriteAttributeString("id", i.Id.ToString());
					writer.WriteString(i.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a DetectVersion element to a xmlpackage file
		///</summary>
		///<param name="DetectVersion">DetectVersionElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeDetectVersion(DetectVersionElement detectVersion, XmlTextWriter writer)
		{

			#region write DectectVersion
			if (detectVersion != null)
			{

				if ((detectVersion.DetectFileVersion.Length != 0)
					|| (detectVersion.DetectInfVersion.Length != 0)
					|| (detectVersion.DetectRegistryVersion.Length != 0)
					|| (detectVersion.DetectServiceVersion != null && detectVersion.DetectServiceVersion.Length != 0))
				{
					logger.Log(Level.Finer, "Writing DetectVersion Element");

					writer.WriteStartElement(detectVersion.ElementName);
					writer.WriteAttributeString("type", EnumName.Of(detectVersion.Type));

					switch (detectVersion.Type)
					{
						case DetectVersionType.File:
							for (int i = 0; i < detectVersion.DetectFileVersion.Length; i++)
							{
								writer.WriteStartElement("File");
								if (detectVersion.DetectFileVersion[i].Redirect != null)
								{
									writer.WriteAttributeString("redirect", detectVersion.DetectFileVersion[i].Redirect);
								}
								writer.WriteString(detectVersion.DetectFileVersion[i].FilePath);
								writer.WriteEndElement();
							}
							break;
						case DetectVersionType.Inf:
							for (int i = 0; i < detectVersion.DetectInfVersion.Length; i++)
							{
								writer.WriteStartElement("_PnPID");
								writer.WriteCData(detectVersion.DetectInfVersion[i].PnPID);
								writer.WriteEndElement();
							}
							break;
						case DetectVersionType.Registry:
							for (int i = 0; i < detectVersion.DetectRegistryVersion.Length; i++)
							{
								writer.WriteStartElement("Registry");
								if (detectVersion.DetectRegistryVersion[i].Redirect != null)
								{
									writer.WriteAttributeString("redirect", detectVersion.DetectRegistryVersion[i].Redirect);
								}
								writer.WriteStartElement("Key");
								writer.WriteString(detectVersion.DetectRegistryVersion[i].Key);
								writer.WriteEndElement();
								writer.WriteStartElement("ValueName");
								writer.WriteString(detectVersion.DetectRegistryVersion[i].ValueName);
								writer.WriteEndElement();
								writer.WriteEndElement();
							}
							break;

						case DetectVersionType.ServiceName:
                            for (int i = 0; i < detectVersion.DetectServiceVersion.Length; i++)
							{
								writer.WriteStartElement("ServiceName");
                                writer.WriteCData(detectVersion.DetectServiceVersion[i].ServiceName);
								writer.WriteEndElement();
							}
							break;
					}

					writer.WriteEndElement();
				}
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a Summary element to to xmlpackage file
		///</summary>
		///<param name="Summary">SummaryElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeSummary(SummaryElement summary, XmlTextWriter writer)
		{

			#region write Summary
			if (summary != null)
			{
				logger.Log(Level.Finer, "Writing Summary Element");

				//write summary element
				writer.WriteStartElement(summary.ElementName);
				writer.WriteAttributeString("default", (summary.Default).ToString());
				foreach (TextElement i in summary.Descs)
				{
					writer.WriteStartElement("Desc");
					writer.WriteAttributeString("id", (i.Id).ToString());
					writer.WriteString(i.Desc);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		/// This is a static method to save a Severity element to a xmlpackage file
		///</summary>
		///<param name="severity">SeverityElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		///<param name="so">SeverityOverride object</param>
		public static void writeSeverity(SeverityElement severity, XmlTextWriter writer, SeverityOverrideElement so)
		{

			#region write Severity
			if (severity != null && (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x"))
			{
                severity.Type = SeverityType.Extra;
			}
            if (severity != null)
            {
                logger.Log(Level.Finer, "Writing Severity Element");
                writer.WriteStartElement(severity.ElementName);
                writer.WriteAttributeString("type", ((int)severity.Type).ToString());
                writer.WriteEndElement();
            }

			if (so != null)
			{
				if (severity != null)
				{
					if (severity.SeverityOverridecomment != null)
					{
						foreach (string m in severity.SeverityOverridecomment)
							writer.WriteComment(m);
					}
				}
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a SeverityOverride element to xmlpackage file
		///</summary>
		///<param name="so">SeverityOverrideElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeSeverityOverride(SeverityOverrideElement so, XmlTextWriter writer)
		{

			#region write SeverityOverride
			if (so != null)
			{
				logger.Log(Level.Finer, "Writing SeverityOverride Element");
				writer.WriteStartElement(so.ElementName);
				writer.WriteAttributeString("type", ((int)so.Type).ToString());

				writeRule(so.Rule, writer);
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a Vendor element to a xmlpackage file
		///</summary>
		///<param name="vendor">VendorElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeVendor(VendorElement vendor, XmlTextWriter writer)
		{

			#region write Vendor
			if (vendor != null)
			{
				logger.Log(Level.Finer, "Writing Vendor Element");
				writer.WriteStartElement(vendor.ElementName);
				writer.WriteString(vendor.VendorValue);
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a ExtractCommand element to a xmlpackage file
		///</summary>
		///<param name="ExtractCommand">ExtractCommandElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeExtractCommand(ExtractCommandElement ec, XmlTextWriter writer)
		{

			#region write ExtractCommand
			if (ec != null)
			{
				logger.Log(Level.Finer, "Writing ExtractCommand Element");
				writer.WriteStartElement(ec.ElementName);
				writer.WriteString(ec.Command);
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a ReleaseDate element to a xmlpackage file
		///</summary>
		///<param name="rd">ReleaseDateElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeReleaseDate(ReleaseDateElement rd, XmlTextWriter writer)
		{

			#region write ReleaseDate
			if (rd != null)
			{
				logger.Log(Level.Finer, "Writing ReleaseDate Element");
				writer.WriteStartElement(rd.ElementName);
				string date = numberToString(rd.Date.Year, 4);
				date = date + "-" + numberToString(rd.Date.Month, 2);
				date = date + "-" + numberToString(rd.Date.Day, 2);
				writer.WriteString(date);
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a DiskSpaceNeeded element to a xmlpackage file
		///</summary>
		///<param name="dsn">DiskSpaceNeededElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeDiskSpaceNeeded(DiskSpaceNeededElement dsn, XmlTextWriter writer)
		{
			#region write DiskSpaceNeeded
			if (dsn != null)
			{
				logger.Log(Level.Finer, "Writing DiskSpaceNeeded Element");
				writer.WriteStartElement(dsn.ElementName);
				writer.WriteString((dsn.Space).ToString());
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a Reboot element to a xmlpackage file
		///</summary>
		///<param name="reboot">RebootElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeReboot(RebootElement reboot, XmlTextWriter writer)
		{
			#region write Reboot
			if (reboot != null)
			{
				logger.Log(Level.Finer, "Writing Reboot Element");
				writer.WriteStartElement(reboot.ElementName);
				writer.WriteAttributeString("type", ((int)reboot.Type).ToString());
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a TargetApps element to a xmlpackage file
		///</summary>
		///<param name="ta">TargetAppsElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeTargetApps(TargetAppsElement ta, XmlTextWriter writer)
		{
			#region write TargetApps
			if (ta != null && ta.Names.Length != 0)
			{
				logger.Log(Level.Finer, "Writing TargetApps Element");
				writer.WriteStartElement(ta.ElementName);
				foreach (string i in ta.Names)
				{
					writer.WriteStartElement("Name");
					writer.WriteString(i);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a preload element to a xmlpackage file
		///</summary>
		///<param name="preload">PreloadElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writePreload(PreloadElement preload, XmlTextWriter writer)
		{

			#region write Preload
			if (preload != null)
			{
				logger.Log(Level.Finer, "Writing Preload Element");
				writer.WriteStartElement(preload.ElementName);
				writer.WriteString(preload.Comment);
				writer.WriteEndElement();
			} 
			#endregion

		}

        public static void writeExtrasImages( ExtrasImagesElement extras, XmlTextWriter writer)
        {
            if (extras != null)
            {
                logger.Log(Level.Finer, "Writing Extras Images element");
                writer.WriteStartElement(extras.ElementName);
                writer.WriteAttributeString("default", extras.Default.ToString());
                if (extras.ImageFiles != null)
                {
                    foreach (FileElement fe in extras.ImageFiles)
                    {
                        writeFile(fe, FileListType.ExtrasImage, writer);
                    }
                }
                writer.WriteEndElement();
            }
        }

        public static void writeURL(URLElement url, XmlTextWriter writer)
        {
            if (url != null)
            {
                logger.Log(Level.Finer, "Writing URL Element");
                writer.WriteStartElement(url.ElementName);
                writer.WriteAttributeString("default", url.Default.ToString());
                if (url.Descs != null)
                {
                    foreach (UrlTextElement ue in url.Descs)
                    {
                        writeURLTextElement(ue, writer);
                    }
                }
                writer.WriteEndElement();
            }
        }

        public static void writeURLTextElement(UrlTextElement url, XmlTextWriter writer)
        {
            if (url != null)
            {
                writer.WriteStartElement("Desc");
                writer.WriteAttributeString("id", url.Id.ToString());
                writer.WriteString(url.Desc);
                writer.WriteEndElement();
            }
        }

		///<summary>
		/// This is a static method to save a ManualInstall element to a xmlpackage file
		///</summary>
		///<param name="manualInstall">ManualInstallElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeManualInstall(ManualInstallElement manualInstall, XmlTextWriter writer)
		{
			#region write Manual Install
			if (manualInstall != null && manualInstall.Cmdline != null)
			{
				if (manualInstall.Cmdline.Length != 0)
				{
					logger.Log(Level.Finer, "Writing ManualInstall Element");
					writer.WriteStartElement(manualInstall.ElementName);
					writer.WriteAttributeString("type", EnumName.Of(manualInstall.Type));
					writer.WriteAttributeString("default", (manualInstall.Default).ToString());
					foreach (CmdlineElement i in manualInstall.Cmdline)
					{
						writeCmdLine(i, writer);
					}
					writer.WriteEndElement();
				}
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a Install element to a xmlpackage file
		///if the Package has at least one 'cmdline' element, install element should 
		///write it if not it should write 'INFCmd' elements
		///</summary>
		///<param name="install">InstallElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeInstall(InstallElement install, XmlTextWriter writer)
		{

			#region write Install
			if (install != null)
			{
				logger.Log(Level.Finer, "Writing Install Element");
				writer.WriteStartElement(install.ElementName);
				//write return code
				if (!string.IsNullOrEmpty(install.RCfailure))
					writer.WriteAttributeString("rcfailure", install.RCfailure);
				else if (install.RC != null)
					writer.WriteAttributeString("rc", install.RC);
				//write return code cancel.
				if ((install.RCcancel != "") && StringUtilities.ValidateReturnCode(install.RCcancel))
					writer.WriteAttributeString("rccancel", install.RCcancel);
				//write type attribut
				writer.WriteAttributeString("type", EnumName.Of(install.Type));
				//write default
				writer.WriteAttributeString("default", install.Default.ToString());
				//write CmdLine
				if (install.Cmdline != null)
					foreach (CmdlineElement i in install.Cmdline)
						writeCmdLine(i, writer);
				else if (install.INFCmd != null)
					foreach (INFCmdElement i in install.INFCmd)
						writeINFCmd(i, writer);
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a Uninstall element to a xmlpackage file
		///</summary>
		///<param name="uninstall">UninstallElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeUnistall(UninstallElement uninstall, XmlTextWriter writer)
		{
			#region write Uninstall
			if (uninstall != null)
			{
				logger.Log(Level.Finer, "Writing Uninstall Element");
				writer.WriteStartElement(uninstall.ElementName);

				if (uninstall.Cmdline != null)
				{
					if (uninstall.Cmdline.Length != 0)
					{
						writer.WriteAttributeString("rc", uninstall.RC);
						writer.WriteAttributeString("type", EnumName.Of(uninstall.Type));
						if (uninstall.Default != Language.NULLTYPE)
						{
							writer.WriteAttributeString("default", (uninstall.Default).ToString());
						}
						foreach (CmdlineElement i in uninstall.Cmdline)
						{
							writeCmdLine(i, writer);
						}
					}
				}
				else if (uninstall.PNPID != null)
				{
					if (uninstall.PNPID.Length != 0)
					{
						writer.WriteAttributeString("rc", uninstall.RC);
						writer.WriteAttributeString("type", EnumName.Of(uninstall.Type));
						foreach (string i in uninstall.PNPID)
						{
							writer.WriteStartElement("PnPID");
							writer.WriteCData(i);
							writer.WriteEndElement();
						}
					}
				}
				else if (uninstall.Command != null && uninstall.Command.Length != 0)
				{
					writer.WriteAttributeString("rc", uninstall.RC);
					writer.WriteAttributeString("type", EnumName.Of(uninstall.Type));
					foreach (string i in uninstall.Command)
						writeElementText("Command", i, writer);
				}

				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a DetectInstall element to a xmlpackage file
		///</summary>
		///<param name="dependencies">DetectInstallElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeDetectInstall(DetectInstallElement di, XmlTextWriter writer)
		{
			#region write DetectInstall
			if (di != null)
			{
				logger.Log(Level.Finer, "Writing DetectInstall Element");
				if (di.Comment != null)
				{
					foreach (string m in di.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(di.ElementName);
				writeRule(di.Rule, writer);
				writer.WriteEndElement();
			} 

			#endregion
		}

		///<summary>
		///This is a static method to save a Dependencies element to a xmlpackage file
		///</summary>
		///<param name="dependencies">DependenciesElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeDependencies(DependenciesElement dependencies, XmlTextWriter writer)
		{
			#region write Dependencies
			if (dependencies != null)
			{
				logger.Log(Level.Finer, "Writing Dependencies Element");
				if (dependencies.Comment != null)
				{
					foreach (string m in dependencies.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(dependencies.ElementName);
				writeRule(dependencies.Rule, writer);
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a Files element to a xmlpackage file
		///</summary>
		///<param name="files">FilesElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeFiles(FilesElement files, XmlTextWriter writer)
		{
			#region write Files
			if (files != null)
			{
				logger.Log(Level.Finer, "Writing Files Element");
				writer.WriteStartElement(files.ElementName);

				if (((files.Installers != null) && (files.Installers.Count > 0)) ||
					((files.Readmes != null) && (files.Readmes.Count > 0)) ||
					((files.Licenses != null) && (files.Licenses.Count > 0)) ||
					((files.Externals != null) && (files.Externals.Count > 0)))
				{
					//write Installers
					writeFileList(files.Installers, writer);
					//write Readmes
					writeFileList(files.Readmes, writer);
					//write Licenses
					writeFileList(files.Licenses, writer);
					//write Externals
					writeFileList(files.Externals, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion

		}

		///<summary>
		///This is a static method to save a PublishingInfo element to a xmlpackage file
		///</summary>
		///<param name="pi">PublishingInfoElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writePublishingInfo(PublishingInfoElement pi, XmlTextWriter writer)
		{

			#region write PublishingInfo
			if (pi != null)
			{
				logger.Log(Level.Finer, "Writing PublishingInfo Element");
				writer.WriteStartElement(pi.ElementName);

				//write MTM
				writer.WriteStartElement("MTMs");
				if (pi != null)
					writeElementsTexts("MTM", pi.MTMs, writer);
				writer.WriteEndElement();

				//write OS
				writer.WriteStartElement("OSs");
				if (pi != null)
					writeElementsTexts("OS", pi.OSs, writer);
				writer.WriteEndElement();

				//write OSLangs
				writer.WriteStartElement("OSLangs");
				if (pi != null)
					writeLanguages(pi.OSLangs, "OSLang", writer);
				writer.WriteEndElement();

				writer.WriteEndElement();
			} 
			#endregion

		}


		///<summary>
		/// This is a static method to save a AddRemoveProgram element to a xmlpackage file
		///</summary>
		///<param name="addRemovePrograms">_AddRemoveProgramsElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeAddRemovePrograms(_AddRemoveProgramsElement addRemovePrograms, XmlTextWriter writer)
		{
			#region write AddRemovePrograms
			if (addRemovePrograms != null)
			{
				if (addRemovePrograms.Comment != null)
				{
					foreach (string m in addRemovePrograms.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(addRemovePrograms.ElementName);
				writeElementsTexts("Id", addRemovePrograms.Id, writer);
				writer.WriteEndElement();
			} 

			#endregion
		}
		///<summary>
		/// This is a static method to save a bios element to a xmlpackage file
		///</summary>
		///<param name="bios">_BiosElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeBios(_BiosElement bios, XmlTextWriter writer)
		{
			#region write Bios
			if (bios != null)
			{
				if (bios.Comment != null)
				{
					foreach (string m in bios.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(bios.ElementName);
				if (bios.Level != null)
					writeElementsTexts("Level", bios.Level, writer);
				writer.WriteEndElement();

			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a BiosDate element to a xmlpackage file
		///</summary>
		///<param name="biosDate">_BiosDateElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeBiosDate(_BiosDateElement biosDate, XmlTextWriter writer)
		{
			#region write Bios Data
			if (biosDate != null)
			{
				if (biosDate.Comment != null)
				{
					foreach (string m in biosDate.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(biosDate.ElementName);
				if (biosDate.Date != null)
				{
					foreach (DateTime i in biosDate.Date)
					{
						writer.WriteStartElement("Date");
						writer.WriteString(i.ToString("yyyy-MM-dd"));
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();

			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a Coreq element to a xmlpackage file
		///</summary>
		///<param name="coreq">_CoreqElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeCoreq(_CoreqElement coreq, XmlTextWriter writer)
		{
			#region write Coreq
			if (coreq != null)
			{
				if (coreq.Comment != null)
				{
					foreach (string m in coreq.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(coreq.ElementName);
				writer.WriteAttributeString("name", coreq.Name);
				if (coreq.Level != null)
				{
					writeElementText("Level", coreq.Level, writer);
				}
				else if (coreq.Version != null)
				{
					writeElementText("Version", coreq.Version, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a Driver element to a xmlpackage file
		///</summary>
		///<param name="driver">_DriverElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeDriver(_DriverElement driver, XmlTextWriter writer)
		{
			#region write Driver
			if (driver != null)
			{
				if (driver.Comment != null)
				{
					foreach (string m in driver.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(driver.ElementName);
				if (driver.ServiceName != null)
				{
					writeElementText("ServiceName", driver.ServiceName, writer);
				}
				else if (driver.File != null)
				{
					writeElementText("File", driver.File, writer);
				}
				if (driver.HasDate)
				{
					writeElementText("Date", driver.Date.ToString("yyyy-MM-dd"), writer);
				}
				if (driver.Level != null)
				{
					writeElementText("Level", driver.Level, writer);
				}
				else if (driver.Version != null)
				{
					writeElementText("Version", driver.Version, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a EmbeddedControllerVersion element to a xmlpackage file
		///</summary>
		///<param name="ecv">_EmbeddedControllerVersionElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeEmbeddedControllerVersion(_EmbeddedControllerVersionElement ecv, XmlTextWriter writer)
		{
			#region write Embedded Control Version
			if (ecv != null)
			{
				if (ecv.Comment != null)
				{
					foreach (string m in ecv.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(ecv.ElementName);
				if (ecv.Level != null)
				{
					writeElementsTexts("Level", ecv.Level, writer);
				}
				if (ecv.Version != null)
				{
					writeElementsTexts("Version", ecv.Version, writer);
				}

				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a Firmware element to a xmlpackage file
		///</summary>
		///<param name="fme">_FirmwareElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeFirmware(_FirmwareElement fme, XmlTextWriter writer)
		{
			#region write Firmware
			if (fme != null)
			{
				if (fme.Comment != null)
				{
					foreach (string m in fme.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(fme.ElementName);
				if (fme.Version != null)
				{
					writeElementText("Version", fme.Version, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a WindowsBuildVresion element to a xmlpackage file
		///</summary>
		///<param name="wb">_WindowsBuildVersionElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeWindowsBuildVersion(_WindowsBuildVersionElement wb, XmlTextWriter writer)
		{
			#region write Windows Build Version
			if (wb != null)
			{
				if (wb.Comment != null)
				{
					foreach (string m in wb.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(wb.ElementName);
				if (wb.Level != null)
				{
					writeElementsTexts("Level", wb.Level, writer);
				}
				if (wb.Version != null)
				{
					writeElementsTexts("Version", wb.Version, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion
		}
		
		///<summary>
		/// This is a static method to save a ExternalDetection element to a xmlpackage file
		///</summary>
		///<param name="externalDetection">_ExternalDetectionElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeExternalDetection(_ExternalDetectionElement externalDetection, XmlTextWriter writer)
		{
			#region write External Detection
			if (externalDetection != null)
			{
				if (externalDetection.Comment != null)
				{
					foreach (string m in externalDetection.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(externalDetection.ElementName);
				writer.WriteAttributeString("rc", externalDetection.RC);
				writer.WriteString(externalDetection.Value);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a FileDate element to a xmlpackage file
		///</summary>
		///<param name="fileDate">_FileDateElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeFileDate(_FileDateElement fileDate, XmlTextWriter writer)
		{
			#region write FileDate
			if (fileDate != null)
			{

				if (fileDate.Comment != null)
				{
					foreach (string m in fileDate.Comment)
					{
						writer.WriteComment(m);
					}
				}
				DateTime[] d = fileDate.Date;
				short[] z = fileDate.TimeZone;
				writer.WriteStartElement(fileDate.ElementName);
				writeElementText("File", fileDate.File, writer);
				writer.WriteStartElement("Date");
				if (StringUtilities.Compare(fileDate.OperatorDT, "BT", true))
				{
					//this is 'BT' operator, write 2 datetime
					string s = "";
					if (z[0] >= -12 && z[0] <= 13)
						s = s + z[0];
					else
						s = s + (0);
					s = s + ", ";
					if (z[1] >= -12 && z[1] <= 13)
						s = s + z[1];
					else
						s = s + (0);
					writer.WriteAttributeString("TimeZone", s);
					writer.WriteString(getDateString(d[0]) + ", " + getDateString(d[1]));
				}
				else
				{
					if (z[0] >= -12 && z[0] <= 13)
						writer.WriteAttributeString("TimeZone", (z[0]).ToString());
					else
						writer.WriteAttributeString("TimeZone", (0).ToString());
					writer.WriteString(getDateString(d[0]));
				}
				writer.WriteEndElement();

				if (fileDate.OperatorDT != null)
					writeElementText("Operator", fileDate.OperatorDT, writer);

				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a FileVersion element to a xmlpackage file
		///</summary>
		///<param name="fileVersion">_FileVersionElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeFileVersion(_FileVersionElement fileVersion, XmlTextWriter writer)
		{
			#region write FileVersion
			if (fileVersion != null)
			{
				if (fileVersion.Comment != null)
				{
					foreach (string m in fileVersion.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(fileVersion.ElementName);
				writeElementText("File", fileVersion.File, writer);
				if (fileVersion.Level != null)
				{
					writeElementText("Level", fileVersion.Level, writer);
				}
				else if (fileVersion.Version != null)
				{
					writeElementText("Version", fileVersion.Version, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion
		}

		///<summary>
		/// This is a static method to save a FileExists element to a xmlpackage file
		///</summary>
		///<param name="fileExists">_FileExistsElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeFileExists(_FileExistsElement fileExists, XmlTextWriter writer)
		{
			#region write FileExists
			if (fileExists != null)
			{
				if (fileExists.Comment != null)
				{
					foreach (string m in fileExists.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(fileExists.ElementName);
				writer.WriteString(fileExists.File);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a FreeSpace element to a xmlpackage file
		///</summary>
		///<param name="freeSpace">_FreeSpaceElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeFreeSpace(_FreeSpaceElement freeSpace, XmlTextWriter writer)
		{
			#region write FreeSpace
			if (freeSpace != null)
			{
				if (freeSpace.Comment != null)
				{
					foreach (string m in freeSpace.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(freeSpace.ElementName);
				if (freeSpace.DiskSpace != null)
				{
					writeElementText("Space", freeSpace.DiskSpace, writer);
				}

				writeElementText("Operator", freeSpace.OperatorFS, writer);
				writer.WriteEndElement();
			} 
			#endregion

		}
		///<summary>
		/// This is a static method to save a HDD element to a xmlpackage file
		///</summary>
		///<param name="hDD">_HDDElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeHDD(_HDDElement hDD, XmlTextWriter writer)
		{
			#region write HDD
			if (hDD != null)
			{
				if (hDD.Comment != null)
				{
					foreach (string m in hDD.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(hDD.ElementName);
				writeElementText("Model", hDD.Model, writer);
				if (hDD.Level != null)
				{
					writeElementText("Level", hDD.Level, writer);
				}
				else if (hDD.Version != null)
				{
					writeElementText("Version", hDD.Version, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion
		}

		///<summary>
		/// This is a static method to save a MemDetect element to a xmlpackage file
		///</summary>
		///<param name="memDetect">_MemDetectElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeMemDetect(_MemDetectElement memDetect, XmlTextWriter writer)
		{
			#region write Memory Delection
			if (memDetect != null)
			{
				if (memDetect.Comment != null)
				{
					foreach (string m in memDetect.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(memDetect.ElementName);
				if (memDetect.Memory != null)
				{
					writeElementText("Size", memDetect.Memory, writer);
				}
				writeElementText("Operator", memDetect.OperatorMD, writer);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a OpticalDriveDetection element to a xmlpackage file
		///</summary>
		///<param name="odd">_OpticalDriveDetectionElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeOpticalDriveDetection(_OpticalDriveDetectionElement odd, XmlTextWriter writer)
		{
			#region write Optical Drive Detection
			if (odd != null)
			{
				if (odd.Comment != null)
				{
					foreach (string m in odd.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(odd.ElementName);
				if (odd.DriveType != null)
				{
					writeElementsTexts("Type", odd.DriveType, writer);
				}
				if (odd.DeviceName != null)
				{
					writeElementsTexts("DeviceName", odd.DeviceName, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a CPUAddressWidth element to a xmlpackage file
		///</summary>
		///<param name="cpuArchitecture">_CPUAddressWidthElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeCPUAddressWidth(_CPUElement cpuArchitecture, XmlTextWriter writer)
		{
			#region write CPUAddress Width
			if (cpuArchitecture != null)
			{
				if (cpuArchitecture.Comment != null)
				{
					foreach (string m in cpuArchitecture.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(cpuArchitecture.ElementName);
				writeElementsTexts("AddressWidth", cpuArchitecture.CPUTypes, writer);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a OS element to a xmlpackage file
		///</summary>
		///<param name="oS">_OSElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeOS(_OSElement oS, XmlTextWriter writer)
		{
			#region write OS
			if (oS != null)
			{
				if (oS.Comment != null)
				{
					foreach (string m in oS.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(oS.ElementName);
				writeElementsTexts("OS", oS.OsNames, writer);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a OSLang element to a xmlpackage file
		///</summary>
		///<param name="oSLang">_OSLangElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeOSLang(_OSLangElement oSLang, XmlTextWriter writer)
		{
			#region write OSLang
			if (oSLang != null)
			{
				if (oSLang.Comment != null)
				{
					foreach (string m in oSLang.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(oSLang.ElementName);
				foreach (Language i in oSLang.Langs)
					writeElementText("Lang", i.ToString(), writer);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a OSNLang element to a xmlpackage file
		///</summary>
		///<param name="oSNLang">_OSNLangElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeOSNLang(_OSNLangElement oSNLang, XmlTextWriter writer)
		{
			#region write OSNLang
			if (oSNLang != null)
			{
				if (oSNLang.Comment != null)
				{
					foreach (string m in oSNLang.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(oSNLang.ElementName);
				foreach (string i in oSNLang.Langs)
					writeElementText("Lang", i.ToString(), writer);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a PnPID element to a xmlpackage file
		///</summary>
		///<param name="pnPID">_PnPIDElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writePnPID(_PnPIDElement pnPID, XmlTextWriter writer)
		{
			#region write PnPID
			if (pnPID != null)
			{
				if (pnPID.Comment != null)
				{
					foreach (string m in pnPID.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(pnPID.ElementName);
				writer.WriteCData(pnPID.PnPId);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a RegistryKey element to a xmlpackage file
		///</summary>
		///<param name="registryKey">_RegistryKeyElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeRegistryKey(_RegistryKeyElement registryKey, XmlTextWriter writer)
		{
			#region write RegistryKey
			if (registryKey != null)
			{
				if (registryKey.Comment != null)
				{
					foreach (string m in registryKey.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(registryKey.ElementName);
				writeElementsTexts("Key", registryKey.Key, writer);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a RegistryKeyValue element to a xmlpackage file
		///</summary>
		///<param name="registryKeyValue">_RegistryKeyValueElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeRegistryKeyValue(_RegistryKeyValueElement registryKeyValue, XmlTextWriter writer)
		{
			#region write RegistryKeyValue
			if (registryKeyValue != null)
			{
				if (registryKeyValue.Comment != null)
				{
					foreach (string m in registryKeyValue.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(registryKeyValue.ElementName);
				writer.WriteAttributeString("type", (registryKeyValue.Type).ToString());
				writeElementText("Key", registryKeyValue.Key, writer);
				writeElementText("KeyName", registryKeyValue.KeyName, writer);

				if (registryKeyValue.KeyValue != null)
				{
					writeElementText("KeyValue", registryKeyValue.KeyValue, writer);
				}
				else if (registryKeyValue.Level != null)
				{
					writeElementText("Level", registryKeyValue.Level, writer);
				}
				else if (registryKeyValue.Version != null)
				{
					writeElementText("Version", registryKeyValue.Version, writer);
				}
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a SupportedSystems element to a xmlpackage file
		///</summary>
		///<param name="supportedSystems">_SupportedSystemsElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeSupportedSystems(_SupportedSystemsElement supportedSystems, XmlTextWriter writer)
		{
			#region write Supported System
			if (supportedSystems != null)
			{
				if (supportedSystems.Comment != null)
				{
					foreach (string m in supportedSystems.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(supportedSystems.ElementName);
				writeElementsTexts("System", supportedSystems.System, writer);
				writer.WriteEndElement();
			} 
			#endregion
		}
		///<summary>
		/// This is a static method to save a SystemVendor element to a xmlpackage file
		///</summary>
		///<param name="systemVendor">_SystemVendorElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeSystemVendor(_SystemVendorElement systemVendor, XmlTextWriter writer)
		{
			#region write System Vendor
			if (systemVendor != null)
			{
				if (systemVendor.Comment != null)
				{
					foreach (string m in systemVendor.Comment)
					{
						writer.WriteComment(m);
					}
				}
				writer.WriteStartElement(systemVendor.ElementName);
				writeElementsTexts("Name", systemVendor.Name, writer);
				writer.WriteEndElement();
			} 
			#endregion
		}
		#region auxiliary methods

		///<summary>
		/// This is a static method to save a file list to a xmlpackage file
		///</summary>
		///<param name="list">FileList object</param>
		///<param name="writer">a TextElementWriter object</param>
		private static void writeFileList(FileList list, XmlTextWriter writer)
		{
			if (list != null && list.Count > 0)
			{
				writer.WriteStartElement(EnumName.Of(list.Type));
				if (list.Type == FileListType.License || list.Type == FileListType.Readme)
				{
					writer.WriteAttributeString("default", list.Default.ToString());
				}
				foreach (FileElement m in list)
				{
					writeFile(m, list.Type, writer);
				}
				writer.WriteEndElement();
			}
		}
		///<summary>
		///This is a static method to save a file element to a xmlpackage file.
		///There are 4 four different file list, Installer, Reame, License, and 
		///External file lists. Every file describ in attribute must be diffrent
		///between 3 kind of file lists.
		///</summary>
		///<param name="file">FileElement object</param>
		///<param name="listType">type of external list</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeFile(FileElement file, FileListType listType, XmlTextWriter writer)
		{
			if (file != null)
			{
				writer.WriteStartElement(file.ElementName);

				//extra-image file should have an extra attribute 'id'
				if (listType == FileListType.License || listType == FileListType.Readme || listType == FileListType.ExtrasImage)
					writer.WriteAttributeString("id", (file.Id).ToString());
				writer.WriteStartElement("Name");
				writer.WriteString((file.Name).ToLower());
				writer.WriteEndElement();

				//set default vaule of isExist, bugID 2010
				if (listType == FileListType.Installer || listType == FileListType.External || listType == FileListType.ExtrasImage)
				{
					file.IsExist = RMLicenseCRCSizeType.Exist;
				}

				//new write method using isExist
				switch (file.IsExist)
				{
						//make CRC first
					case RMLicenseCRCSizeType.CRCExist:
						writer.WriteStartElement("CRC");
						writer.WriteString(file.CRC);
						writer.WriteEndElement();
						break;
					case RMLicenseCRCSizeType.SizeExist:
						writer.WriteStartElement("Size");
						if ((file.Size) == -1)
						{
							//size is unknown, write an empty element
							writer.WriteEndElement();
						}
						else
						{
							//exists and correct
							writer.WriteString((file.Size).ToString());
							writer.WriteEndElement();
						}
						break;
					case RMLicenseCRCSizeType.Exist:
						writer.WriteStartElement("CRC");
						writer.WriteString(file.CRC);
						writer.WriteEndElement();
						writer.WriteStartElement("Size");
						if ((file.Size) == -1)
						{
							//size is unknown, write an empty element
							writer.WriteEndElement();
						}
						else
						{
							//exists and correct
							writer.WriteString((file.Size).ToString());
							writer.WriteEndElement();
						}
						break;
				}
				writer.WriteEndElement();
			}
		}
		///<summary>
		/// This is a static method to save cmd line element to a xmlpackage file
		///</summary>
		/// <param name="cmd">CmdlineElement object</param>
		/// <param name="writer">a TextElementWriter object</param>
		public static void writeCmdLine(CmdlineElement cmd, XmlTextWriter writer)
		{
			if (cmd != null)
			{
				writer.WriteStartElement("Cmdline");
				writer.WriteAttributeString("id", (cmd.Id).ToString());
				if (cmd.UserContext)
					writer.WriteAttributeString("context", "user");
				writer.WriteString(cmd.Commad);
				writer.WriteEndElement();
			}
		}
		///<summary>
		/// This is a static method to save a INFCmd element to a xmlpackage file
		///</summary>
		///<param name="inf">INFCmdElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeINFCmd(INFCmdElement inf, XmlTextWriter writer)
		{
			if (inf != null)
			{
				writer.WriteStartElement("INFCmd");
				writer.WriteAttributeString("id", (inf.Id).ToString());
				writeElementText("INFfile", inf.INFfile, writer);
				writeElementText("Mfg", inf.MFG, writer);
				writeElementsTexts("DeviceDesc", inf.DeviceDesc, writer);
				writer.WriteEndElement();
			}
		}
		/// <summary>
		/// set static value used by scanWow64
		/// </summary>
		private static void setValue()
		{
			canChange = true;
			hasOr = false;
			hasCpu = false;
			hasOther = false;
			hasFileExists = false;
		}

		/// <summary>
		/// find out the element which will cause crash on x64 OS if can't change automatically,
		/// and determine the rule method can be changed or not.
		/// </summary>
		/// <param name="rule"></param>
		private static void scanWow64(IRule rule)
		{
			if (rule != null)
			{
				if (rule.RuleType == RuleType.Multiple && ((ILogicalEnclosure)rule).Rules != null)
				{
					//Or element
					if (rule as OrElement != null && hasCpu && hasOr)
					{
						//set hasFileExists
						for (int i = 0; i < ((ILogicalEnclosure)rule).Rules.Count; i++)
						{
							if (((ILogicalEnclosure)rule).Rules[i].ElementName == "_FileExists")
							{
								hasFileExists = true;
							}
						}

						if (hasCpu && hasOr && hasFileExists)											//enclosured by bracket and start with _FileExists
						{
							canChange = false;
						}
						else																			//enclosured by bracket but start not with _FileExists
						{
							canChange = true;
						}
					}

					//And element
					if (rule as AndElement != null)
					{
						setValue();
						//set hasCpu, hasOr
						for (int i = 0; i < ((ILogicalEnclosure)rule).Rules.Count; i++)
						{
							IRule ri = ((ILogicalEnclosure)rule).Rules[i];

							switch (ri.ElementName)
							{
								case "Or":																//found Or
									hasOr = true;
									break;
								case "_ExternalDetection":
									hasOther = true;
									break;
								case "_Driver":
									hasOther = true;
									break;
								case "_FileDate":
									hasOther = true;
									break;
								case "_FileVersion":
									hasOther = true;
									break;
								case "_RegistryKey":
									hasOther = true;
									break;
								case "_RegistryKeyValue":
									hasOther = true;
									break;
								case "_CPUAddressWidth":
									if (((_CPUElement)ri).CPUTypes.Length == 1 && ((_CPUElement)ri).CPUTypes[0] == "64")
									{
										hasCpu = true;
									}
									else
									{
										hasCpu = false;
									}
									break;
								
								default:
									break;
							}


						}

						if (hasCpu && hasOther && (!hasOr))//'64 bit OS' and other rules,which should be changed
						{
							canChange = false;
						}
						else
						{
							canChange = true;
						}
					}


					//recursion
					foreach (IRule ri in ((ILogicalEnclosure)rule).Rules)
					{
						scanWow64(ri);
					}
				}
				else
				{
					changeMethod(rule, canChange);
				}

			}
		}

		private static bool canChange = false;																//flag if elements can be changed
		private static bool hasOr = false;
		private static bool hasCpu = false;
		private static bool hasOther = false;	   
		private static bool hasFileExists = false;	 

		///<summary>
		/// For running packages on both x86 and x64 OS, should use new methods to detected.
		/// redirect function will be called here in order to make C# side processing.
		/// If program files detect as wrong dir on x64OS, system will redirect it
		/// automatically no matter what the PCD version is
		/// </summary>
		/// <param name="rule"></param>
		private static void changeMethod(IRule rule, bool canChange)
		{
			if (canChange)
			{
				switch (rule.ElementName)
				{
					case "_Driver":
						string s_d = ((_DriverElement)rule).File;
						s_d = Wow6432.driverRedirection(s_d);
						((_DriverElement)rule).File = Wow6432.programRedirection(s_d);
						break;
					case "_ExternalDetection":
						string s_ed = ((_ExternalDetectionElement)rule).Value;
						s_ed = Wow6432.driverRedirection(s_ed);
						((_ExternalDetectionElement)rule).Value = Wow6432.programRedirection(s_ed);
						break;
					case "_FileDate":
						string s_fd = ((_FileDateElement)rule).File;
						s_fd = Wow6432.driverRedirection(s_fd);
						((_FileDateElement)rule).File = Wow6432.programRedirection(s_fd);
						break;
					case "_FileVersion":
						string s_fversion = ((_FileVersionElement)rule).File;
						s_fversion = Wow6432.driverRedirection(s_fversion);
						((_FileVersionElement)rule).File = Wow6432.programRedirection(s_fversion);
						break;

					case "_FileExists":
						string s_fe = ((_FileExistsElement) rule).File;
						s_fe = Wow6432.driverRedirection(s_fe);
						((_FileExistsElement) rule).File = Wow6432.programRedirection(s_fe);
						break;

					case "_RegistryKey":
						string[] s_rk = ((_RegistryKeyElement) rule).Key;
						ArrayList arr = new ArrayList();

						// Code to convert item to array
						for (int i = 0; i < (s_rk.Length); i++)
						{
							
							arr.Add((Wow6432.registryRedirection(s_rk[i])));

						}

						((_RegistryKeyElement)rule).Key = (string[]) arr.ToArray(typeof (String));	
						break;
					case "_RegistryKeyValue":
						string s_rkv = ((_RegistryKeyValueElement)rule).Key;
						((_RegistryKeyValueElement)rule).Key = Wow6432.registryRedirection(s_rkv);
						break;

					default:
						break;
				}
			}
		}

		///<summary>
		/// This is a static method to write a key-value list element to xmlpackage file,
		///how to write every item of list to xmlpackage file depands on the element's name 
		///passed.
		///</summary>
		///<param name="elementName">name of element to write</param>
		///<param name="texts">the string to write into stream</param>
		///<param name="writer">a TextElementWriter object</param>
		private static void writeElementsTexts(string elementName, string[] texts, XmlTextWriter writer)
		{
			if (texts != null && elementName != null)
			{
				foreach (string i in texts)
					writeElementText(elementName, i, writer);
			}
		}
		///<summary>
		/// This is a static method to write a key-value element to xmlpackage file,
		///key is elementName paremeter, value is string text paremeter.
		///</summary>
		///<param name="elementName">name of element to write</param>
		///<param name="text">the string to write into stream</param>
		///<param name="writer">a TextElementWriter object</param>
		private static void writeElementText(string elementName, string text, XmlTextWriter writer)
		{
			writer.WriteStartElement(elementName);
			writer.WriteString(text);
			writer.WriteEndElement();
		}
		///<summary>
		/// This is a static method to save a Language element to xmlpackage file
		/// Write Language element
		///</summary>
		///<param name="langs">Language objects array</param>
		///<param name="elementName">name of element to write</param>
		///<param name="writer">a TextElementWriter object</param>
		private static void writeLanguages(Language[] langs, string elementName, XmlTextWriter writer)
		{
			if (langs != null && elementName != null)
			{
				foreach (Language i in langs)
				{
					writer.WriteStartElement(elementName);
					writer.WriteString(i.ToString());
					writer.WriteEndElement();
				}
			}
		}
		///<summary>
		/// This is a static method to save a number with a certain length to xmlpackage file,
		///it will convert the number to string consist of '0' and number.
		///eg. numberToString(2008, 8) will output '00002008'
		///</summary>
		///<param name="n">number to write</param>
		///<param name="length">length of number string</param>
		private static string numberToString(int n, int length)
		{
			string s = n.ToString();
			for (; s.Length < length; s = "0" + s) ;
			return s;
		}
		///<summary>
		/// This is a static method to save a Date object to xmlpackage file with
		/// 'yyyy-M-d' format
		///</summary>
		/// <param name="date">Date object</param>
		private static string getDateString(DateTime date)
		{
			return date.Year + "-" + date.Month + "-" + date.Day;
		}
		#endregion

		#region write rule

		///<summary>
		/// This is a static method to save a flat rule(bottom rule which can not has
		/// child rule) element to a xmlpackage file. Flat Element include the subelement
		///of _Rule_Element except logcial element such as And Or Not.
		///</summary>
		///<param name="rule">IRule object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeMethod(IRule rule, XmlTextWriter writer)
		{
			switch (rule.ElementName)
			{
				case "_AddRemovePrograms":
					writeAddRemovePrograms((_AddRemoveProgramsElement)rule, writer);
					break;
				case "_Bios":
					writeBios((_BiosElement)rule, writer);
					break;
				case "_BiosDate":
					writeBiosDate((_BiosDateElement)rule, writer);
					break;
				case "_Coreq":
					writeCoreq((_CoreqElement)rule, writer);
					break;
				case "_Driver":
					writeDriver((_DriverElement)rule, writer);
					break;
				case "_EmbeddedControllerVersion":
					writeEmbeddedControllerVersion((_EmbeddedControllerVersionElement)rule, writer);
					break;
				case "_Firmware":
					writeFirmware((_FirmwareElement)rule, writer);
					break;
				case "_WindowsBuildVersion":
					writeWindowsBuildVersion((_WindowsBuildVersionElement)rule, writer);
					break;
				case "_ExternalDetection":
					writeExternalDetection((_ExternalDetectionElement)rule, writer);
					break;
				case "_FileDate":
					writeFileDate((_FileDateElement)rule, writer);
					break;
				case "_FileVersion":
					writeFileVersion((_FileVersionElement)rule, writer);
					break;
				case "_FileExists":
					writeFileExists((_FileExistsElement)rule, writer);
					break;
				case "_FreeSpace":
					writeFreeSpace((_FreeSpaceElement)rule, writer);
					break;
				case "_HDD":
					writeHDD((_HDDElement)rule, writer);
					break;
				case "_Ioctl":
					writeIoctl((_IoctlElement)rule, writer);
					break;
				case "_MemDetect":
					writeMemDetect((_MemDetectElement)rule, writer);
					break;
				case "_OpticalDriveDetection":
					writeOpticalDriveDetection((_OpticalDriveDetectionElement)rule, writer);
					break;
				case "_OS":
					writeOS((_OSElement)rule, writer);
					break;
				case "_OSLang":
					writeOSLang((_OSLangElement)rule, writer);
					break;
				case "_OSNLang":
					writeOSNLang((_OSNLangElement)rule, writer);
					break;
				case "_PnPID":
					writePnPID((_PnPIDElement)rule, writer);
					break;
				case "_RegistryKey":
					writeRegistryKey((_RegistryKeyElement)rule, writer);
					break;
				case "_RegistryKeyValue":
					writeRegistryKeyValue((_RegistryKeyValueElement)rule, writer);
					break;
				case "_SupportedSystems":
					writeSupportedSystems((_SupportedSystemsElement)rule, writer);
					break;
				case "_CPUAddressWidth":
					writeCPUAddressWidth((_CPUElement)rule, writer);
					break;
				case "_SystemVendor":
					writeSystemVendor((_SystemVendorElement)rule, writer);
					break;
			}
		}
		///<summary>
		///This is a static method to save a compound rule(rule which has child rule) element
		///to a xmlpackage file. The compound rule is method which extend _Rule_Element, I name
		///it compound rule because this element has child rules which include other compound 
		///rule or flat rule.
		///</summary>
		///<param name="rule">IRule object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeRule(IRule rule, XmlTextWriter writer)
		{
			if (rule != null)
			{

				if (rule.RuleType == RuleType.Multiple && ((ILogicalEnclosure)rule).Rules != null)
				{
					writeLogicalComment(rule, writer);
					writer.WriteStartElement(rule.ElementName);
					foreach (IRule i in ((ILogicalEnclosure)rule).Rules)
					{
						writeRule(i, writer);
					}
					writer.WriteEndElement();
					return;
				}
				else
				{
					writeMethod(rule, writer);
				}
			}
		}


		///<summary>
		///This is a static method to save logical comments of Or and Not element to
		///a xmlpackage file.
		///</summary>
		///<param name="rule">IRule object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeLogicalComment(IRule rule, XmlTextWriter writer)
		{
			#region logic comments
			switch (rule.ElementName)
			{
				case "And":
					writeAnd((AndElement)rule, writer);
					break;
				case "Or":
					writeOr((OrElement)rule, writer);
					break;
				case "Not":
					writeNot((NotElement)rule, writer);
					break;
				default:
					break;
			} 
			#endregion
		}
		///<summary>
		///This is a static method to save comments of And element to a xmlpackage file
		///</summary>
		///<param name="and">AndElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeAnd(AndElement and, XmlTextWriter writer)
		{
			#region write And Comment
			if (and != null && and.Comment != null)
			{
				foreach (string m in and.Comment)
				{
					writer.WriteComment(m);
				}
			} 
			#endregion
		}
		///<summary>
		///This is a static method to save comments of Or element to a xmlpackage file
		///as well as SupportedSystenms element(My name '_SupportSystems_')
		///Because, the _SupportedSystem element can be changed to Or + _SystemVendor + _SupportedSystems
		///and the logical comment whould write in Or element.
		///</summary>
		///<param name="or">OrElement object</param>
		///<param name="writer">a TextElementWriter object</param>
		public static void writeOr(OrElement or, XmlTextWriter writer)
		{
			#region write Or Comment
			if (or != null)
			{
				foreach (IRule rule in or.Rules)
				{
					//write _SystemVendor-Or-_SupportedSystems as well as _PnPID-Or-_PnPID comment.
					if (hasGroup(rule))
					{
						if (rule.ElementName == "_FileExists")
						{
							_FileExistsElement e = (_FileExistsElement)rule;
							if (e.OrComment != null)
							{
								foreach (string m in e.OrComment)
								{
									writer.WriteComment(m);
								}
								break;
							}
						}
						else
						{
							_PnPIDElement e = (_PnPIDElement)rule;
							if (e.OrComment != null)
							{
								foreach (string m in e.OrComment)
								{
									writer.WriteComment(m);
								}
								break;
							}
						}
					}
				}
				if (or.Comment != null)
				{
					foreach (string m in or.Comment)
					{
						writer.WriteComment(m);
					}
				}
			} 
			#endregion
		}
		///<summary>Check whether rule has detect orComment or not.</summary>
		///<param name="rule">_Rule_Element object</param>
		public static bool hasGroup(IRule rule)
		{
			if (rule as _PnPIDElement != null)
			{
				return true;
			}
			if (rule as _FileExistsElement != null)
			{
				return true;
			}
			return false;
		}
		///<summary>This is a static method to save comments of Not element to
		///a xmlpackage file</summary>
		///<param name="not">NotElement object</param>
		///<param name="writer">TextElementWriter object</param>
		public static void writeNot(NotElement not, XmlTextWriter writer)
		{
			#region write Not Comment
			if (not != null && not.Comment != null)
			{
				foreach (string m in not.Comment)
				{
					writer.WriteComment(m);
				}
			} 
			#endregion
		}
		#endregion

		#region write Element
		///<summary>
		///This is a static method to write a <em>IElement</em> object to xmlpackage file
		///</summary>
		///<param name="element">IElement object</param>
		///<param name="writer">TextElementWriter object</param>
		public static void writeElement(IElement element, XmlTextWriter writer)
		{
			#region write Element

			if (element != null && element as IRule != null)
			{
				writeRule(element as IRule, writer);
			}
			else if (element != null)
			{
				switch (element.ElementName)
				{
					case "Package":
						writePackage(element as PackageElement, writer);
						break;
					case "Title":
						writeTitle(element as TitleElement, writer);
						break;
					case "Summary":
						writeSummary(element as SummaryElement, writer);
						break;
					case "Severity":
						writeSeverity(element as SeverityElement, writer, element as SeverityOverrideElement);
						break;
					case "SeverityOverride":
						writeSeverityOverride(element as SeverityOverrideElement, writer);
						break;
					case "Vendor":
						writeVendor(element as VendorElement, writer);
						break;
					case "ExtractCommand":
						writeExtractCommand(element as ExtractCommandElement, writer);
						break;
					case "ReleaseDate":
						writeReleaseDate(element as ReleaseDateElement, writer);
						break;
					case "DiskSpaceNeeded":
						writeDiskSpaceNeeded(element as DiskSpaceNeededElement, writer);
						break;
					case "Reboot":
						writeReboot(element as RebootElement, writer);
						break;
					case "TargetApps":
						writeTargetApps(element as TargetAppsElement, writer);
						break;
					case "Preload":
						writePreload(element as PreloadElement, writer);
						break;
					case "Install":
						writeInstall(element as InstallElement, writer);
						break;
					case "Unistall":
						writeUnistall(element as UninstallElement, writer);
						break;
					case "DetectInstall":
						writeDetectInstall(element as DetectInstallElement, writer);
						break;
					case "Dependencies":
						writeDependencies(element as DependenciesElement, writer);
						break;
					case "Files":
						writeFiles(element as FilesElement, writer);
						break;
					case "PublishingInfo":
						writePublishingInfo(element as PublishingInfoElement, writer);
						break;
					case "CmdLine":
						writeCmdLine(element as CmdlineElement, writer);
						break;
					case "INFCmd":
						writeINFCmd(element as INFCmdElement, writer);
						break;
					default:
						break;
				}
			} 
			#endregion
		} 
		#endregion
	}
}
