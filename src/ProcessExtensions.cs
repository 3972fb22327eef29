/*
 * Finds a process's parent by walking a Toolhelp snapshot of all processes and reading the parent
 * id from the entry whose id matches. The snapshot handle is closed on both paths that follow its
 * creation. Null is returned for a zero snapshot handle, for a failed first read, or when no
 * parent id above 0 is found.
 */
using System;
using System.Runtime.InteropServices;

namespace PackManager.ExtensionClasses
{
    public static class ProcessExtensions
    {
        #region Helper methods

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public Int32 pcPriClassBase;
            public uint dwFlags;
            /// <summary>
            /// Fixed 260-character buffer, the Windows MAX_PATH length, for the executable name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]public string szExeFile;
        };

        [DllImport("kernel32.dll")]
        private static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll")]
        private static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        #endregion

        public static System.Diagnostics.Process ParentProcess(this System.Diagnostics.Process process)
        {
            var parentProcessId = 0;
            var processId = process.Id;
            // Flag value 2 asks for all processes; the process-id argument 0 is ignored with this
            // flag.
            const uint TH32CS_SNAPPROCESS = 2;
            var snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
            if (snapshot == IntPtr.Zero)
            {
                return null;
            }
            var procEntry = new PROCESSENTRY32();
            // dwSize must hold the structure size before Process32First, or the call fails.
            procEntry.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));
            if (Process32First(snapshot, ref procEntry) == false)
            {
                CloseHandle(snapshot);
                return null;
            }
            // The loop stops as soon as a parent id is recorded or Process32Next reports no more
            // entries.
            do
            {
                if (processId == procEntry.th32ProcessID)
                {
                    parentProcessId = (int)procEntry.th32ParentProcessID;
                }
            }
            while ((parentProcessId == 0 )&& (Process32Next(snapshot, ref procEntry) == true));
            CloseHandle(snapshot);

            if (parentProcessId > 0)
            {
                return System.Diagnostics.Process.GetProcessById(parentProcessId);
            }
            else
            {
                return null;
            }
        }
    }
}
