/*
 * Resolves built-in tokens. ME becomes the current user's name and NOW becomes the local time. Any
 * other name, for example TODAY, gives an empty string, so its token vanishes from the document.
 */
using Microsoft.SharePoint;
using System;
using System.Globalization;

namespace SP.Exporters.Extractors
{
    public class StandardTokenValueExtractor : IStandardTokenValueExtractor
    {
        public string GetFieldValue(string standardTokenField, string format)
        {
            string returnValue = standardTokenField;
            switch (returnValue)
            {
                case "ME":                    
                    // This relies on SPContext.Current, which exists only inside a SharePoint
                    // request.
                    returnValue = SPContext.Current.Web.CurrentUser.Name;
                    break;
                case "NOW":
                    // Without a format, the culture's default date and time pattern is used.
                    returnValue = String.IsNullOrEmpty(format) ? DateTime.Now.ToString(CultureInfo.CurrentUICulture) : DateTime.Now.ToString(format, CultureInfo.CurrentUICulture);
                    break;
                default:
                    returnValue =  string.Empty;
                    break;
            }
            return returnValue;
        }
    }
}
