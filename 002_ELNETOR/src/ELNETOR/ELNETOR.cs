/*
 * Exposes a COM-callable entry point that passes protocol XML, patient-details XML and file paths
 * to a new Patient, then returns its acknowledgement together with the data-entry XML it produces.
 */
#region USING DIRECTIVES

using System.Runtime.InteropServices;
using LORVARA.Gateway.InterfaceTypes;

#endregion

namespace ELNETOR
{
    #region INTERFACE

    [Guid("CB6877E3-E1D5-4e68-8D37-7A90BCB10071")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWebApp
    {
        /// <summary>
        /// DispId 1 is the dispatch id that late-bound COM callers use to reach this method.
        /// </summary>
        [DispId(1)]
        Acknowledge ProcessPatientInformation(string protocolXml, string patientDetailsXml, string applicationName, string prepopulationXMLPath, string filterXSLTPath, out string dataEntryXml);
    }
    #endregion

    public class PrePopulate : CommonGateway, IWebApp
    {
        private Acknowledge m_objAck;

        public Acknowledge Acknowledgement
        {
            get { return m_objAck; }
            set { m_objAck = value; }
        }
        public Acknowledge ProcessPatientInformation(string protocolXml, string patientDetailsXml, string applicationName, string prepopulationXMLPath, string filterXSLTPath, out string DataEntryXml)
        {
            Patient p = new Patient();
            // The result is also stored in Acknowledgement, so it stays readable after the call
            // until the next call replaces it.
            Acknowledgement = p.ProcessDetails(protocolXml, patientDetailsXml, applicationName, prepopulationXMLPath, filterXSLTPath, out DataEntryXml);
            return Acknowledgement;
        }
    }
}
