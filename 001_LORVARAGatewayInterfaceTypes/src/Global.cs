using System;
using System.Xml.Serialization;

namespace LORVARA.Gateway.InterfaceTypes
{
    /// <summary>
    /// The numeric values are passed as ints elsewhere, for example ExtraInfoRequest.MessageType,
    /// so they must not be renumbered.
    /// </summary>
    public enum MessageTypes
    {
        ReferralMsgType = 1,
        DischargeMsgType = 2
    }

    public enum EntityInfoType
    {
        AttachmentEmailAddress = 2,
        GmcCode = 3,
        SpecialtyReference = 4,
        HcpCode = 5,
        LocationCode = 6,
        StoreUrl = 7,
        GuidanceUrl = 8,
        ViewAttachmentCapability = 9
    }

    /// <summary>
    /// Its values match the same-named EntityInfoType members (2 and 9), so both enums must change
    /// together.
    /// </summary>
    public enum EntityExtraType
    {
        CanReceiveAttachments = 9,
        AttachmentEmailAddress = 2,
    }

    /// <summary>
    /// These are bit flags. The CAP_ values are unions of their MAKE and ACCEPT pairs, for example
    /// 4 | 8 = 12.
    /// </summary>
    public enum EntityCapabilityType
    {
        MAKE_REFERRAL = 1,
        ACCEPT_REFERRAL = 2,
        CAP_REFERRALS = 3,  //Mix of MAKE and ACCEPT referral
        MAKE_DISCHARGE = 4,
        ACCEPT_DISCHARGE = 8,
        CAP_DISCHARGES = 12,  //Mix of MAKE and ACCEPT discharge
        MAKE_REFERRAL_REDIRECT = 16,
        ACCEPT_REFERRAL_REDIRECT = 32,
        CAP_REFERRAL_REDIRECT = 48 //Mix of MAKE and ACCEPT referral redirect
    }

    /// <summary>
    /// These are bit flags, one bit per permission, and a user's rights are the OR of them.
    /// </summary>
    public enum UserCapabilityType
    {
        User = 1 << 0, // 1, User maintenance
        Protocol = 1 << 1, // 2. Protocol maintenance
        Directory = 1 << 2, // 4. Directory maintenance
        News = 1 << 3, // 8. News maintenance
        Report = 1 << 4, // 16. Access to Gateway reports
        Store = 1 << 5, // 32. Ability to view and delete messages from store
        Support = 1 << 6, // 64. Ability to use support features in Gateway
        ViewDirectory = 1 << 7, // 128. Ability to view the directory
        Status = 1 << 8, // 256. Ability to view and change Gateway status
        Urls = 1 << 9, //512. Ability to view the URLs of other Gateways
        DeadMessages = 1 << 10, //1024. Ability to view and delete dead messages.
        /// <summary>
        /// 0x7FF sets the low 11 bits, covering User through DeadMessages. A new flag added above
        /// bit 10 is not included in Admin unless this value is widened.
        /// </summary>
        Admin = 0x7FF // 2047. Any of the above.
    }

    /// <summary>
    /// Acknowledge is the SOAP result of a call. Code 0 is the default, and the ErrorEnum values
    /// start at 20000 and up.
    /// </summary>
    [Serializable,
    SoapType("Acknowledge","http://www.show.scot.nhs.uk/lorvara/gateway/messaging/type")]
    public class Acknowledge
    {
        int m_intErrorCode;
        string m_strErrorDetail;
        string m_strSource;
        string m_strUserMessage;
        /// <summary>
        /// The strings start empty rather than null, so the serialized form always carries each
        /// element.
        /// </summary>
        public Acknowledge()
        {
            m_intErrorCode = 0;
            m_strErrorDetail = "";
            m_strUserMessage = "";
            m_strSource = "";
        }
        public int Code
        {
            get
            {
                return m_intErrorCode;
            }
            set
            {
                m_intErrorCode = value;
            }
        }
        public string Detail
        {
            get
            {
                return m_strErrorDetail;
            }
            set
            {
                m_strErrorDetail = value;
            }
        }
        public string Source
        {
            get
            {
                return m_strSource;
            }
            set
            {
                m_strSource = value;
            }
        }
        public string UserMsg
        {
            get
            {
                return m_strUserMessage;
            }
            set
            {
                m_strUserMessage = value;
            }
        }
    }
}
