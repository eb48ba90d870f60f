using System.Runtime.InteropServices;

namespace ELNETOR
{
	/// <summary>
	/// This is the class WebAppServices, which contains methods to do the VELTETRA Web Application functionalities.
	/// </summary>
	/// <id>6F0EA284-6B68-48CD-8AB7-77384E49D86C</id>
	/// <progid>ELNETOR.WebApplication</progid>
	[ClassInterface(ClassInterfaceType.None),Guid("6F0EA284-6B68-48CD-8AB7-77384E49D86C"),ProgId("ELNETOR.WebApplication")]
	public class WebAppServices : IWebApp 
	{
		#region Public Members
		/// <summary>
		/// Processes the protocol XML and returns the dataentry XML
		/// </summary>
		/// <param name="protocolXml">Protocol Xml which defines the GUI settings</param>
		/// <param name="patientDetailsXml">Patient Demographic information as XML</param>
        /// <param name="applicationName">Name of the application</param>
		/// <param name="prepopulationXMLPath">Physical path of the prepopulation transformation Xslt</param>
		/// <param name="filterXSLTPath">Physical path of the Filter Expression Xslt</param>
		/// <param name="dataEntryXml">Output dataEntryXml</param>
		/// <returns>SucessStatus</returns>
		public LORVARA.Gateway.InterfaceTypes.Acknowledge ProcessPatientInformation(string protocolXml, string patientDetailsXml,
            string applicationName, string prepopulationXMLPath, string filterXSLTPath, out string dataEntryXml)
		{
			// The acknowledgement returned comes either from a freshly constructed Acknowledge or
			// from the PrePopulate call, never from any other source.
			LORVARA.Gateway.InterfaceTypes.Acknowledge acknowledgement;
            PrePopulate prepopulate = new PrePopulate();
			// Assigned before anything else so the out parameter holds an empty string rather than
			// null if prepopulation is skipped.
			dataEntryXml = "";
			acknowledgement = new LORVARA.Gateway.InterfaceTypes.Acknowledge();
			// Prepopulation runs only when a newly constructed Acknowledge reports Success;
			// otherwise that fresh acknowledgement is returned unchanged and dataEntryXml stays
			// empty.
			if (acknowledgement.Code == LORVARA.Gateway.InterfaceTypes.AcknowledgeCode.Success)
			{
				acknowledgement = prepopulate.ProcessPatientInformation(protocolXml, patientDetailsXml, applicationName, prepopulationXMLPath, filterXSLTPath, out dataEntryXml);
			}
			return acknowledgement;
		}
		#endregion	
	}	
}
