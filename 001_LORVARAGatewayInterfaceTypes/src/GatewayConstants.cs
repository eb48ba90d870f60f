/*
 * Gathers shared constants: the error code base, the zero-date text that Attachment parses, an id
 * scheme, a config file path and the service and message XML namespaces. Acknowledge's success
 * code and a request for one extra item of information sit beside them.
 */
using System;

namespace LORVARA.Gateway.InterfaceTypes
{
    public class GatewayConstants
    {
        /// <summary>
        /// ErrorEnum's capability codes equal this base plus the missing-capability bits, for
        /// example 20006 = 20000 + 2 + 4.
        /// </summary>
        public const int ERROR_ENUM_START = 20000;
        /// <summary>
        /// Attachment parses this text for its zero upload time.
        /// </summary>
        public const string ZERO_DATE_STRING = "01/Jan/1753";
        public const string ID_SCHEME = "CHI";
        public const string CONFIG_FILE_DIR = @"D:\PVCS Workfiles\LORVARA Gateway .NET\Gateway\GatewayConfig.xml";
        public const string ServiceNS = @"http://www.show.scot.nhs.uk/lorvara/gateway/messaging";
        public const string GeneralNS = @"http://www.show.scot.nhs.uk/isd/General";
        public const string ReferralNS = @"http://www.show.scot.nhs.uk/isd/Referral";
        public const string DischargeNS = @"http://www.show.scot.nhs.uk/isd/Discharge";
        public const string TypeNS = @"http://www.show.scot.nhs.uk/lorvara/gateway/messaging/type";
    }

    public class AcknowledgeCode
    {
        /// <summary>
        /// The Acknowledge.Code of a call that succeeded.
        /// </summary>
        public const int Success = 0;
    }

    public class ExtraInfoRequest
    {
        public String InfoName;
        public int MessageType;
        /// <summary>
        /// Sets MessageType to 0, which matches neither MessageTypes value (1 or 2).
        /// </summary>
        public ExtraInfoRequest()
        {
            InfoName = "";
            MessageType = 0;
        }
    }
}
