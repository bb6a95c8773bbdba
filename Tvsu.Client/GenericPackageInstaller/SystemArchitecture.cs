/*
 * Reads the machine's processor architecture code by calling GetSystemInfo and returning the
 * architecture field from its processor-info union.
 */
namespace Tvsu.GenericPackageInstaller
{
	using System.Runtime.InteropServices;

	using Tvsu.Util;

	public class SystemArchitecture
	{
		/// <summary>
		/// Explicit offsets make this a union: dwOemId overlaps the 16-bit architecture field at
		/// offset 0 and the reserved word at offset 2.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct _PROCESSOR_INFO_UNION
		{
			[FieldOffset(0)]
			internal uint dwOemId;
			[FieldOffset(0)]
			internal ushort wProcessorArchitecture;
			[FieldOffset(2)]
			internal ushort wReserved;
		}
	
		public struct SYSTEM_INFO
		{
			internal _PROCESSOR_INFO_UNION uProcessorInfo;

			public uint dwPageSize;
			public System.UIntPtr lpMinimumApplicationAddress;
			public System.UIntPtr lpMaximumApplicationAddress;
			public System.UIntPtr dwActiveProcessorMask;
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public uint dwProcessorLevel;
			public uint dwProcessorRevision;
		}

		[DllImport("kernel32.dll")]
		[DefaultDllImportSearchPathsAttribute(DllImportSearchPath.System32)]
		private static extern void GetSystemInfo(ref SYSTEM_INFO pSI);

		

		public static uint Architecture()
		{
			SYSTEM_INFO pSI = new SYSTEM_INFO();
			GetSystemInfo(ref pSI);
			
			// Returns the raw 16-bit architecture code widened to uint, without mapping it to a
			// name.
			return pSI.uProcessorInfo.wProcessorArchitecture;
		}
	}
}
