/* Stand-in for the mail server's user library MDUSER.dll, for running the library on Linux.
   It serves the four calls that src makes from the text file MDUSER.dat in its own folder, read
   afresh at every call: a line [name] starts the record of a domain or of a user's address, and
   each Key=Value line under it sets the field of MD_Domain or MD_UserInfo (src) of that name. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum kind { TEXT, FLAG, LETTER, NUMBER };
struct field { const char *key; int offset; enum kind kind; int size; };

#define DOMAIN_SIZE 180
#define USER_SIZE 7867

/* The first field of each table is the one the record's name goes to. */
static const struct field domain_fields[] = {
   { "name", 0, TEXT, 46 }, { "fqdn", 46, TEXT, 46 }, { "ip", 92, TEXT, 16 },
   { "MaxInactive", 116, NUMBER }, { "MaxMessageAge", 120, NUMBER },
   { "MaxDeletedIMAPMessageAge", 124, NUMBER }, { "POP_Throttle", 128, NUMBER },
   { "IMAP_Throttle", 132, NUMBER }, { "MultiPOP_Throttle", 136, NUMBER },
   { "DomainPOP_Throttle", 140, NUMBER }, { "InboundSMTP_Throttle", 144, NUMBER },
   { "OutboundSMTP_Throttle", 148, NUMBER }, { "Flags", 160, NUMBER },
   { "MaximumUsers", 164, NUMBER }, { "MaximumLists", 168, NUMBER },
   { "NTDomainHandle", 172, NUMBER }, { "NTContollerHost", 176, NUMBER },
   { NULL }
};

static const struct field user_fields[] = {
   { "Email", 0, TEXT, 77 }, { "Mailbox", 77, TEXT, 31 }, { "Domain", 108, TEXT, 46 },
   { "FullName", 154, TEXT, 31 }, { "MailFolder", 185, TEXT, 91 }, { "Password", 276, TEXT, 21 },
   { "AutoDecode", 297, FLAG }, { "IsForwarding", 298, FLAG }, { "AccessType", 299, LETTER },
   { "AllowChangeViaEmail", 300, FLAG }, { "KeepForwardedMail", 301, FLAG },
   { "HideFromEveryone", 302, FLAG }, { "ProcessCalendarRequests", 303, FLAG },
   { "ApplyQuotas", 304, FLAG }, { "EnableMultiPOP", 305, FLAG }, { "CanModifyGAB", 306, FLAG },
   { "MaxMessageCount", 308, NUMBER }, { "MaxDiskSpace", 312, NUMBER },
   { "WebConfig", 316, NUMBER }, { "NTAccount", 320, TEXT, 31 }, { "MailFormat", 351, TEXT, 33 },
   { "Address", 384, TEXT, 257 }, { "Host", 641, TEXT, 65 }, { "SendAs", 706, TEXT, 129 },
   { "Port", 835, TEXT, 9 }, { "Script", 844, TEXT, 261 }, { "ProcessWhom", 1105, TEXT, 261 },
   { "Exclude", 1366, TEXT, 261 }, { "AddToList", 6368, TEXT, 77 },
   { "RemoveFromList", 6445, TEXT, 77 }, { "StartTime", 6522, TEXT, 21 },
   { "EndTime", 6543, TEXT, 21 }, { "PassMessage", 6564, FLAG },
   { "MultiPOPMaxMessageAge", 6568, NUMBER }, { "MultiPOPMaxMessageSize", 6572, NUMBER },
   { "RecurseIMAP", 6576, FLAG }, { "IsDisabled", 6577, FLAG }, { "CheckAddrBook", 6578, FLAG },
   { "UpdateAddrBook", 6579, FLAG }, { "MaxInactive", 6580, NUMBER },
   { "MaxMessageAge", 6584, NUMBER }, { "MaxDeletedIMAPMessageAge", 6588, NUMBER },
   { "Comments", 6592, TEXT, 513 }, { "UserDefined", 7105, TEXT, 257 },
   { "Groups", 7362, TEXT, 505 },
   { NULL }
};

static void set(char *record, const struct field *field, const char *value)
{
   int number;
   switch (field->kind) {
   case TEXT:
      strncpy(record + field->offset, value, field->size - 1);
      break;
   case FLAG:
      record[field->offset] = (char)atoi(value);
      break;
   case LETTER:
      record[field->offset] = value[0];
      break;
   case NUMBER:
      number = atoi(value);
      memcpy(record + field->offset, &number, sizeof number);
      break;
   }
}

/* Finds the record [name] in MDUSER.dat, or with a null or empty name the first record whose
   name has no @, and sets its name and fields into record unless that is null. Returns whether
   it was found. */
static int read_record(const char *name, const struct field *fields, char *record)
{
   Dl_info info;
   char path[4096], line[1024];
   int found = 0;
   FILE *file;

   dladdr((void *)read_record, &info);
   snprintf(path, sizeof path - 16, "%s", info.dli_fname);
   strcpy(strrchr(path, '/') ? strrchr(path, '/') + 1 : path, "MDUSER.dat");
   if (!(file = fopen(path, "r")))
      return 0;
   while (fgets(line, sizeof line, file)) {
      char *end = line + strcspn(line, "\r\n"), *value;
      *end = 0;
      if (line[0] == '[' && end > line && end[-1] == ']') {
         if (found)
            break;
         end[-1] = 0;
         found = name && *name ? strcmp(line + 1, name) == 0 : !strchr(line + 1, '@');
         if (found && record)
            set(record, &fields[0], line + 1);
      } else if (found && record && (value = strchr(line, '='))) {
         *value++ = 0;
         for (const struct field *field = fields; field->key; field++)
            if (strcmp(field->key, line) == 0)
               set(record, field, value);
      }
   }
   fclose(file);
   return found;
}

void MD_InitDomainInfo(char *record, const char *name)
{
   memset(record, 0, DOMAIN_SIZE);
   if (name)
      set(record, &domain_fields[0], name);
   read_record(name, domain_fields, record);
}

void *MD_GetByEmail(const char *email)
{
   return read_record(email, user_fields, NULL) ? strdup(email) : (void *)-1;
}

int MD_GetUserInfo(void *handle, char *record)
{
   memset(record, 0, USER_SIZE);
   return read_record(handle, user_fields, record);
}

void MD_GetFree(void *handle)
{
   free(handle);
}
