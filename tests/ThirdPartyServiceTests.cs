/*
 * Runs the web service as a separate process and calls its methods over HTTP with hand-built SOAP
 * envelopes. ServiceFixture finds the solution root, picks a free loopback port, starts the start
 * script, waits for its Serving line and then for the WSDL to answer. xUnit builds the fixture
 * once for the test class and disposes it afterwards, so all tests share one running service and
 * one data store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace LORVARA.Tests
{
    /// <summary>
    /// Starts the service with the README's start command and stops it after the tests.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        readonly Process script;
        public readonly string Address;

        public ServiceFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the directory holding the solution file, which
            // the script path and working directory are relative to.
            while (!File.Exists(Path.Combine(root, "LORVARA.slnx")))
            {
                // Trimming the trailing slash makes GetDirectoryName move up one directory instead
                // of only dropping the slash.
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // Port 0 lets the system pick a free port; the listener stops at once so the service
            // can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = "http://127.0.0.1:" + port + "/services/ThirdPartyInterface.asmx";

            ProcessStartInfo start = new ProcessStartInfo("bash", "003_LORVARAGatewayThirdPartyInterfac/start.sh " + port);
            start.WorkingDirectory = root;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            script = Process.Start(start);
            string line;
            // Skips output until the line announcing this address; a null line means the output
            // ended first, which the assert reports.
            while ((line = script.StandardOutput.ReadLine()) != null && !line.StartsWith("Serving " + Address))
            {
            }
            Assert.NotNull(line);
            // Keeps reading the rest of the output in the background so a full pipe cannot block
            // the script.
            script.StandardOutput.ReadToEndAsync();
            // Polls the WSDL once a second; the filter catches failures while tries is below 120,
            // so the attempt with tries at 120 rethrows, after 121 attempts in all.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    WebRequest wsdl = WebRequest.Create(Address + "?wsdl");
                    wsdl.Proxy = null;
                    wsdl.GetResponse().Close();
                    break;
                }
                catch (WebException) when (tries < 120)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        public XmlDocument Call(string method, string parameters)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Address);
            request.Proxy = null;
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + method + "\"");
            // Parameters are spliced in as raw XML, so callers write child elements and must
            // escape any markup themselves.
            byte[] body = Encoding.UTF8.GetBytes("<?xml version='1.0' encoding='utf-8'?>"
                + "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body>"
                + "<" + method + " xmlns='http://tempuri.org/'>" + parameters + "</" + method + "></soap:Body></soap:Envelope>");
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            WebResponse response;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // A SOAP fault arrives with an HTTP error status, which throws, but its response
                // still carries the fault envelope, so the body is read either way.
                response = ex.Response;
            }
            XmlDocument answer = new XmlDocument();
            using (response)
            {
                answer.Load(response.GetResponseStream());
            }
            return answer;
        }

        public void Dispose()
        {
            // Sends SIGTERM to the script and waits for kill itself to finish, then gives the
            // script up to 30 seconds to exit.
            Process.Start("kill", "-TERM " + script.Id).WaitForExit();
            script.WaitForExit(30000);
        }
    }

    public class ThirdPartyServiceTests : IClassFixture<ServiceFixture>
    {
        readonly ServiceFixture service;

        public ThirdPartyServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        static string Text(XmlDocument answer, string name)
        {
            // First element with that local name in document order, namespaces ignored; InnerText
            // joins all text below it.
            XmlNode node = answer.SelectSingleNode("//*[local-name()='" + name + "']");
            return node == null ? null : node.InnerText;
        }

        string Logon(string username, string password, string instance)
        {
            XmlDocument answer = service.Call("logon",
                "<username>" + username + "</username><password>" + password + "</password><instance>" + instance + "</instance>");
            Assert.Equal("true", Text(answer, "logonResult"));
            return Text(answer, "token");
        }

        [Fact]
        public void GetInstancesListsTheStoresInstances()
        {
            XmlDocument answer = service.Call("getInstances", "");
            Assert.Equal("true", Text(answer, "getInstancesResult"));
            // InnerText joins the array's string elements, so the LIVE and TRAINING instances read
            // as one string.
            Assert.Equal("LIVETRAINING", Text(answer, "instanceNames"));
        }

        [Fact]
        public void LogonGivesATokenAndThePasswordStatus()
        {
            XmlDocument answer = service.Call("logon", "<username>akhan</username><password>Welcome1</password><instance>LIVE</instance>");
            Assert.Equal("true", Text(answer, "logonResult"));
            // 32 characters is the GUID in N form, hex digits without hyphens; status 2 is the
            // user's stored Reset status.
            Assert.Equal(32, Text(answer, "token").Length);
            Assert.Equal("2", Text(answer, "pwdStatusCode"));
        }

        [Fact]
        public void GetLogonPageIsEmptyForALiveTokenAndTheLogonPageWithout()
        {
            string token = Logon("jsmith", "Spring2026", "LIVE");
            string call = "<instance>LIVE</instance><progName>Diabetes</progName><progId>42</progId><patientKey>CHI^0101501234</patientKey>";

            XmlDocument answer = service.Call("getLogonPage", call + "<token>" + token + "</token>");
            Assert.Equal("true", Text(answer, "getLogonPageResult"));
            Assert.Equal("", Text(answer, "logonPage"));
            answer = service.Call("getLogonPage", call + "<token></token>");
            // EscapeDataString turns the caret in the patient key into %5E.
            Assert.Equal("http://localhost/live/Logon.aspx?instance=LIVE&progName=Diabetes&progId=42&patientKey=CHI%5E0101501234",
                Text(answer, "logonPage"));
        }

        [Fact]
        public void ChangedPasswordIsTheOneThatLogsOn()
        {
            XmlDocument answer = service.Call("changePassword",
                "<username>trainer</username><oldpassword>Practice1</oldpassword><newpassword>Practice2</newpassword><instance>TRAINING</instance>");
            Assert.Equal("true", Text(answer, "changePasswordResult"));
            // The store is shared by this class's tests, so the change lasts for the run; no other
            // test here logs on as this user.
            Logon("trainer", "Practice2", "TRAINING");
        }

        [Fact]
        public void ErrorReachesTheCallerAsASoapFaultWithItsCode()
        {
            // A wrong password comes back as a SOAP Fault holding Code 20804 and the refusal's
            // message as UserMsg.
            XmlDocument answer = service.Call("logon", "<username>jsmith</username><password>wrong</password><instance>LIVE</instance>");
            Assert.NotNull(answer.SelectSingleNode("//*[local-name()='Fault']"));
            Assert.Equal("20804", Text(answer, "Code"));
            Assert.Equal("The user name or password is incorrect.", Text(answer, "UserMsg"));
        }
    }
}
