/*
 * Provides an IStyler with no base styles, returning a new empty list on each call.
 */
using PriraRen.Server.ContentModel;
using System.Collections.Generic;

namespace PriraRen.Server.Style;

public class DefaultStyler : IStyler
{
    public List<StyleDefinition> GetBaseStyles()
    {
        List<StyleDefinition> list = [];

        return list;
    }
}
