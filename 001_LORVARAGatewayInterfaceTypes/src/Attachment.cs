/*
 * Carries one uploaded file and its metadata as a SOAP type in the gateway messaging type
 * namespace. FileType and UploadTime are marked SoapIgnore, so SOAP serialisation leaves them out.
 * Content starts null, while the name and numbers start empty or zero and the upload time starts
 * at the zero date.
 */
using System;
using System.Xml.Serialization;

namespace LORVARA.Gateway.InterfaceTypes
{
    [Serializable,
    SoapType("Attachment","http://www.show.scot.nhs.uk/lorvara/gateway/messaging/type")]
    public class Attachment
    {
        /// <summary>
        /// Stays null until Content is set, because the constructor gives it no default, so readers
        /// of Content must allow for null.
        /// </summary>
        byte [] m_arrContent;
        string m_strFileName;
        /// <summary>
        /// Set on its own, with nothing in this class tying it to Content.Length, so the two can
        /// disagree.
        /// </summary>
        long m_lngFileSize;
        long m_lngMessageId;
        int m_intFileType;
        DateTime m_dtUploadTime;
        public Attachment()
        {
            m_strFileName = "";
            m_lngFileSize = 0;
            m_lngMessageId = 0;
            m_intFileType = 0;
            // The zero date, 1753, stands for "no upload time yet". The day-month-year text is
            // parsed with the invariant culture.
            m_dtUploadTime = System.DateTime.Parse(GatewayConstants.ZERO_DATE_STRING, System.Globalization.CultureInfo.InvariantCulture);
        }

        public string FileName
        {
            get
            {
                return m_strFileName;
            }
            set
            {
                m_strFileName = value;
            }
        }
        public long FileSize
        {
            get
            {
                return m_lngFileSize;
            }
            set
            {
                m_lngFileSize = value;
            }
        }
        [SoapIgnore()]
        public int FileType
        {
            get
            {
                return m_intFileType;
            }
            set
            {
                m_intFileType = value;
            }
        }
        [SoapIgnore()]
        public DateTime UploadTime
        {
            get
            {
                return m_dtUploadTime;
            }
            set
            {
                m_dtUploadTime = value;
            }
        }
        public long MessageId
        {
            get
            {
                return m_lngMessageId;
            }
            set
            {
                m_lngMessageId = value;
            }
        }
        public byte[] Content
        {
            get
            {
                return m_arrContent;
            }
            set
            {
                // Stores the caller's array reference without copying it, so later changes to that
                // array show through Content.
                m_arrContent = value;
            }
        }
    }
}
