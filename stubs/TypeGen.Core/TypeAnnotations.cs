// Stand-in for the TypeGen package (TypeGen.Core), which no registry here serves.
// Only the annotations the code uses; they mark classes and members for TypeScript export and do nothing at run time.
using System;

namespace TypeGen.Core.TypeAnnotations
{
    public enum TsPrimaryType
    {
        String
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ExportTsInterfaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ExportTsClassAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class TsIgnoreBaseAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class TsCustomBaseAttribute : Attribute
    {
        public TsCustomBaseAttribute(string @base, string importPath)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TsIgnoreAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TsOptionalAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TsNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TsTypeAttribute : Attribute
    {
        public TsTypeAttribute(TsPrimaryType primaryType)
        {
        }

        public TsTypeAttribute(string typeName)
        {
        }

        public string? ImportPath { get; set; }
    }
}
