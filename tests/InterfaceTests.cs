/*
 * Exercises the logon data store interface against a private copy of the shipped LogonInfo.xml, so
 * logons, renewed sessions and password changes never reach the shipped file or another test.
 * Tests check the acknowledgement's error code, and SetLastUse edits a session's last-use time in
 * the file between calls to move it across the instance's timeout.
 */
using System;
using System.IO;
using System.Xml;
using LORVARA.Gateway.InterfaceTypes;
using LORVARA.Gateway.ThirdParty;
using Xunit;

namespace LORVARA.Tests
{
    public class InterfaceTests
    {
        readonly string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        readonly Interface gateway;

        public InterfaceTests()
        {
            // xUnit builds one class instance per test and the name is a new GUID, so the copy
            // never meets an existing file; Interface then reads and saves this copy on every
            // call.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "LogonInfo.xml"), store);
            gateway = new Interface(store);
        }

        Acknowledge Logon(string username, string password, string instance, out string token, out int status)
        {
            return gateway.logon(username, password, instance, out token, out status);
        }

        string LogonPage(string token)
        {
            string page;
            // Asserts success, so the page is empty when the token's TRAINING session is live and
            // is the instance's logon page address otherwise.
            Assert.Equal(0, gateway.getLogonPage("TRAINING", "Diabetes", "42", "", token, out page).Code);
            return page;
        }

        /// <summary>
        /// Sets the session's last use back by the given time and returns the last use it replaced.
        /// </summary>
        DateTime SetLastUse(string token, TimeSpan ago)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(store);
            XmlElement session = (XmlElement)doc.SelectSingleNode("//session[@token='" + token + "']");
            DateTime replaced = XmlConvert.ToDateTime(session.GetAttribute("lastUsed"), XmlDateTimeSerializationMode.Utc);
            session.SetAttribute("lastUsed", XmlConvert.ToString(DateTime.UtcNow - ago, XmlDateTimeSerializationMode.Utc));
            doc.Save(store);
            return replaced;
        }

        [Fact]
        public void SessionEndsAfterTheInstancesTimeoutAndUseRenewsIt()
        {
            string token;
            int status;
            Assert.Equal(0, Logon("trainer", "Practice1", "TRAINING", out token, out status).Code);
            Assert.Equal(1, status);

            // A session four minutes old is still live and one six minutes old is not, so the
            // TRAINING timeout lies between four and six minutes; the live call also renews
            // lastUsed, which the next SetLastUse reads back as within a minute of now.
            SetLastUse(token, TimeSpan.FromMinutes(4));
            Assert.Equal("", LogonPage(token));
            DateTime renewed = SetLastUse(token, TimeSpan.FromMinutes(6));
            Assert.True(DateTime.UtcNow - renewed < TimeSpan.FromMinutes(1));
            // Now past the timeout, the session no longer counts and getLogonPage returns the
            // address with its query string.
            Assert.StartsWith("http://localhost/training/Logon.aspx?instance=TRAINING", LogonPage(token));
        }

        [Fact]
        public void LogonIsRefusedForInactiveOrWrongUsersAndMissingOrUnknownInstances()
        {
            string token;
            int status;
            // The password matches but the user is not active, so CheckUser refuses; the out
            // values keep the defaults set before the try, status -1 and an empty token.
            Assert.Equal((int)ErrorEnum.NoActiveUserwithUserNamePasswordCombination, Logon("mbrown", "Autumn2019", "LIVE", out token, out status).Code);
            Assert.Equal(-1, status);
            Assert.Equal("", token);
            Assert.Equal((int)ErrorEnum.IncorrectUsernamePasswordCombination, Logon("trainer", "Practice1", "LIVE", out token, out status).Code);
            Assert.Equal(-1, status);
            // An empty name is refused before the store is searched; a name with no instance entry
            // gets the instance-validation code.
            Assert.Equal((int)ErrorEnum.MissingInstanceName, Logon("jsmith", "Spring2026", "", out token, out status).Code);
            Assert.Equal((int)ErrorEnum.UnexpectedErrorValidatingInstance, Logon("jsmith", "Spring2026", "TEST", out token, out status).Code);
        }

        [Fact]
        public void LogonPageNeedsInstanceProgramNameAndId()
        {
            string page;
            // Checks run instance, program name, then program id, so each call passes the earlier
            // ones and fails one; none reaches the session lookup, so the token can be empty.
            Assert.Equal((int)ErrorEnum.MissingInstanceName, gateway.getLogonPage("", "Diabetes", "42", "", "", out page).Code);
            Assert.Equal((int)ErrorEnum.MissingApplicationName, gateway.getLogonPage("LIVE", "", "42", "", "", out page).Code);
            Assert.Equal((int)ErrorEnum.MissingProgId, gateway.getLogonPage("LIVE", "Diabetes", "", "", "", out page).Code);
        }

        [Fact]
        public void PasswordChangeNeedsTheOldPasswordAndANewDifferentOne()
        {
            // The old password is checked before the new one, so the two failing cases that follow
            // pass the correct old password.
            Assert.Equal((int)ErrorEnum.IncorrectUsernamePasswordCombination, gateway.changePassword("akhan", "wrong", "Welcome2", "LIVE").Code);
            Assert.Equal((int)ErrorEnum.PasswordTooShort, gateway.changePassword("akhan", "Welcome1", "", "LIVE").Code);
            Assert.Equal((int)ErrorEnum.PasswordIsSameAsOldPassword, gateway.changePassword("akhan", "Welcome1", "Welcome1", "LIVE").Code);

            Assert.Equal(0, gateway.changePassword("akhan", "Welcome1", "Welcome2", "LIVE").Code);
            string token;
            int status;
            Assert.Equal(0, Logon("akhan", "Welcome2", "LIVE", out token, out status).Code);
            Assert.Equal(0, status);
        }

        [Fact]
        public void StoreThatCannotBeReadIsReported()
        {
            string[] names;
            Acknowledge ack = new Interface(store + ".missing").getInstances(out names);
            Assert.Equal((int)ErrorEnum.CannotFindConfig, ack.Code);
            Assert.NotEmpty(ack.UserMsg);

            // An unclosed root element is an XML error rather than a missing file, so it falls
            // back to the call's own unexpected-error code.
            File.WriteAllText(store, "<LogonInfo>");
            Assert.Equal((int)ErrorEnum.UnexpectedErrorGettingInstances, gateway.getInstances(out names).Code);
        }
    }
}
