using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    /// <summary>
    /// Opt-in serialization: only members marked with JsonProperty are written, so a new property
    /// without it is silently lost.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Bereich
    {
        [JsonProperty]
        public string Key { get; set; }

        [JsonProperty]
        public List<KPItemBenotung> Items { get; set; } = new();

        [JsonProperty]
        public int Index { get; set; }

        [JsonProperty]
        public string Label { get; set; }

        [JsonProperty]
        public string Text { get; set; }

        [JsonProperty]
        public Note Note { get; set; }

        /// <summary>
        /// Nullable so that content saved without a version stays distinguishable from version 0.
        /// </summary>
        [JsonProperty]
        public int? Version { get; set; }

        /// <summary>Freier Zusatztext je Bereich (Benotungsseite).</summary>
        [JsonProperty]
        public string? Zusatztext { get; set; }

        //mit generischen Grundsätzen unverträgliche Sonderregeln abbilden

        /// <summary>Überschreibt die Sichtbarkeit der gesamten Bereiche im UI. true => sichtbar, false => unsichtbar, null => controller entscheidet</summary>
        [JsonProperty]
        public bool? IsVisibleOverride { get; set; }

        /// <summary>Überschreibt die Sichtbarkeit der gesamten Item-Notenzeilen im UI. true => sichtbar, false => unsichtbar, null => controller entscheidet</summary>
        [JsonProperty]
        public bool? IsVisibleOverrideNote { get; set; }

        /// <summary>Überschreibt die Sichtbarkeit des gesamten Textes im UI. true => sichtbar, false => unsichtbar, null => controller entscheidet</summary>
        [JsonProperty]
        public bool? IsVisibleOverrideText { get; set; }

        /// <summary>Überschreibt die Sichtbarkeit der gesamten Listenkomponente im UI. true => sichtbar, false => unsichtbar, null => controller entscheidet</summary>
        [JsonProperty]
        public bool? IsVisibleOverrideItems { get; set; }

        /// <summary>Überschreibt die Sichtbarkeit des Zusatztext-Feldes. true => sichtbar, false => ausgeblendet, null => Anzeige wie im Mantelbogen (Fach-Inhalt).</summary>
        [JsonProperty]
        public bool? IsVisibleOverrideZusatztext { get; set; }
    }
}
