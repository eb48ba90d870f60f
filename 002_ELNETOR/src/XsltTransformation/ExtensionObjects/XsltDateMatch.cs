using System;

namespace XsltTransformation.ExtensionObjects
{
    /// <summary>
    /// This class has method for DateMatching for the input dates 
    /// </summary>	
    public class XsltDateMatch
    {
        /// <summary>
        /// Method to check whether the date range is present in the policy against the actual date
        /// </summary>
        /// <param name="days">No of days</param>
        /// <param name="date">The date to be compared with today</param>
        /// <returns>True or False</returns> 
        public static bool DateMatch(string days, string date)
        {
            bool result = false;
            // An empty date never matches and is never parsed or compared.
            if (date.Length > 0)
            {
                // Today's date at midnight minus the parsed date, so a future date gives a
                // negative span; e.g. a date ten days ago gives 10.
                System.TimeSpan result1 = System.DateTime.Now.Date - System.DateTime.Parse(date);
                // The range is inclusive and has no lower bound: with days "30", ages 0 to 30 and
                // any future date match.
                result = result1.TotalDays <= System.Convert.ToInt32(days);               

            }

            return result;
        }
    }
}
