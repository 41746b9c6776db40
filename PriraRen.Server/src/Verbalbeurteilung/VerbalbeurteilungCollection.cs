/*
 * Holds groups, categories and the mappings between them, loaded from a password-protected zip
 * file in the Daten folder under the application base directory. TypeGen exports the class to
 * TypeScript as an interface.
 */
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using TextbausteinEditor.Json;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Verbalbeurteilung
{
    [ExportTsInterface]
    public class VerbalbeurteilungCollection
    {
        /// <summary>
        /// TsIgnore keeps both static fields out of the generated TypeScript interface.
        /// </summary>
        [TsIgnore]
        private const string pwd = "ZIP_PASSWORD_PLACEHOLDER";
        [TsIgnore]
        private static readonly string pfad = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Daten", "vb.jsz");

        public ICollection<Gruppe> Gruppen { get; set; } = new List<Gruppe>();
        public ICollection<Kategorie> Kategorien { get; set; } = new List<Kategorie>();
        public ICollection<GruppenKategorieMapping> Mappings { get; set; } = new List<GruppenKategorieMapping>();
        
        /// <summary>
        /// Reads the file again on every call. It opens the vb.json entry with SharpZipLib, lets
        /// the StreamReader detect the encoding from a byte order mark, and deserializes the text
        /// with Json.NET. If the JSON yields null, an empty collection is returned.
        /// </summary>
        public static VerbalbeurteilungCollection LoadTextbausteine()
        {
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(pfad))
            {
                zip.Password = pwd;
                var entry = zip.GetEntry("vb.json");

                using (zip.GetInputStream(entry)){
                    using (StreamReader reader = new StreamReader(zip.GetInputStream(entry), true))
                    {
                        var json = reader.ReadToEnd();
                        return JsonConvert.DeserializeObject<VerbalbeurteilungCollection>(json) ?? new VerbalbeurteilungCollection();
                    }
                }
            }
        }
    }
}
