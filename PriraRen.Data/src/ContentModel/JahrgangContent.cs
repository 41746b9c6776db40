/*
 * Plain settable data for one year group: a version number, school and class leadership, place,
 * two header lines, address, a date string and Rufname. Only Rufname starts as an empty string.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    public class JahrgangContent
    {
        public int Version { get; set; }

        public string Schulleitung { get; set; }
        public string Klassenleitung { get; set; }

        public string Schulort { get; set; }
        public string ZeugniskopfZeile1 { get; set; }
        public string ZeugniskopfZeile2 { get; set; }
        public string AnschriftSchule { get; set; }
        public string Empfehlungausgabedatum { get; set; }
        public string Rufname { get; set; } = string.Empty;
    }
}
