/*
 * Converts member names to camel case, passing them to the library PascalCaseToCamelCaseConverter
 * but first handling names that start with two capital letters.
 */
using System.Reflection;
using TypeGen.Core.Converters;

namespace PriraRen.Server
{
    public class CorrectPascalCaseToCamelCaseConverter : IMemberNameConverter
    {
        private PascalCaseToCamelCaseConverter converter = new();

        public CorrectPascalCaseToCamelCaseConverter()
        {
            
        }
        public string Convert(string name, MemberInfo memberInfo)
        {
            // For "IDNumber", lowercase the first letter and pass "DNumber" to the library
            // converter.
            if (name.Length >= 2 && name.Substring(0,2).ToUpper() == name.Substring(0, 2))
            {
                return name.Substring(0,1).ToLower() + converter.Convert(name.Substring(1), memberInfo);
            }
            return converter.Convert(name, memberInfo);
        }
    }
}
