/*
 * Opens one mail user's record through MDUSER.dll by address and copies it into a managed cUser.
 * Open gets a native handle with MD_GetByEmail and has MD_GetUserInfo fill an MD_UserInfo on the
 * stack. CopyToManaged then converts that record's zero-terminated buffers to strings and its byte
 * flags to bools, and groups the forwarding and auto-responder fields into nested objects. The
 * handle stays in mh_Handle, where zero means none, until Close or the finalizer releases it
 * through MD_GetFree.
 */
using System;
using System.Runtime.InteropServices;

namespace MDaemon
{
    /// <summary>
    /// Matches the native user record by explicit offsets. Each fixed buffer holds zero-terminated
    /// ANSI text, and the one-byte fields are flags. AccessType and WebConfig are read straight
    /// into enum types of the same width, one byte and four bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi)]
    unsafe public struct MD_UserInfo
    {
       [FieldOffset(0)]
       public fixed SByte Email[77];
       [FieldOffset(77)]
       public fixed SByte Mailbox[31];
       [FieldOffset(108)]
       public fixed SByte Domain[46];
       [FieldOffset(154)]
       public fixed SByte FullName[31];
       [FieldOffset(185)]
       public fixed SByte MailFolder[91];
       [FieldOffset(276)]
       public fixed SByte Password[21];
       [FieldOffset(297)]
       public SByte AutoDecode;
       [FieldOffset(298)]
       public SByte IsForwarding;
       [FieldOffset(299)]
       public cUser.eAccessType AccessType;
       [FieldOffset(300)]
       public SByte AllowChangeViaEmail;
       [FieldOffset(301)]
       public SByte KeepForwardedMail;
       [FieldOffset(302)]
       public SByte HideFromEveryone;
       [FieldOffset(303)]
       public SByte ProcessCalendarRequests;
       [FieldOffset(304)]
       public SByte ApplyQuotas;
       [FieldOffset(305)]
       public SByte EnableMultiPOP;
       [FieldOffset(306)]
       public SByte CanModifyGAB;
       [FieldOffset(308)]
       public int MaxMessageCount;
       [FieldOffset(312)]
       public int MaxDiskSpace;
       [FieldOffset(316)]
       public cUser.eWebConfig WebConfig;
       [FieldOffset(320)]
       public fixed SByte NTAccount[31];
       [FieldOffset(351)]
       public fixed SByte MailFormat[33];
       [FieldOffset(384)]
       public fixed SByte Address[257];
       [FieldOffset(641)]
       public fixed SByte Host[65];
       [FieldOffset(706)]
       public fixed SByte SendAs[129];
       [FieldOffset(835)]
       public fixed SByte Port[9];
       [FieldOffset(844)]
       public fixed SByte Script[261];
       [FieldOffset(1105)]
       public fixed SByte ProcessWhom[261];
       [FieldOffset(1366)]
       public fixed SByte Exclude[261];
       [FieldOffset(6368)]
       public fixed SByte AddToList[77];
       [FieldOffset(6445)]
       public fixed SByte RemoveFromList[77];
       [FieldOffset(6522)]
       public fixed SByte StartTime[21];
       [FieldOffset(6543)]
       public fixed SByte EndTime[21];
       [FieldOffset(6564)]
       public SByte PassMessage;
       [FieldOffset(6568)]
       public int MultiPOPMaxMessageAge;
       [FieldOffset(6572)]
       public int MultiPOPMaxMessageSize;
       [FieldOffset(6576)]
       public SByte RecurseIMAP;
       [FieldOffset(6577)]
       public SByte IsDisabled;
       [FieldOffset(6578)]
       public SByte CheckAddrBook;
       [FieldOffset(6579)]
       public SByte UpdateAddrBook;
       [FieldOffset(6580)]
       public int MaxInactive;
       [FieldOffset(6584)]
       public int MaxMessageAge;
       [FieldOffset(6588)]
       public int MaxDeletedIMAPMessageAge;
       [FieldOffset(6592)]
       public fixed SByte Comments[513];
       [FieldOffset(7105)]
       public fixed SByte UserDefined[257];
       [FieldOffset(7362)]
       public fixed SByte Groups[505];
    }


