/*
 * Declares the native entry points the wrapper classes use: C runtime, Windows kernel, registry
 * and UI functions, and exports of MDaemon.api and MDUSER.dll. It also holds the process-wide
 * module handles and the flag that LoadMdUserDllOnce sets. FreeMDUserDll and FreeMDListDll release
 * a loaded module and clear its handle, so a repeated call does nothing.
 */
using System.Runtime.InteropServices;
using System.Security;
using MDaemon;

internal unsafe partial class Module
{
    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the runtime's per-call permission check on these
    /// imports. Cdecl means the caller pops the arguments, and a convention that differs from the
    /// export's would unbalance the stack in 32-bit processes.
    /// </summary>
    [SuppressUnmanagedCodeSecurity, DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl)]
    public static extern unsafe void free(void* pointer);

    [SuppressUnmanagedCodeSecurity, DllImport("msvcrt.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public static extern unsafe uint strlen(sbyte* str);

    [SuppressUnmanagedCodeSecurity, DllImport("msvcrt.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public static extern unsafe void* malloc(uint size);

    [SuppressUnmanagedCodeSecurity, DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int FreeLibrary(HINSTANCE__* hLibModule);

    [SuppressUnmanagedCodeSecurity, DllImport("ADVAPI32.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int RegCloseKey(HKEY__* hKey);

    [SuppressUnmanagedCodeSecurity, DllImport("ADVAPI32.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int RegQueryValueExA(HKEY__* hKey, sbyte* lpValueName, uint* lpReserved, uint* lpType, byte* lpData, uint* lpcbData);

    [SuppressUnmanagedCodeSecurity, DllImport("ADVAPI32.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int RegOpenKeyExA(HKEY__* hKey, sbyte* lpSubKey, uint ulOptions, uint samDesired, HKEY__** phkResult);

    [SuppressUnmanagedCodeSecurity, DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall)]
    public static extern uint GetLastError();

    [SuppressUnmanagedCodeSecurity, DllImport("KERNEL32.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* lpLibFileName);

    [SuppressUnmanagedCodeSecurity, DllImport("kernel32.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe uint GetPrivateProfileStringA(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName);

    [SuppressUnmanagedCodeSecurity, DllImport("user32.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int MessageBoxA(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType);

    [SuppressUnmanagedCodeSecurity, DllImport("MDaemon.api", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public static extern unsafe int nl(void* target, uint length, void* source);

    /// <summary>
    /// With CharSet.Ansi the name is passed as a zero-terminated ANSI copy, and a null name is
    /// passed as a null pointer.
    /// </summary>
    [SuppressUnmanagedCodeSecurity, DllImport("MDUSER.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public static extern unsafe void MD_InitDomainInfo(MD_Domain* record, string name);

    /// <summary>
    /// Returns INVALID_HANDLE_VALUE (-1) when the server has no user with that address.
    /// </summary>
    [SuppressUnmanagedCodeSecurity, DllImport("MDUSER.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public static extern nint MD_GetByEmail(string email);

    /// <summary>
    /// The library writes into the caller's record through the pointer, so the record must stay
    /// fixed during the call, as a stack local does.
    /// </summary>
    [SuppressUnmanagedCodeSecurity, DllImport("MDUSER.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public static extern unsafe int MD_GetUserInfo(nint handle, MD_UserInfo* record);

    [SuppressUnmanagedCodeSecurity, DllImport("MDUSER.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
    public static extern void MD_GetFree(nint handle);

    /// <summary>
    /// Module handles, where null means not loaded; the Free methods reset them to null after
    /// FreeLibrary.
    /// </summary>
    public static unsafe HINSTANCE__* hMDUSER;
    public static unsafe HINSTANCE__* hMDLIST;
    /// <summary>
    /// Checked by LoadMdUserDllOnce to skip a second load.
    /// </summary>
    public static bool MDUserDllLoaded;

    public static unsafe void FreeMDUserDll()
    {
       // The flag is cleared even when no handle is held, so the next LoadMdUserDllOnce loads the
       // library again. Every cUser should be closed first, since Close and the finalizer call
       // MD_GetFree in the module being freed.
       MDUserDllLoaded = false;
       if (hMDUSER != null)
       {
          FreeLibrary(hMDUSER);
          hMDUSER = null;
       }
    }

    public static unsafe void FreeMDListDll()
    {
       if (hMDLIST != null)
       {
          FreeLibrary(hMDLIST);
          hMDLIST = null;
       }
    }
}

/// <summary>
/// Opaque handle types used only through pointers; their field is never read here.
/// </summary>
internal struct HINSTANCE__ { public int unused; }
internal struct HKEY__ { public int unused; }
internal struct HWND__ { public int unused; }
