/*
 * Loads the server's MDUSER.dll from the folder the server records in the registry, so the imports
 * naming that library resolve to this copy.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace MDaemon
{
    unsafe class cHelper 
    {
        const string s_ServerKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alt-N Technologies\MDaemon";

        /// <summary>
        /// Loads MDUSER.dll from the server's folder, read from the registry value AppPath, unless
        /// it is loaded already.
        /// </summary>
        public static void LoadMdUserDllOnce()
        {
           if (Module.MDUserDllLoaded)
              return;

           // Registry.GetValue gives null when the key or value is absent, and the as cast gives
           // null for a non-string value, so both cases end in the exception below.
           string s_AppPath = Registry.GetValue(s_ServerKey, "AppPath", null) as string;
           if (s_AppPath == null)
              throw new Exception("The registry value AppPath is missing under " + s_ServerKey);

           string s_Path = Path.Combine(s_AppPath, "MDUSER.dll");
           IntPtr pk_Path = Marshal.StringToHGlobalAnsi(s_Path);
           // The ANSI copy of the path is freed in finally whether or not loading throws.
           try
           {
              Module.hMDUSER = Module.LoadLibraryA((sbyte*)pk_Path);
           }
           finally
           {
              Marshal.FreeHGlobal(pk_Path);
           }
           if (Module.hMDUSER == null)
              throw new Exception("MDUSER.dll could not be loaded from " + s_Path + " (error " + Module.GetLastError() + ")");
           // The flag is set only after a handle is obtained, so a failed attempt is tried again
           // on the next call.
           Module.MDUserDllLoaded = true;
        }
    }
} 
