using System.Text.RegularExpressions;


namespace XsltTransformation.ExtensionObjects
{
    /// <summary>
    /// This class has method for regular expression matching for the input strings
    /// </summary>	
    public class XsltRegularExpression
    {
        /// <summary>
        /// Method to check whether the regular expression is present
        /// </summary>
        /// <param name="filterValue">The filtervalue to be matched</param>
        /// <param name="actualValue">The actualvalue to be compared</param>
        /// <returns>True or False</returns> 
        public static bool RegexMatch(string filterValue, string actualValue)
        {
            // filterValue is the pattern and actualValue the input, so the match can be anywhere
            // in actualValue unless the pattern is anchored.
            return Regex.IsMatch(actualValue, filterValue);
        }
    }
}