    public partial class cUser
    {
        /// <summary>
        /// Bits naming what a delete removes. DELETE_ALL adds the nine distinct bits, which equals
        /// OR-ing them because none overlap, giving 0x2FF with bit 0x100 left out.
        /// </summary>
        [Flags]
        public enum eDeleteFlags 
        {
	        USER_LIST_DB = 0x00000001,
	        AUTORESPONDER_DB = 0x00000002,
	        FORWARD_DB = 0x00000004,
	        MAIL_FORMAT_DB = 0x00000008,
	        WEBCONFIG_ACCESS_DB = 0x00000010,
	        MULTIPOP_DB = 0x00000020,
	        ALIAS_DB = 0x00000040,
	        REMOVE_DIR = 0x00000080,
	        LISTS = 0x00000200,
            DELETE_ALL = USER_LIST_DB + AUTORESPONDER_DB + FORWARD_DB + MAIL_FORMAT_DB
                         + WEBCONFIG_ACCESS_DB + MULTIPOP_DB + ALIAS_DB + REMOVE_DIR + LISTS
        }


        /// <summary>
        /// Bit flags read from the native WebConfig field, which can combine; for example 0x3 is
        /// ACCESS_WORLDCLIENT | ACCESS_WEBCONFIG.
        /// </summary>
        [Flags]
        public enum eWebConfig
        {
	        ACCESS_WORLDCLIENT = 0x00000001,
	        ACCESS_WEBCONFIG = 0x00000002,
	        IS_ADMIN = 0x00000004,
	        EDIT_FULLNAME = 0x00000008,
	        EDIT_PASSWORD = 0x00000010,
	        EDIT_MAILDIR = 0x00000020,
	        EDIT_FORWARD = 0x00000040,
	        EDIT_ADVANCED_FOWARD = 0x00000080,
	        EDIT_MAIL_ENCRYPT = 0x00000100,
	        EDIT_HIDE_FROM_EVERYONE = 0x00000200,
	        EDIT_MAIL_RESTRICTIONS = 0x00000400,
	        EDIT_QUOTAS = 0x00000800,
	        EDIT_MULTIPOP = 0x00001000,
	        EDIT_AUTO_RESPONDER = 0x00002000,
	        EDIT_EMAIL_CHANGES = 0x00004000,
	        EDIT_IMAP_RULES = 0x00008000,
	        EDIT_MAILBOX = 0x00010000
        }

        /// <summary>
        /// Backed by sbyte so the record's single access byte casts directly. Each member is the
        /// character code the native record stores, and a byte with no matching member becomes an
        /// unnamed value rather than an error.
        /// </summary>
        public enum eAccessType : sbyte
        {
	         Disabled = (sbyte)'C', OnlyImap = (sbyte)'I', OnlyPop = (sbyte)'P', PopOrImap = (sbyte)'N', PopAndImap = (sbyte)'Y'
        }

        public string Email;
        public string Mailbox;
        public string Domain;
        public string FullName;
        public string MailDir;
        public string Password;
         
        public bool AutoDecode;
        public bool IsForwarding;

        public eAccessType AccessType;

        public bool AllowChangeViaEmail;
        public bool KeepForwardedMail;
        public bool HideFromEveryone;
        public bool ProcessCalendarRequests;
        public bool ApplyQuotas;
        public bool EnableMultiPOP;
        public bool CanModifyGAB;

        public int MaxMessageCount;
        public int MaxDiskSpace;

        public eWebConfig WebConfig;

        public string NTAccount;
        public string MailFormat;

        public int MultiPOPMaxMessageAge;
        public int MultiPOPMaxMessageSize;

        public bool RecurseIMAP;
        public bool IsDisabled;
        public bool CheckAddrBook;
        public bool UpdateAddrBook;

        public int MaxInactive;
        public int MaxMessageAge;
        public int MaxDeletedIMAPMessageAge;

        public string Comments;
        public string UserDefined;
        public string Groups;

        /// <summary>
        /// Holds the forwarding buffers Address, Host, SendAs and Port from the native record; Port
        /// stays text as stored.
        /// </summary>
        public class kForwarding
        {
           public string Address;
           public string Host;
           public string SendAs;
           public string Port; 
        }
        public kForwarding Forwarding;

        /// <summary>
        /// Holds the auto-responder buffers; Process is filled from the native ProcessWhom field.
        /// </summary>
        public class kAutoResponder
        {
           public string Script;
           public string Process;
           public string Exclude;
           public string AddToList;
           public string RemoveFromList;
           public string StartTime;
           public string EndTime;
           public bool PassMessage;
        }
        public kAutoResponder AutoResponder;


        /// <summary>
        /// Native handle from MD_GetByEmail, where zero means no handle is open. Open and Close
        /// keep it that way, so MD_GetFree is never given zero or -1.
        /// </summary>
        nint mh_Handle;


        /// <summary>
        /// Opens the record of the user with this address; the handle stays open until Close. The
        /// user library must be loaded before Open is compiled, since Mono binds a method's
        /// imports when it compiles that method.
        /// </summary>
        public cUser(string s_Email) { cHelper.LoadMdUserDllOnce(); Open(s_Email); }

