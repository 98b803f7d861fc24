using System.Security.Principal;
using Microsoft.Win32;

namespace MDaemon
{
    /// <summary>
    /// Holds the shared load step that cDomain calls before touching native domain records.
    /// </summary>
    unsafe class cHelper 
    {
    }
} 
