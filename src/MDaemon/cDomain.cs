/*
 * Reads one domain's settings from the server's user library into a managed object. The
 * constructor makes sure MDUSER.dll is loaded and then calls Load. Load has the library fill a
 * native MD_Domain record on the stack. CopyToManaged then turns that record's fixed character
 * buffers into strings and copies the numeric settings and flag bits field by field, overwriting
 * every public field on each Load.
 */
using System;
using System.Runtime.InteropServices;

namespace MDaemon
{

    /// <summary>
    /// Mirrors the native domain record byte for byte. Placement comes only from the FieldOffset
    /// values, not declaration order, so resizing a buffer means checking the offsets of every
    /// field after it; for example name spans bytes 0 to 45 and fqdn starts right after, at 46.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    unsafe internal struct MD_Domain
    {
       [FieldOffset(0)]
       public fixed SByte name[46];
       [FieldOffset(46)]
       public fixed SByte fqdn[46];
       [FieldOffset(92)]
       public fixed SByte ip[16];
       [FieldOffset(116)]
       public int MaxInactive;
       [FieldOffset(120)]
       public int MaxMessageAge;
       [FieldOffset(124)]
       public int MaxDeletedIMAPMessageAge;
       [FieldOffset(128)]
       public int POP_Throttle;
       [FieldOffset(132)]
       public int IMAP_Throttle;
       [FieldOffset(136)]
       public int MultiPOP_Throttle;
       [FieldOffset(140)]
       public int DomainPOP_Throttle;
       [FieldOffset(144)]
       public int InboundSMTP_Throttle;
       [FieldOffset(148)]
       public int OutboundSMTP_Throttle;
       [FieldOffset(160)]
       public int Flags;
       [FieldOffset(164)]
       public int MaximumUsers;
       [FieldOffset(168)]
       public int MaximumLists;
       [FieldOffset(172)]
       public int NTDomainHandle;
       [FieldOffset(176)]
       public int NTContollerHost;
    }

    public partial class cDomain
    {
        /// <summary>
        /// Bits read from the native Flags field. A native value of 5 reads as BIND | ANTIVIRUS,
        /// and any bits beyond these four stay in the value unnamed.
        /// </summary>
        [Flags]
        public enum eFlags {
           BIND = 1, RECURSEIMAP = 2, ANTIVIRUS = 4, ANTISPAM = 8
        }

        public string DomainName;
        public string FQDN;
        public string IP;
        public int MaxInactive;
        public int MaxMessageAge;
        public int MaxDeletedIMAPMessageAge;
        public int POP_Throttle;
        public int IMAP_Throttle;
        public int MultiPOP_Throttle;
        public int DomainPOP_Throttle;
        public int InboundSMTP_Throttle;
        public int OutboundSMTP_Throttle;
        public eFlags Flags;
        public int MaxUsers;
        public int MaxLists;



        /// <summary>
        /// The library must be loaded before Load runs, since Load's native import is resolved from
        /// it.
        /// </summary>
        public cDomain() { cHelper.LoadMdUserDllOnce(); Load(null); }

        /// <summary>
        /// Reads the named domain's record from the server; null reads its default domain.
        /// </summary>
        public unsafe void Load(string s_Name)
        {
           MD_Domain k_Domain;
           // The native call fills the stack record in place, and it is read before Load returns,
           // because the record's storage ends with the method.
           Module.MD_InitDomainInfo(&k_Domain, s_Name);
           CopyToManaged(&k_Domain);
        }

        unsafe void CopyToManaged(MD_Domain* pk_Domain) 
        {
           //Copy fixed-size SBYTE arrays to managed strings
           DomainName = new string(pk_Domain->name);
           FQDN = new string(pk_Domain->fqdn);
           IP = new string(pk_Domain->ip);
 
           // Copy everything else
           MaxInactive = pk_Domain->MaxInactive;
           MaxMessageAge = pk_Domain->MaxMessageAge;
           MaxDeletedIMAPMessageAge = pk_Domain->MaxDeletedIMAPMessageAge;
           POP_Throttle = pk_Domain->POP_Throttle;
           IMAP_Throttle = pk_Domain->IMAP_Throttle;
           MultiPOP_Throttle = pk_Domain->MultiPOP_Throttle;
           DomainPOP_Throttle = pk_Domain->DomainPOP_Throttle;
           InboundSMTP_Throttle = pk_Domain->InboundSMTP_Throttle;
           OutboundSMTP_Throttle = pk_Domain->OutboundSMTP_Throttle;
           Flags = (eFlags)pk_Domain->Flags;
           MaxUsers = pk_Domain->MaximumUsers;
           MaxLists = pk_Domain->MaximumLists;
        }

    }
} // namespace MDaemon