        unsafe void Open(string s_Email)
        {
           mh_Handle = Module.MD_GetByEmail(s_Email);
           if (mh_Handle == -1)
           {
              // Clearing the handle before throwing matters. The finalizer still runs on an object
              // whose constructor threw, and Close must then see zero and skip MD_GetFree rather
              // than pass -1.
              mh_Handle = 0;
              throw new Exception("The server has no user " + s_Email);
           }
           // The record is filled on the stack and fully copied into new managed strings and
           // values before Open returns, so no managed field points into native memory.
           MD_UserInfo k_User;
           Module.MD_GetUserInfo(mh_Handle, &k_User);
           CopyToManaged(&k_User);
        }

        /// <summary>
        /// Releases the native handle once; with no handle open it does nothing.
        /// </summary>
        public void Close()
        {
           // Zeroing after the free makes a second Close, or the finalizer after an explicit
           // Close, do nothing.
           if (mh_Handle != 0)
           {
              Module.MD_GetFree(mh_Handle);
              mh_Handle = 0;
           }
        }

        unsafe void CopyToManaged(MD_UserInfo* pk_User)
        {
           Email = new string(pk_User->Email);
           Mailbox = new string(pk_User->Mailbox);
           Domain = new string(pk_User->Domain);
           FullName = new string(pk_User->FullName);
           // MailDir takes the native MailFolder buffer.
           MailDir = new string(pk_User->MailFolder);
           Password = new string(pk_User->Password);

           NTAccount = new string(pk_User->NTAccount);
           MailFormat = new string(pk_User->MailFormat);
           Comments = new string(pk_User->Comments);
           UserDefined = new string(pk_User->UserDefined);
           Groups = new string(pk_User->Groups);

           // Any non-zero byte counts as true, not only 1.
           AutoDecode = pk_User->AutoDecode != 0;
           IsForwarding = pk_User->IsForwarding != 0;
           // Copied as its character code; for example a stored 'P' reads as OnlyPop.
           AccessType = pk_User->AccessType;
           AllowChangeViaEmail = pk_User->AllowChangeViaEmail != 0;
           KeepForwardedMail = pk_User->KeepForwardedMail != 0;
           HideFromEveryone = pk_User->HideFromEveryone != 0;
           ProcessCalendarRequests = pk_User->ProcessCalendarRequests != 0;
           ApplyQuotas = pk_User->ApplyQuotas != 0;
           EnableMultiPOP = pk_User->EnableMultiPOP != 0;
           CanModifyGAB = pk_User->CanModifyGAB != 0;
           MaxMessageCount = pk_User->MaxMessageCount;
           MaxDiskSpace = pk_User->MaxDiskSpace;
           WebConfig = pk_User->WebConfig;

           MultiPOPMaxMessageAge = pk_User->MultiPOPMaxMessageAge;
           MultiPOPMaxMessageSize = pk_User->MultiPOPMaxMessageSize;
           RecurseIMAP = pk_User->RecurseIMAP != 0;
           IsDisabled = pk_User->IsDisabled != 0;
           CheckAddrBook = pk_User->CheckAddrBook != 0;
           UpdateAddrBook = pk_User->UpdateAddrBook != 0;
           MaxInactive = pk_User->MaxInactive;
           MaxMessageAge = pk_User->MaxMessageAge;
           MaxDeletedIMAPMessageAge = pk_User->MaxDeletedIMAPMessageAge;

           // New nested objects are built on each copy, so references taken earlier to Forwarding
           // or AutoResponder keep the old values.
           Forwarding = new kForwarding();
           Forwarding.Address = new string(pk_User->Address);
           Forwarding.Host = new string(pk_User->Host);
           Forwarding.Port = new string(pk_User->Port);
           Forwarding.SendAs = new string(pk_User->SendAs);

           AutoResponder = new kAutoResponder();
           AutoResponder.Script = new string(pk_User->Script);
           AutoResponder.Process = new string(pk_User->ProcessWhom);
           AutoResponder.Exclude = new string(pk_User->Exclude);
           AutoResponder.AddToList = new string(pk_User->AddToList);
           AutoResponder.RemoveFromList = new string(pk_User->RemoveFromList);
           AutoResponder.StartTime = new string(pk_User->StartTime);
           AutoResponder.EndTime = new string(pk_User->EndTime);
           AutoResponder.PassMessage = pk_User->PassMessage != 0;
        }

        /// <summary>
        /// Releases the handle if Close was never called. This runs on the finalizer thread, so
        /// MD_GetFree may be called from there.
        /// </summary>
        ~cUser() 
        {
           Close();
        }
    }

    
}
