using System;
using System.IO;
using System.Xml;
using LORVARA.Gateway.InterfaceTypes;

namespace LORVARA.Gateway.ThirdParty
{
	/// <summary>
	/// The third party interface behind the web service. It keeps the instances, their users and
	/// the logon sessions in the logon information data store (LogonInfo.xml), which it reads on
	/// every call, as the service builds a new Interface for each request.
	/// </summary>
	public class Interface
	{
		/// <summary>
		/// Password status returned by logon when the user is refused.
		/// </summary>
		private const int PasswordStatusDenied = -1;
		/// <summary>
		/// Password status of a user whose password needs no change.
		/// </summary>
		private const string PasswordStatusOK = "0";

		private string dataStoreLocation;

		public Interface(string dataStoreLocation)
		{
			this.dataStoreLocation = dataStoreLocation;
		}

		/// <summary>
		/// Gets the names of the instances in the data store.
		/// </summary>
		public Acknowledge getInstances(out string[] instanceNames)
		{
			Acknowledge ack = new Acknowledge();
			instanceNames = new string[0];
			try
			{
				XmlNodeList names = Load().SelectNodes("/LogonInfo/instance/@name");
				instanceNames = new string[names.Count];
				for (int i = 0; i < names.Count; i++)
				{
					instanceNames[i] = names[i].Value;
				}
			}
			catch (Exception ex)
			{
				Fail(ack, ex, ErrorEnum.UnexpectedErrorGettingInstances);
			}
			return ack;
		}

		/// <summary>
		/// Checks the user's password for the instance and starts a session, whose token is
		/// returned with the user's password status (0 OK, 1 Change, 2 Reset; -1 Denied).
		/// </summary>
		public Acknowledge logon(string username, string password, string instance, out string token, out int pwdStatusCode)
		{
			Acknowledge ack = new Acknowledge();
			token = "";
			pwdStatusCode = PasswordStatusDenied;
			try
			{
				XmlDocument store = Load();
				XmlElement user = CheckUser(FindInstance(store, instance), username, password);
				XmlElement session = store.CreateElement("session");
				session.SetAttribute("token", Guid.NewGuid().ToString("N"));
				session.SetAttribute("instance", instance);
				session.SetAttribute("user", username);
				session.SetAttribute("lastUsed", Now());
				store.DocumentElement.AppendChild(session);
				store.Save(dataStoreLocation);
				token = session.GetAttribute("token");
				pwdStatusCode = int.Parse(user.GetAttribute("passwordStatus"));
			}
			catch (Exception ex)
			{
				Fail(ack, ex, ErrorEnum.UnexpectedErrorLoggingOn);
			}
			return ack;
		}

		/// <summary>
		/// An empty logonPage when the token's session on the instance is live (its last use is
		/// renewed); otherwise the instance's logon page address for the program and patient.
		/// </summary>
		public Acknowledge getLogonPage(string instance, string progName, string progId, string patientKey, string token, out string logonPage)
		{
			Acknowledge ack = new Acknowledge();
			logonPage = "";
			try
			{
				XmlDocument store = Load();
				XmlElement instanceNode = FindInstance(store, instance);
				if (string.IsNullOrEmpty(progName))
				{
					throw new Refusal(ErrorEnum.MissingApplicationName, "No program name was given.");
				}
				if (string.IsNullOrEmpty(progId))
				{
					throw new Refusal(ErrorEnum.MissingProgId, "No program id was given.");
				}
				XmlElement session = null;
				foreach (XmlElement candidate in store.SelectNodes("/LogonInfo/session"))
				{
					if (candidate.GetAttribute("token") == token && candidate.GetAttribute("instance") == instance)
					{
						session = candidate;
					}
				}
				TimeSpan timeout = TimeSpan.FromMinutes(int.Parse(instanceNode.GetAttribute("timeout")));
				if (session != null && DateTime.UtcNow - XmlConvert.ToDateTime(session.GetAttribute("lastUsed"), XmlDateTimeSerializationMode.Utc) <= timeout)
				{
					session.SetAttribute("lastUsed", Now());
					store.Save(dataStoreLocation);
				}
				else
				{
					logonPage = instanceNode.GetAttribute("logonPage") + "?instance=" + Uri.EscapeDataString(instance)
						+ "&progName=" + Uri.EscapeDataString(progName) + "&progId=" + Uri.EscapeDataString(progId)
						+ "&patientKey=" + Uri.EscapeDataString(patientKey ?? "");
				}
			}
			catch (Exception ex)
			{
				Fail(ack, ex, ErrorEnum.UnexpectedErrorGettingLogonPage);
			}
			return ack;
		}

