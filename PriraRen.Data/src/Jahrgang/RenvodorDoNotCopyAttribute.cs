using System;

namespace PriraRen.Server.Jahrgang
{
    /// <summary>
    /// Marks a property that RenvodorKopierer.CloneObject leaves at its default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RenvodorDoNotCopyAttribute : Attribute
    {
        public RenvodorDoNotCopyAttribute()
        {

        }
    }
}
