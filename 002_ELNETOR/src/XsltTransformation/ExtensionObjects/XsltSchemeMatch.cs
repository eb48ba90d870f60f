using System.Text.RegularExpressions;


namespace XsltTransformation.ExtensionObjects
{
    /// <summary>
    /// This class has method for SchemeMatching for the input strings
    /// </summary>	
    public class XsltSchemeMatch
    {
        /// <summary>
        /// Method to check whether the required scheme is present
        /// </summary>
        /// <param name="actualScheme">The actualScheme</param>
        /// <param name="filterScheme">The filterScheme</param>
        /// <returns>True or False</returns> 
        public static bool SchemeMatch(string actualScheme, string filterScheme)
        {
            // Unlike RegexMatch, the first argument is the input and filterScheme is the pattern,
            // so the argument order differs between the two helpers.
            return Regex.IsMatch(actualScheme, filterScheme);
        }
    }
}