		/// <summary>
		/// Checks the old password as logon does and stores the new one, setting the status to OK.
		/// </summary>
		public Acknowledge changePassword(string username, string oldpassword, string newpassword, string instance)
		{
			Acknowledge ack = new Acknowledge();
			try
			{
				XmlDocument store = Load();
				XmlElement user = CheckUser(FindInstance(store, instance), username, oldpassword);
				if (string.IsNullOrEmpty(newpassword))
				{
					throw new Refusal(ErrorEnum.PasswordTooShort, "The new password is empty.");
				}
				if (newpassword == oldpassword)
				{
					throw new Refusal(ErrorEnum.PasswordIsSameAsOldPassword, "The new password is the same as the old one.");
				}
				user.SetAttribute("password", newpassword);
				user.SetAttribute("passwordStatus", PasswordStatusOK);
				store.Save(dataStoreLocation);
			}
			catch (Exception ex)
			{
				Fail(ack, ex, ErrorEnum.UnexpectedErrorChangingUserPassword);
			}
			return ack;
		}

		private XmlDocument Load()
		{
			XmlDocument store = new XmlDocument();
			store.Load(dataStoreLocation);
			return store;
		}

		private static string Now()
		{
			return XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc);
		}

		private static XmlElement FindInstance(XmlDocument store, string instance)
		{
			if (string.IsNullOrEmpty(instance))
			{
				throw new Refusal(ErrorEnum.MissingInstanceName, "No instance was named.");
			}
			foreach (XmlElement instanceNode in store.SelectNodes("/LogonInfo/instance"))
			{
				if (instanceNode.GetAttribute("name") == instance)
				{
					return instanceNode;
				}
			}
			throw new Refusal(ErrorEnum.UnexpectedErrorValidatingInstance, "There is no instance named " + instance + ".");
		}

		private static XmlElement CheckUser(XmlElement instanceNode, string username, string password)
		{
			foreach (XmlElement user in instanceNode.SelectNodes("user"))
			{
				if (user.GetAttribute("name") == username && user.GetAttribute("password") == password)
				{
					if (user.GetAttribute("active") != "true")
					{
						throw new Refusal(ErrorEnum.NoActiveUserwithUserNamePasswordCombination, "This user is not active.");
					}
					return user;
				}
			}
			throw new Refusal(ErrorEnum.IncorrectUsernamePasswordCombination, "The user name or password is incorrect.");
		}

		/// <summary>
		/// Fills the acknowledgement from a refusal, a missing data store, or else the call's
		/// unexpected error.
		/// </summary>
		private static void Fail(Acknowledge ack, Exception ex, ErrorEnum unexpected)
		{
			ErrorEnum code = unexpected;
			string userMsg = "The request could not be completed.";
			if (ex is Refusal)
			{
				code = ((Refusal)ex).Code;
				userMsg = ex.Message;
			}
			else if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
			{
				code = ErrorEnum.CannotFindConfig;
				userMsg = "The logon information could not be found.";
			}
			ack.Code = (int)code;
			ack.Detail = code + ": " + ex.Message;
			ack.Source = ex.Source;
			ack.UserMsg = userMsg;
		}

		private class Refusal : Exception
		{
			public readonly ErrorEnum Code;

			public Refusal(ErrorEnum code, string message) : base(message)
			{
				Code = code;
			}
		}
	}
}
