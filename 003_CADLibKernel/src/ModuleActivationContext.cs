/*
 * Creates a Windows activation context from a manifest file, using the given folder as the
 * assembly directory, and activates it in the constructor. Dispose deactivates it with the stored
 * cookie and releases the handle. Construction throws with the Win32 error code if creation or
 * activation fails. The handle and cookie live in two fields between construction and Dispose.
 * Activation applies to the calling thread's context stack, so Dispose should run on the same
 * thread.
 */
using System;
using System.Runtime.InteropServices;

namespace CADLibKernel
{
    /**\if CADLib_API
     * \~english
     *	\brief	Creation and activation of manifest files
     *	\~russian
     *	\brief	Создание и активация манифест-файлов
     */
    public class ModuleActivationContext: IDisposable
    {
        #region Native structures and methods

        //https://msdn.microsoft.com/en-us/library/windows/desktop/aa375197(v=vs.85).aspx
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ACTCTX
        {
            public Int32 cbSize;
            public UInt32 dwFlags;
            public string lpSource;
            public UInt16 wProcessorArchitecture;
            public UInt16 wLangId;
            public string lpAssemblyDirectory;
            public IntPtr lpResourceName;
            public string lpApplicationName;
            public IntPtr hModule;
        }

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateActCtx(ref ACTCTX actctx);

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 ActivateActCtx(IntPtr hActCtx, out UIntPtr lpCookie);

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 DeactivateActCtx(Int32 dwFlags, UIntPtr ulCookie);

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void ReleaseActCtx(IntPtr hActCtx);

        private IntPtr m_hActCtx = IntPtr.Zero;
        private UIntPtr m_uiCookie = UIntPtr.Zero;

        // From winbase.h
        private const Int32 ACTCTX_FLAG_SET_PROCESS_DEFAULT = 0x010;
        private const Int32 ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID = 0x004;
        #endregion //Native structures and methods
        public ModuleActivationContext(string manifestPath, string rootFolder)
        {
            UInt32 error = 0;

            ACTCTX context = new ACTCTX();
            // cbSize must equal the marshaled size of the structure, or the call rejects it.
            context.cbSize = Marshal.SizeOf(typeof(ACTCTX));
            context.lpSource = manifestPath;
            context.hModule = IntPtr.Zero;
            context.lpAssemblyDirectory = rootFolder;
            // Only the assembly-directory flag is set, so lpAssemblyDirectory is honoured, while
            // the zero resource name and module are ignored.
            context.dwFlags = ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID;
            context.lpResourceName = (IntPtr)0;

            m_hActCtx = CreateActCtx(ref context);

            // CreateActCtx signals failure with INVALID_HANDLE_VALUE (-1), not with zero.
            if (m_hActCtx == new IntPtr(-1))
            {
                error = (UInt32)Marshal.GetLastWin32Error();
                throw new Exception(string.Format("Error creating context {0}.", error));
            }


            // ActivateActCtx returns zero on failure; on success the cookie is kept for
            // deactivation.
            if (ActivateActCtx(m_hActCtx, out m_uiCookie) == 0)
            {
                error = (UInt32)Marshal.GetLastWin32Error();
                throw new Exception(string.Format("Error activating context {0}.", error));
            }
        }

        public void Dispose()
        {
            // Flag 0 requests normal deactivation of the context identified by the cookie.
            DeactivateActCtx(0, m_uiCookie);
            ReleaseActCtx(m_hActCtx);
        }
    }
}
