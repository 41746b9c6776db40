/*
 * Gathers school licenses and their Zeugniskopf licenses into a LizenzScope, and adds such a scope
 * to the database context as new entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;

namespace PriraRen.Server.Mapping;

public static class LizenzMapper
{
    /// <summary>
    /// Both lists are added first. Afterwards only tracked Zeugniskopflizenzen whose Id matches one
    /// in the scope get a new Guid, while Schullizenzen keep their incoming Ids.
    /// </summary>
    public static IApplicationDbContext AddFromScope(this IApplicationDbContext context, LizenzScope scope)
    {
        foreach (var schulLizenz in scope.Schullizenzen)
        {
            context.Add(schulLizenz);
        }

        foreach (var kopfLizenz in scope.Zeugniskopflizenzen)
        {
            context.Add(kopfLizenz);
        }

        foreach (var contextKopfLizenz in context.Zeugniskopflizenzen.Local
                                                 .Where(cl => scope.Zeugniskopflizenzen.Any(sl =>
                                                                                                 cl.Id == sl.Id)))
        {
            contextKopfLizenz.Id = Guid.NewGuid();
        }

        return context;
    }

    public static LizenzScope ToScopeIncludeZeugniskopflizenzen(this ContentModel.Schullizenz schullizenz)
    {
        return ToScopeIncludeZeugniskopflizenzen([schullizenz]);
    }

    /// <summary>
    /// Example: two Schullizenzen with 3 and 1 Zeugniskopflizenzen give lists of 2 and 4.
    /// Duplicates are not removed.
    /// </summary>
    public static LizenzScope ToScopeIncludeZeugniskopflizenzen(this IEnumerable<ContentModel.Schullizenz> schullizenzen)
    {
        var scope = new LizenzScope();
        foreach (var schullizenz in schullizenzen)
        {
            scope.Schullizenzen.Add(schullizenz);
            foreach (var zeugniskopflizenz in schullizenz.Zeugniskopflizenzen)
            {
                scope.Zeugniskopflizenzen.Add(zeugniskopflizenz);
            }
        }

        return scope;
    }
}
