// Stand-in for the TypeGen package (TypeGen.Core), which no registry here serves: the member-name converters the code uses.
using System.Reflection;

namespace TypeGen.Core.Converters
{
    public interface IMemberNameConverter
    {
        string Convert(string name, MemberInfo memberInfo);
    }

    public class PascalCaseToCamelCaseConverter : IMemberNameConverter
    {
        public string Convert(string name, MemberInfo memberInfo)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}
