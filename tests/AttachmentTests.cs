/*
 * Checks that a new Attachment's UploadTime equals a fixed early date while the thread's culture
 * uses a non-Gregorian calendar.
 */
using System;
using System.Globalization;
using System.Threading;
using LORVARA.Gateway.InterfaceTypes;
using Xunit;

namespace LORVARA.Tests
{
    public class AttachmentTests
    {
        [Fact]
        public void NewAttachmentHasTheZeroUploadTimeInACultureWithAnotherCalendar()
        {
            // Saved so the finally block can put it back, since the culture belongs to the thread
            // and would otherwise carry into later tests on it.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ar-SA");
                Assert.Equal(new DateTime(1753, 1, 1), new Attachment().UploadTime);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
