/*
 * Picks an IStyler for a two-letter Bundesland code, falling back to DefaultStyler for any code
 * not listed.
 */
namespace PriraRen.Server.Style
{
    using System;

    public static class StylerFactory
    {
        public static IStyler GetStyler(string bundesland)
        {
            // ToLower makes the match case-insensitive, so "SL" also gives SLStyler; a null code
            // throws before the switch is reached.
            return bundesland.ToLower() switch
            {
                "sl" => new SLStyler(),
                "rp" => new RPStyler(),
                "he" => new HEStyler(),
                "bw" => new BWStyler(),
                "ni" => new NIStyler(),
                _ => new DefaultStyler(),
            };
        }
    }
}
