/*
 * Copies objects by reflection into new instances of the same runtime type, and copies Zeugnis
 * containers into another Zeugnissatz. CloneObject assigns strings and value types directly and
 * recurses into other property values and list elements. ShouldCopy and HasSetter decide which
 * properties get written. CopyZeugnis builds a fresh container, optionally carries over the
 * content string, clears two content fields and writes the content back.
 */
using PriraRen.Server.ContentModel;
using System;
using System.Linq;
using System.Reflection;

namespace PriraRen.Server.Jahrgang.Weiterfuehren
{
    public class RenvodorKopierer
    {

        /// <summary>
        /// A property is skipped if it carries RenvodorDoNotCopyAttribute.
        /// </summary>
        protected static bool ShouldCopy(System.Reflection.PropertyInfo propertyInfo)
        {
            bool doCopy = true;
            propertyInfo.GetCustomAttributes().ToList().ForEach(attr =>
            {
                if (attr is RenvodorDoNotCopyAttribute)
                {
                    doCopy = false;
                }
            });
            return doCopy;
        }


        protected static bool HasSetter(System.Reflection.PropertyInfo propertyInfo)
        {
            bool hasSetter = true;
            // GetSetMethod() without arguments returns only a public setter, so a property whose
            // setter is private or protected counts as having none and is skipped.
            if (propertyInfo.GetSetMethod() == null)
            {
                hasSetter = false;
            }
            return hasSetter;
        }

        public static object? CloneObject(object? objSource)
        {


            if (objSource == null)
                return null;

            Type typeSource = objSource.GetType();
            // Activator.CreateInstance needs a parameterless constructor on the runtime type;
            // without one it throws instead of returning a clone.
            var objTarget = Activator.CreateInstance(typeSource);

            // A list gets a clone of each of its elements.
            if (objSource is System.Collections.IList sourceList && objTarget is System.Collections.IList targetList)
            {
                foreach (var item in sourceList)
                {
                    // Nulls, strings and value types are added as they are, while every other
                    // element is cloned recursively. For example, a list of two records yields two
                    // new records, but a list of ints copies the numbers.
                    targetList.Add(item == null || item is string || item.GetType().IsValueType ? item : CloneObject(item));
                }
            }

            //map the properties
            foreach (var property in typeSource.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                // Indexers are excluded because GetValue with no index arguments would fail on
                // them; a List's Item indexer would otherwise be read here. Get-only properties,
                // such as get-only collections, keep whatever the new instance's constructor gave
                // them.
                if (ShouldCopy(property) && property.GetIndexParameters().Length == 0 && HasSetter(property))
                {
                    // Structs are assigned as a whole, so their fields are copied by value and not
                    // recursed into.
                    if (property.PropertyType.IsValueType || property.PropertyType.IsEnum || property.PropertyType.Equals(typeof(string)))
                    {
                        property.SetValue(objTarget, property.GetValue(objSource, null), null);
                    }
                    else
                    {
                        object? objPropertyValue = property.GetValue(objSource, null);
                        if (objPropertyValue == null)
                        {
                            property.SetValue(objTarget, null, null);
                        }
                        else
                        {
                            // A non-null reference value is replaced by its own recursive clone,
                            // so the target shares no property objects with the source.
                            property.SetValue(objTarget, CloneObject(objPropertyValue), null);
                        }
                    }
                }

            }
            return objTarget;
        }

        public static ZeugnisContainer CopyZeugnis(ZeugnisContainer originalZeugnis, ZeugnissatzContainer zeugnissatz, bool loescheZeugnisinhalt)
        {
            if (originalZeugnis == null)
                return null;

            // The new container keeps the original's Schueler but belongs to the given
            // Zeugnissatz.
            var newZeugnis = new ZeugnisContainer(originalZeugnis.Schueler, zeugnissatz);
            if (!loescheZeugnisinhalt)
            {
                // When loescheZeugnisinhalt is true, the content is left as the new container
                // creates it.
                newZeugnis.ContentString = originalZeugnis.ContentString;
            }

            // The issue date and the promotion note type are cleared in every case, even when the
            // content was copied.
            newZeugnis.Content.Zeugnisausgabedatum = null;
            newZeugnis.Content.VersetzungsvermerkTyp = null;


            // Called after the Content edits so that ContentString is refreshed from them before
            // the container is returned.
            newZeugnis.UpdateContentString();
            return newZeugnis;
        }
    }
}
