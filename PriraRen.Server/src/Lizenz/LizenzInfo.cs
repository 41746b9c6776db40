/*
 * Holds two string lists, lizenznummern and bundeslaender, each starting empty rather than null.
 */
using System.Collections.Generic;

namespace PriraRen.Server.Lizenz
{
    public class LizenzInfo
    {

        public List<string> lizenznummern { get; set; } = new List<string>();
        public List<string> bundeslaender { get; set; } = new List<string>();
    }
}
