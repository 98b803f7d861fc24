/*
 * These xUnit facts check cDomain and cUser against fixed domain and user records. A parameterless
 * cDomain gives the default domain, and Load switches the same object to a named one. A cUser is
 * looked up by its address. The facts also cover the library's load state in Module, which the
 * domain and user objects depend on.
 */
using System;
using Xunit;

namespace MDaemon.Tests
{
    /// <summary>
    /// Runs on the stand-ins and records in stubs/ (stubs/build.sh builds and registers them).
    /// </summary>
    public class Tests
    {
        [Fact]
        public void DefaultDomain()
        {
           cDomain k_Domain = new cDomain();
           Assert.Equal("example.com", k_Domain.DomainName);
           Assert.Equal("mail.example.com", k_Domain.FQDN);
           Assert.Equal("192.0.2.10", k_Domain.IP);
           Assert.Equal(90, k_Domain.MaxInactive);
           Assert.Equal(100, k_Domain.POP_Throttle);
           Assert.Equal(50, k_Domain.MaxUsers);
           Assert.Equal(5, k_Domain.MaxLists);
        }

        [Fact]
        public void NamedDomain()
        {
           cDomain k_Domain = new cDomain();
           k_Domain.Load("example.org");
           Assert.Equal("example.org", k_Domain.DomainName);
           Assert.Equal("mx.example.org", k_Domain.FQDN);
           Assert.Equal(60, k_Domain.MaxMessageAge);
           Assert.Equal(10, k_Domain.MaxUsers);
        }

        [Fact]
        public void UserByAddress()
        {
           cUser k_User = new cUser("alice@example.com");
           Assert.Equal("alice@example.com", k_User.Email);
           // Mailbox is the part of Email before the "@".
           Assert.Equal("alice", k_User.Mailbox);
           Assert.Equal("Alice Archer", k_User.FullName);
           Assert.Equal("/var/mail/example.com/alice/", k_User.MailDir);
           Assert.Equal(cUser.eAccessType.PopAndImap, k_User.AccessType);
           Assert.True(k_User.IsForwarding);
           Assert.Equal("alice.archer@example.org", k_User.Forwarding.Address);
           Assert.Equal("mx.example.org", k_User.Forwarding.Host);
           Assert.Equal("alice@example.com", k_User.Forwarding.SendAs);
           // Port is compared as the string "25", not as a number.
           Assert.Equal("25", k_User.Forwarding.Port);
           Assert.Equal("vacation.rsp", k_User.AutoResponder.Script);
           Assert.Equal("noreply@*", k_User.AutoResponder.Exclude);
           Assert.Equal("2027-01-04", k_User.AutoResponder.EndTime);
           Assert.True(k_User.AutoResponder.PassMessage);
           k_User.Close();
        }

        [Fact]
        public void UnknownAddressThrows()
        {
           // Assert.Throws<Exception> passes only when the thrown type is exactly Exception, not a
           // subclass. The message must also contain the address that was looked up.
           Exception e = Assert.Throws<Exception>(() => new cUser("nobody@example.com"));
           Assert.Contains("nobody@example.com", e.Message);
        }

        [Fact]
        public void CloseTwice()
        {
           cUser k_User = new cUser("bob@example.org");
           k_User.Close();
           // A second Close must not throw, and Mailbox must still be readable after both calls.
           k_User.Close();
           Assert.Equal("bob", k_User.Mailbox);
        }

        [Fact]
        public void FreeAndLoadAgain()
        {
           new cDomain();
           Module.FreeMDUserDll();
           // Freeing twice in a row must be harmless, and afterwards MDUserDllLoaded must read
           // false.
           Module.FreeMDUserDll();
           Assert.False(Module.MDUserDllLoaded);
           // Constructing a cDomain loads the library again when needed, so the flag turns true
           // after the domain is read.
           Assert.Equal("example.com", new cDomain().DomainName);
           Assert.True(Module.MDUserDllLoaded);
        }

        [Fact]
        public unsafe void ReleaseNativeMemory()
        {
           // The test needs unsafe code enabled. A 16-byte malloc must return a non-null pointer,
           // which is then handed to free.
           void* pk_Buffer = Module.malloc(16);
           Assert.True(pk_Buffer != null);
           Module.free(pk_Buffer);
        }

        [Fact]
        public void DomainFlagsKeepEveryBit()
        {
           cDomain k_Domain = new cDomain();
           // The default domain's flags must be exactly these two bits, with no others set.
           Assert.Equal(cDomain.eFlags.BIND | cDomain.eFlags.ANTISPAM, k_Domain.Flags);
           k_Domain.Load("flags.test");
           // Comparing the raw int checks the whole bit pattern that Load produces, not a named
           // combination.
           Assert.Equal(41, (int)k_Domain.Flags);
        }

        [Fact]
        public void UserRecordRules()
        {
           cUser k_User = new cUser("rules@flags.test");
           Assert.Equal(cUser.eWebConfig.ACCESS_WORLDCLIENT | cUser.eWebConfig.IS_ADMIN, k_User.WebConfig);
           Assert.True(k_User.HideFromEveryone);
           // Casting 'Z' expects the access letter from the record to come through unchanged as
           // its character code.
           Assert.Equal((cUser.eAccessType)'Z', k_User.AccessType);
           Assert.Equal("*@flags.test", k_User.AutoResponder.Process);
           // The expected mailbox is 30 characters long (26 letters plus "0123"), so this checks
           // that no characters are cut off.
           Assert.Equal("abcdefghijklmnopqrstuvwxyz0123", k_User.Mailbox);
           // Domain is the part of the address after the "@".
           Assert.Equal("flags.test", k_User.Domain);
           k_User.Close();
        }
    }
}
