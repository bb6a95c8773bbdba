/*
 * Holds the settings for installing one package: the RC, RCfailure and RCcancel strings with a
 * ReturnCodeType, the extract and install commands, a local path, a user-context flag, and an inf
 * file, manufacturer and device descriptors. Every member is a plain get/set property with no
 * checks.
 */
using System;
using Telrevex.XmlPackageProcessor; 
using Tvsu.Beans;

namespace Tvsu.Beans
{
	/// <summary>
	/// Summary description for InstallCommands.
	/// </summary>
	public class InstallCommands
	{
		/// <summary>
		/// Type starts as INSTALL_SUCCESSFUL, the three RC strings start empty, and the other
		/// references stay null until they are set.
		/// </summary>
		private InstallType type = InstallType.INSTALL_SUCCESSFUL; 
		private string rc="";
		private ReturnCodeType returntype;
		private string rcfailure="";
		private string rccancel="";
		private string extractCommand;
		private string localPath;
		private string installCommand;
		private bool userContext;

		private string infFile;
		private string mfg;
		private string[] deviceDesc;


		public InstallCommands()
		{
			
		}
		
		public String LocalPath
		{
			set{localPath=value;}
			get{return localPath;}
		}
		
		public ReturnCodeType ReturnType
		{
			set{returntype=value;}
			get{return returntype;}
		}


		/// <summary>
		/// The getter hands back the stored array itself, so a caller that changes its elements
		/// changes this object's descriptors.
		/// </summary>
		public string[] DeviceDescriptors
		{
			set{deviceDesc=value;}
			get{return deviceDesc;}
		}

		public string Manufacturer
		{
			set{mfg=value;}
			get{return mfg;}
		}


		public string InfFile
		{
			set{infFile=value;}
			get{return infFile;}
		}

		public String InstallCommand
		{
			set{installCommand=value;}
			get{return installCommand;}
		}


		

		public string RC
		{
			set{rc=value;}
			get{return rc;}
		}



		public string RCfailure
		{
			set{rcfailure=value;}
			get{return rcfailure;}
		}

		public string RCcancel
		{
			set{rccancel=value;}
			get{return rccancel;}
		}


		public bool UserContext
		{
			set{userContext=value;}
			get{return userContext;}
		}

		public InstallType Type
		{
			set{type=value;}
			get{return type;}
		}

		public string ExtractCommand
		{
			set{extractCommand=value;}
			get{return extractCommand;}
		}

	}
}
