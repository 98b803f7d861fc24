/*
 * Prints the starting state of one cDomain, then handles the arguments in order. An argument with
 * "@" builds a new cUser, which is printed and closed; any other argument reloads that same
 * cDomain and prints it again.
 */
using System;
using MDaemon;

namespace Example
{
    /// <summary>
    /// Prints the server's default domain, then each domain or user (an argument with an @) named
    /// on the command line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
           cDomain k_Domain = new cDomain();
           PrintDomain(k_Domain);
           foreach (string s_Arg in args)
           {
              // Only the "@" decides the branch, so a domain name that contains "@" would be
              // looked up as a user.
              if (s_Arg.Contains("@"))
              {
                 try
                 {
                    // When the cUser constructor throws, as it does for an unknown address in the
                    // tests, only the message is printed and the loop goes on to the next
                    // argument.
                    PrintUser(new cUser(s_Arg));
                 }
                 catch (Exception e)
                 {
                    Console.WriteLine(e.Message);
                 }
              }
              else
              {
                 // Load reuses the single cDomain object, so each printed domain line shows the
                 // values from the most recent Load.
                 k_Domain.Load(s_Arg);
                 PrintDomain(k_Domain);
              }
           }
        }

        static void PrintDomain(cDomain k_Domain)
        {
           Console.WriteLine("Domain {0}: {1} ({2}), flags {3}, at most {4} users and {5} lists",
              k_Domain.DomainName, k_Domain.FQDN, k_Domain.IP, k_Domain.Flags, k_Domain.MaxUsers, k_Domain.MaxLists);
        }

        static void PrintUser(cUser k_User)
        {
           Console.WriteLine("User {0}: mailbox {1}, {2}, mail folder {3}", k_User.Email, k_User.Mailbox, k_User.FullName, k_User.MailDir);
           Console.WriteLine("  access {0}, web rights {1}", k_User.AccessType, k_User.WebConfig);
           Console.WriteLine("  forwards to {0}, auto-responder script {1}", k_User.Forwarding.Address, k_User.AutoResponder.Script);
           // Close comes after the last property read, because the tests also read properties
           // after Close.
           k_User.Close();
        }
    }
}
