/*
 * Derives a badge of at most two characters from a controller name, falling back to "ND".
 * ConvertBack hands the value through unchanged.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace NodeV2.Converters
{
    public class NameToInitialsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var controllerDeviceName = value as string;
            if (controllerDeviceName != null)
            {
                return GetInitials(controllerDeviceName);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        private string GetInitials(string controllerName)
        {
            // Blank names keep ND. So do names where the case-insensitive pattern of hunter or
            // node, followed by optional spaces and digits, matches exactly once: "Node 3" keeps
            // ND, while "Node Node" matches twice and goes on.
            var result = "ND";

            if (!string.IsNullOrWhiteSpace(controllerName) &&
                Regex.Matches(controllerName, @"((?i)(hunter|node)\s*\d*)").Count != 1)
            {
                // Initials are the first character plus the first later character that follows a
                // space or is an ASCII capital: "Back yard" gives "By", "MyGarden" gives "MG", and
                // "garden" gives only "g".
                result = "";
                var prevChar = controllerName[0];
                result += prevChar;

                if (controllerName.Length != 1)
                {
                    for (var i = 1; i < controllerName.Length; i++)
                    {
                        var currChar = controllerName[i];
                        if (result.Length == 2)
                            break;

                        if (prevChar == ' ' && currChar != ' ' ||
                            currChar >= 'A' && currChar <= 'Z')
                        {
                            result += currChar;
                            break;
                        }

                        prevChar = currChar;
                    }
                }
            }

            return result;
        }
    }
}
