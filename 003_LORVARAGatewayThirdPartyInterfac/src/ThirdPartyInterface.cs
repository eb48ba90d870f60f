using System.Xml;
using System.Web.Services.Protocols;
using System.Web.Services;
using LORVARA.Gateway.ThirdParty;
using LORVARA.Gateway.InterfaceTypes;

namespace LORVARA.Gateway.ThirdPartyInterface
{
	/// <summary>
	/// This WebService controls the flow of information and the autorization
	/// to the Gateway server from outside applications.
	/// </summary>
	public class ThirdPartyInterface : System.Web.Services.WebService
	{
		/// <summary>
		/// Location of the logon information data store
		/// </summary>
		private string xmlDataStoreLocation;

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Initializes a new instance of the <see cref="ThirdPartyInterface"/> class.
		/// </summary>
		public ThirdPartyInterface()
		{
			InitializeComponent();
			// The path is relative and is resolved per request through MapPath, so it depends on
			// the location of the requested page within the site.
			xmlDataStoreLocation = @"../config/LogonInfo.xml";
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is never assigned in this class, so it stays null and only the base
			// dispose runs.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Calls the Third Party interface to see if the user with this token is logged on.
		/// The Third Party interface automatically locks out the user after so long, causing
		/// a login requirement
		/// </summary>
		/// <param name="instance">secure instance</param>
		/// <param name="progName">Program name to run</param>
		/// <param name="progId">Program Id to run</param>
		/// <param name="patientKey">Patient key in format of PTTYPE^PTID</param>
		/// <param name="token">session token</param>
		/// <param name="logonPage">Logon page to display</param>
		/// <returns>pass or fail</returns>
		[WebMethod()]
		public bool getLogonPage(string instance, string progName, string progId, string patientKey, string token, out string logonPage)
		{
			bool result = false;
			Acknowledge ack = new Acknowledge();
			// logonPage must be assigned before the call because it is an out parameter; its value
			// after the call comes from the inner interface.
			logonPage = "";
			// The store path is resolved and a new Interface is built on every call; no state is
			// kept between requests.
			Interface myInterface = new Interface( Context.Request.MapPath( xmlDataStoreLocation ) );
			ack = myInterface.getLogonPage(instance, progName, progId, patientKey, token, out logonPage);
			
			
			if( ack.Code == AcknowledgeCode.Success )
			{
				result = true;
			}
			else
			{
				// A non-zero ack.Code becomes a SOAP fault carrying the code, detail and user
				// message; the caller never sees a false return from this method.
				XmlNode errorDetails =
					buildSoapException( ack.Code.ToString(), ack.Detail, ack.UserMsg );
				// The fault code is the unqualified name "Error", so clients cannot tell these
				// failures apart by fault code and must read the Code element in the detail.
				XmlQualifiedName faultCode = new XmlQualifiedName("Error");
				throw new SoapException(ack.UserMsg , faultCode, ack.Source, errorDetails);
			}

			return result;
		}

		/// <summary>
		/// Calls the Third Party interface to get a list of databases
		/// </summary>
		/// <param name="instanceNames">list of names as a result of the call</param>
		/// <returns>pass or fail</returns>
		[WebMethod()]
		public bool getInstances(out string[] instanceNames)
		{
			bool result;
			Interface myInterface = new Interface( Context.Request.MapPath( xmlDataStoreLocation ) );
			Acknowledge ack = myInterface.getInstances(out instanceNames );
			
			if(ack.Code == AcknowledgeCode.Success)
			{
				result = true;
			}
			else
			{
				XmlNode errorDetails = buildSoapException(ack.Code.ToString(),
					ack.Detail,
					ack.UserMsg );
				XmlQualifiedName faultCode = new XmlQualifiedName("Error");
				throw new SoapException(ack.UserMsg , faultCode, ack.Source, errorDetails);
			}

			return result;
		}

		/// <summary>
		/// Calls the Third Party interface to verify the credentials. If successful, it will create a token
		/// specific to this session
		/// </summary>
		/// <param name="username">name from the logon page</param>
		/// <param name="password">password from the logon page</param>
		/// <param name="instance">secure instance</param>
		/// <param name="token">token to identify the session in future instances</param>
		/// <param name="pwdStatusCode">password status (OK, Change, Reset, Denied)</param>
		/// <returns>whether the logon passed</returns>
		[WebMethod()]
		public bool logon(string username, string password, string instance, out string token, out int pwdStatusCode )
		{
			// Out parameters must be assigned before use, and a zero default here means a logon
			// with no status change counts as passed.
			token = "";
			pwdStatusCode = 0;
			Interface myInterface = new Interface( Context.Request.MapPath( xmlDataStoreLocation ) );
			Acknowledge ack;
			ack = myInterface.logon(username, password, instance, out token, out pwdStatusCode );
			bool logonPassed = false;

			// The logon result follows pwdStatusCode alone, not ack.Code; any non-negative status
			// counts as passed, but a non-zero ack.Code still raises a fault below.
			if(pwdStatusCode >= 0)
			{
				logonPassed = true;
			}

			// This check comes after token and pwdStatusCode are set, so on failure the caller
			// gets a SOAP fault instead of those out values.
			if(ack.Code != AcknowledgeCode.Success)
			{
				XmlNode errorDetails = buildSoapException(ack.Code.ToString(),
					ack.Detail,
					ack.UserMsg );
				XmlQualifiedName faultCode = new XmlQualifiedName("Error");
				throw new SoapException(ack.UserMsg , faultCode, ack.Source, errorDetails);
			}

			return logonPassed;
		}

		/// <summary>
		/// Calls the Third Party interface to change the password on the RPCS
		/// </summary>
		/// <param name="username">name from the logon page</param>
		/// <param name="oldpassword">old password</param>
		/// <param name="newpassword">new password</param>
		/// <param name="instance">secure instance</param>
		/// <returns>pass or fail</returns>
		[WebMethod()]
		public bool changePassword(string username, string oldpassword, string newpassword, string instance)
		{
			bool result;
			Interface myInterface = new Interface( Context.Request.MapPath( xmlDataStoreLocation ) );
			Acknowledge ack = myInterface.changePassword( username, oldpassword, newpassword, instance);
			
			if(ack.Code == AcknowledgeCode.Success)
			{
				result = true;
			}
			else
			{
				XmlNode errorDetails = buildSoapException(ack.Code.ToString(),
					ack.Detail,
					ack.UserMsg );
				XmlQualifiedName faultCode = new XmlQualifiedName("Error");
				throw new SoapException(ack.UserMsg , faultCode, ack.Source, errorDetails);
			}

			return result;
		}

		/// <summary>
		/// Builds the exception element for the soap envelope
		/// </summary>
		/// <param name="Code">Error Code number</param>
		/// <param name="Details">Error details</param>
		/// <param name="UserMsg">User message (summary)</param>
		/// <returns>XML object for the Soap exception</returns>
		public XmlNode buildSoapException(string Code, string Details, string UserMsg)
		{
			// The returned node is owned by a new document made for each fault, so separate faults
			// never share nodes.
			XmlDocument xmlDoc = new XmlDocument();
			// The outer element must use SoapException.DetailElementName so that the serializer
			// puts it in the fault's detail element.
			XmlNode exceptionNode = xmlDoc.CreateNode(XmlNodeType.Element,
				SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
			XmlNode errorDetails, code, detail, userMsg;
			errorDetails = xmlDoc.CreateNode(XmlNodeType.Element, "ErrorDetails", "http://tempuri.org/");
			code = xmlDoc.CreateNode(XmlNodeType.Element, "Code", "http://tempuri.org/");
			detail = xmlDoc.CreateNode(XmlNodeType.Element, "Detail", "http://tempuri.org/");
			userMsg = xmlDoc.CreateNode(XmlNodeType.Element, "UserMsg", "http://tempuri.org/");

			// Children are appended before their text is set; order matters only for the element
			// order Code, Detail, UserMsg seen by clients.
			errorDetails.AppendChild(code);
			errorDetails.AppendChild(detail);
			errorDetails.AppendChild(userMsg);

			// InnerText escapes markup in the messages, so any text in the acknowledgement comes
			// through as plain text.
			code.InnerText = Code;
			detail.InnerText = Details;
			userMsg.InnerText = UserMsg;
			exceptionNode.AppendChild(errorDetails);
			return exceptionNode;
		}

	}
}
