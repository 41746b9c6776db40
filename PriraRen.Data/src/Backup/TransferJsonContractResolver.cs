/*
 * Hides from JSON every property marked with JsonIgnoreForGuiAttribute, whether declared on the
 * member or inherited, and leaves all other properties as the default resolver builds them.
 */
using Newtonsoft.Json.Serialization;
namespace PriraRen.Server.Backup;
public class TransferJsonContractResolver : DefaultContractResolver
{
    protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);

        if (property.AttributeProvider?.GetAttributes(typeof(Mapping.JsonIgnoreForGuiAttribute), true).FirstOrDefault()
         is Mapping.JsonIgnoreForGuiAttribute)
        {
            // Setting Ignored as well keeps the property from being read back on deserialization,
            // not only from being written.
            property.ShouldSerialize = instance => false;
            property.Ignored = true;
        }

        return property;
    }
}
