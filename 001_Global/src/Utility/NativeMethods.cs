using System;
using System.Runtime.InteropServices;

namespace Agilent.CYVOTOR.Explorer.Utility
{
	public class NativeMethods
	{
		const int POWER_NAME=0x00000001; 
		const int POWER_FORCE = 0x00001000; 
		const int IOCTL_POWER_SET = 0x00321008;

		#region Unmanage DLL import Process Module Related API
		
		[Flags]
		public enum ToolHelpSnapshot
		{
			HeapList    = 0x00000001,
			Process     = 0x00000002,
			Thread      = 0x00000004,
			Module      = 0x00000008,
			All         = 0x0000000F
		}

		/// <summary>
		/// Field order and sizes must match the native PROCESSENTRY32 layout, and dwSize must be
		/// set to Marshal.SizeOf of this struct before Process32First is called.
		/// </summary>
		public struct ProcessEntry32
		{
			public Int32 dwSize;
			public Int32 cntUsage;
			public Int32 th32ProcessID;
			public Int32 th32DefaultHeapID;
			public Int32 th32ModuleID;
			public Int32 cntThreads;
			public Int32 th32ParentProcessID;
			public Int32 pcPriClassBase;
			public Int32 dwFlags;
			/// <summary>
			/// szExeFile is marshalled inline as a fixed MAX_PATH character buffer, so MAX_PATH
			/// must stay 260 to keep the following fields at their native offsets.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MAX_PATH)]
			public string szExeFile;
			public Int32 th32MemoryBase;
			public Int32 th32AccessKey;
		}
		private const int MAX_PATH = 260;

		[DllImport("toolhelp.dll")]
		public static extern IntPtr CreateToolhelp32Snapshot(ToolHelpSnapshot flags, int th32ProcessID);

		[DllImport("toolhelp.dll")]
		public static extern int CloseToolhelp32Snapshot(IntPtr handle);

		[DllImport("toolhelp.dll")]
		public static extern int Process32First(IntPtr handle, ref ProcessEntry32 processEntry);

		[DllImport("toolhelp.dll")]
		public static extern int Process32Next(IntPtr handle, ref ProcessEntry32 processEntry);
		#endregion

        #region Unmanage DLL import Process Related API

		/// <summary>
		///This functions retrieves the boundaries between program and storage memory
		/// </summary>
		/// <returns>
		///StoragePages: Amount of storage memory in pages
		///RamPages: Amount of program memory in pages
		///PageSize: Size of a single page in bytes
		///returns TRUE if command succeeds else FALSE
		///</returns>
		[DllImport("coredll.dll")]
		public static extern bool GetSystemMemoryDivision(out uint storePages, out uint ramPages, out uint pageSize);

		[DllImport("coredll.dll")]
		private static extern SysMem SetSystemMemoryDivision(uint storePages);

		// Return codes for SetSystemMemoryDivision()
		public enum SysMem
		{
			Changed = 0,        // Boundary has been changed
			MustReboot = 1,     // Device must reboot to set new the memory layout
			RebootPending = 2,  // SetSystemMemoryDivision already requested a device reboot
			Failed = 3,         // Unable to change the memory layout
		}


		/// <summary>
		/// Tells OS to reload audio settings from the registry
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern void AudioUpdateFromRegistry();
        /// <summary>
        /// View device power states
        /// </summary>
        public enum DevicePowerState
        {
            /// <summary>
            /// Undefined
            /// </summary>
            Unspecified = -1,
            /// <summary>
            /// Full On: full power, full functionality
            /// </summary>
            D0 = 0,
            /// <summary>
            /// Low Power On: fully functional at low power/performance
            /// </summary>
            D1 = 1,
            /// <summary>
            /// Standby: partially powered with automatic wake
            /// </summary>
            D2 = 2,
            /// <summary>
            /// Sleep: partially powered with device initiated wake
            /// </summary>
            D3 = 3,
            /// <summary>
            /// Off: unpowered
            /// </summary>
            D4 = 4,
        }

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern Int32 SetDevicePower(string pvDevice, Int32 dwDeviceFlags, DevicePowerState DeviceState);

		#endregion

		#region Static methods

		public static bool GetSystemMemoryDivision(out uint storageBytes, out uint programBytes) 
		{
			uint storagePages, ramPages, pageSize;
			bool ret = GetSystemMemoryDivision(out storagePages, out ramPages, out pageSize);   
			// The byte counts are computed even when the query fails, and the products are
			// unsigned 32-bit values, so totals of 4 GB or more wrap.
			storageBytes = storagePages * pageSize;
			programBytes = ramPages * pageSize;
			return ret;
		}

		public static SysMem SetStorageMemory(uint storageBytes) 
		{
			uint storagePages, ramPages, pageSize;
			GetSystemMemoryDivision(out storagePages, out ramPages, out pageSize);

			// round upto nearest page
			if ((storageBytes % pageSize) != 0)
			{
				// With 4096-byte pages, a request for 10000 bytes becomes 12288 bytes, which is 3
				// pages.
				storageBytes += (pageSize - (storageBytes % pageSize));
			}

			return SetSystemMemoryDivision(storageBytes / pageSize);
		}

		public static SysMem SetProgramMemory(uint programBytes) 
		{
			uint storagePages, ramPages, pageSize;
			GetSystemMemoryDivision(out storagePages, out ramPages, out pageSize);
			uint totalPages = storagePages + ramPages;

			// round upto nearest page
			if ((programBytes % pageSize) != 0) 
			{
				// Rounding program memory up to a whole page means storage gets one page less than
				// an exact split would give.
				programBytes += (pageSize - (programBytes % pageSize));
			}

			// total = program + storage
			storagePages = totalPages - (programBytes / pageSize);
			return SetSystemMemoryDivision(storagePages);
		}

		public static void BackLightPower(bool onoff)
		{
			DevicePowerState poweron = (onoff==true)?NativeMethods.DevicePowerState.D0:NativeMethods.DevicePowerState.D4;
			// POWER_NAME marks the first argument as a device name, and POWER_FORCE asks for the
			// state to be applied directly.
			SetDevicePower("BKL1:", POWER_NAME|POWER_FORCE, poweron);
		}

		public static void DisplayPower(bool onoff)
		{
			IntPtr hDC = GetDC(IntPtr.Zero);
			// 0 and 4 are the same values as D0 (full on) and D4 (off).
			int param = (onoff==true)?0:4;
			ExtEscape(hDC, IOCTL_POWER_SET,0, 0, Marshal.SizeOf(param), ref param);
			// The screen device context is released after the escape, so no handle is held between
			// calls.
			ReleaseDC(IntPtr.Zero, hDC);
		}

		public static void DevicePower(string devname, bool onoff)
		{
			DevicePowerState poweron = (onoff==true)?DevicePowerState.D0:DevicePowerState.D4;
			SetDevicePower(devname, POWER_NAME|POWER_FORCE, poweron);
		}
		#endregion
        [DllImport("coredll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll")]
        private static extern void ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll")]
        private static extern IntPtr ExtEscape(IntPtr hDC, int Esc, int dum1, int dum2, int cbOutData, ref int OutData);

        
    }
}
