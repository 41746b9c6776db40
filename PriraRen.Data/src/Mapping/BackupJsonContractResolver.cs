/*
 * Drops from JSON every property carrying JsonIgnoreForBackupAttribute, directly or through
 * inheritance, so such members are neither written nor read.
 */
using Newtonsoft.Json.Serialization;

namespace PriraRen.Server.Mapping;

public class BackupJsonContractResolver : DefaultContractResolver
{
    protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);

        // If AttributeProvider is null the whole expression is null, the pattern fails and the
        // property keeps its default contract.
        if (property.AttributeProvider?.GetAttributes(typeof(JsonIgnoreForBackupAttribute), true).FirstOrDefault()
            is JsonIgnoreForBackupAttribute)
        {
            property.ShouldSerialize = instance => false;
            property.Ignored = true;
        }

        return property;
    }
}
