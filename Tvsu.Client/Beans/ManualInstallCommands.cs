/*
 * Holds the settings for a manual install: the command, a ManualInstallType, an extract command, a
 * user-context flag and an integer RC, all as plain get/set properties with no checks.
 */
using System;
using Telrevex.XmlPackageProcessor; 

namespace Tvsu.Beans
{
	
		/// <summary>
		/// Summary description for ManualInstallCommands.
		/// </summary>
		public class ManualInstallCommands
		{
			private string manualInstallCommand;
			private ManualInstallType type;
			/// <summary>
			/// RC stays -1 until a caller assigns another value.
			/// </summary>
			private int rc=-1;
			private bool userContext;
			private string extractCommand;


			public ManualInstallCommands()
			{
				
			}

			public string ManualInstallCommand
			{
				set{manualInstallCommand=value;}
				get{return manualInstallCommand;}
			}

			public ManualInstallType Type
			{
				set{type=value;}
				get{return type;}
			}

			public int RC
			{
				set{rc=value;}
				get{return rc;}
			}


			public bool UserContext
			{
				set{userContext=value;}
				get{return userContext;}
			}

			public string ExtractCommand
			{
				set{extractCommand=value;}
				get{return extractCommand;}
			}

	}
}
