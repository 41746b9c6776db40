/*
 * Adds a typed view over ContentString. Content deserializes the JSON on first read and caches the
 * result, and UpdateContentString writes the object back into the string. Setting Content changes
 * only the cache, so UpdateContentString must run before ContentString is persisted or read
 * elsewhere.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;

namespace PriraRen.Server.ContentModel
{
    public abstract class ContentContainerBase<T> : ContentContainerBase
    {
        readonly JsonSerializerSettings settings;
        private T? content;

        public ContentContainerBase()
        {
            // The same camelCase, unindented settings serve both reading and writing, so a
            // property named Note is stored under the key "note".
            settings = new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                },
                Formatting = Formatting.None
            };
        }

        [NotMapped, JsonIgnore, TypeGen.Core.TypeAnnotations.TsIgnore]
        public T Content
        {
            get
            {
                // Deserialization runs only while the cache is null, so later edits to
                // ContentString are not picked up. JSON text "null" yields null and leads to the
                // exception below.
                content ??= JsonConvert.DeserializeObject<T>(ContentString, settings);
                return content ?? throw new InvalidDataException("Kein Content vorhanden");
            }
            set
            {
                content = value;
            }
        }

        public void UpdateContentString()
        {
            //if string is empty or only has empty content we override the whole thing
            if (ContentString.Equals("{}"))
            {
                // Only the exact text "{}" counts as empty; "{ }" or other whitespace variants
                // take the merge path.
                ContentString = JsonConvert.SerializeObject(Content, settings);
                return;
            }
            //we merge the content into the existing string
            JObject contentJObject = JObject.Parse(JsonConvert.SerializeObject(Content, settings));
            JObject contentStringJObject = JObject.Parse(ContentString);
            // The merge keeps keys that exist only in the stored JSON, replaces arrays whole and
            // lets nulls from Content overwrite. For example, stored {"a":1,"x":[1,2],"old":5}
            // merged with {"a":2,"x":[3]} gives {"a":2,"x":[3],"old":5}.
            contentStringJObject.Merge(contentJObject, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Replace,
                MergeNullValueHandling = MergeNullValueHandling.Merge
            });
            // The merged object is re-serialized with the same compact camelCase settings; the
            // cached Content is left as it was.
            ContentString = JsonConvert.SerializeObject(contentStringJObject, settings);
        }
    }
}
