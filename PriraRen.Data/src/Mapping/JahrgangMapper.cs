/*
 * Moves graphs of Jahrgang, Zeugnissatz, Schueler and Zeugnis entities between the database
 * context and a JahrgangScopeDto that holds one flat list per entity kind. The ToScope methods
 * gather a container and its related entities into such a scope. InitFromScope writes a scope
 * back, updating entities whose Id already exists and adding the rest. AddFromScope adds every
 * entity and then gives them fresh Guids. These methods only stage changes in the context and save
 * nothing themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Mapping;

public static class JahrgangMapper
{
    /// <summary>
    /// Each entity is looked up by Id with AsNoTracking, one query per entity, so the lookup does
    /// not itself track an instance. Kinds are handled in the order Jahrgaenge, Zeugnissaetze,
    /// Schuelers, Zeugnisse.
    /// </summary>
    public static IApplicationDbContext InitFromScope(this IApplicationDbContext context, JahrgangScopeDto scope)
    {
        scope.Jahrgaenge.ForEach(jahrgang =>
                                     {
                                         if (context.Jahrgaenge
                                                    .AsNoTracking()
                                                    .FirstOrDefault(j => j.Id == jahrgang.Id) is not null)
                                         {
                                             context.Update(jahrgang);
                                         }
                                         else
                                         {
                                             context.Add(jahrgang);
                                         }
                                     });
        scope.Zeugnissaetze.ForEach(zeugnissatz =>
                                        {
                                            if (context.Zeugnissaetze
                                                       .AsNoTracking()
                                                       .FirstOrDefault(zs => zs.Id == zeugnissatz.Id) is not null)
                                            {
                                                context.Update(zeugnissatz);
                                            }
                                            else
                                            {
                                                context.Add(zeugnissatz);
                                            }
                                        });
        scope.Schuelers.ForEach(schueler =>
                                {
                                    if (context.Schuelers
                                               .AsNoTracking()
                                               .FirstOrDefault(s => s.Id == schueler.Id) is not null)
                                    {
                                        context.Update(schueler);
                                    }
                                    else
                                    {
                                        context.Add(schueler);
                                    }
                                });
        scope.Zeugnisse.ForEach(zeugnis =>
                                {
                                    if (context.Zeugnisse
                                               .AsNoTracking()
                                               .FirstOrDefault(z => z.Id == zeugnis.Id) is not null)
                                    {
                                        context.Update(zeugnis);
                                    }
                                    else
                                    {
                                        context.Add(zeugnis);
                                    }
                                });
        return context;
    }

    /// <summary>
    /// Every scope entity is added regardless of existing rows. Afterwards, each tracked entity in
    /// a Local view whose Id equals the Id of a scope entity of the same kind gets a new Guid. This
    /// covers the entities just added and any other tracked entity sharing such an Id. Example: a
    /// scope holding Jahrgang Id A ends with that Jahrgang under a new random Id.
    /// </summary>
    public static IApplicationDbContext AddFromScope(this IApplicationDbContext context, JahrgangScopeDto scope)
    {
        foreach (var jahrgang in scope.Jahrgaenge)
        {
            context.Add(jahrgang);
        }

        foreach (var zeugnissatz in scope.Zeugnissaetze)
        {
            context.Add(zeugnissatz);
        }

        foreach (var schueler in scope.Schuelers)
        {
            context.Add(schueler);
        }

        foreach (var zeugnis in scope.Zeugnisse)
        {
            context.Add(zeugnis);
        }

        // Ids are replaced only after all four kinds have been added. Each kind is matched against
        // its own scope list.
        foreach (var contextJahrgang in context.Jahrgaenge.Local
                                               .Where(cj => scope.Jahrgaenge.Any(sj => cj.Id == sj.Id)))
        {
            contextJahrgang.Id = Guid.NewGuid();
        }

        foreach (var contextZeugnissatz in context.Zeugnissaetze.Local
                                                  .Where(cz => scope.Zeugnissaetze.Any(sz => cz.Id == sz.Id)))
        {
            contextZeugnissatz.Id = Guid.NewGuid();
        }

        foreach (var contextSchueler in context.Schuelers.Local
                                               .Where(cs => scope.Schuelers.Any(ss => cs.Id == ss.Id)))
        {
            contextSchueler.Id = Guid.NewGuid();
        }

        foreach (var contextZeugnis in context.Zeugnisse.Local
                                              .Where(cz => scope.Zeugnisse.Any(sz => cz.Id == sz.Id)))
        {
            contextZeugnis.Id = Guid.NewGuid();
        }

        return context;
    }

    /// <summary>
    /// Null input gives an empty scope. Duplicates are not removed, so a Jahrgang passed twice adds
    /// its children twice. Example: one Jahrgang with 20 Schuelers and 2 Zeugnissaetze of 3
    /// Zeugnisse each yields lists of 1, 2, 20 and 6.
    /// </summary>
    public static JahrgangScopeDto ToScopeIncludeZeugnisse(this IEnumerable<JahrgangContainer> jahrgaenge)
    {
        var scope = new JahrgangScopeDto();
        foreach (var jahrgang in jahrgaenge ?? [])
        {
            scope.Jahrgaenge.Add(jahrgang);
            scope.Zeugnissaetze.AddRange(jahrgang.Zeugnissaetze);
            scope.Schuelers.AddRange(jahrgang.Schuelers);
            foreach (var zeugnisSatz in jahrgang.Zeugnissaetze)
            {
                scope.Zeugnisse.AddRange(zeugnisSatz.Zeugnisse);
            }
        }

        return scope;
    }

    /// <summary>
    /// A null Jahrgang yields an empty scope instead of one holding null.
    /// </summary>
    public static JahrgangScopeDto ToScopeIncludeZeugnisse(this JahrgangContainer jahrgang)
    {
        return jahrgang is null
                ? new JahrgangScopeDto()
                : ToScopeIncludeZeugnisse([jahrgang]);
    }

    /// <summary>
    /// Includes the parent Jahrgang and all of its Schuelers, but only this Zeugnissatz and its own
    /// Zeugnisse, not sibling sets. A Zeugnissatz without a Jahrgang throws NullReferenceException
    /// at the Schuelers step.
    /// </summary>
    public static JahrgangScopeDto ToScopeIncludeZeugnisse(this ZeugnissatzContainer zeugnissatz)
    {
        var scope = new JahrgangScopeDto()
                     {
                         Jahrgaenge = { zeugnissatz.Jahrgang },
                         Zeugnissaetze = { zeugnissatz }
                     };
        scope.Schuelers.AddRange(zeugnissatz.Jahrgang.Schuelers);
        scope.Zeugnisse.AddRange(zeugnissatz.Zeugnisse);
        return scope;
    }

    /// <summary>
    /// Builds the smallest chain around one Zeugnis: its Zeugnissatz, that set's Jahrgang and its
    /// Schueler, with one item per list.
    /// </summary>
    public static JahrgangScopeDto ToScope(this ZeugnisContainer zeugnis)
    {
        return new JahrgangScopeDto
               {
                   Jahrgaenge = { zeugnis.Zeugnissatz.Jahrgang },
                   Zeugnissaetze = { zeugnis.Zeugnissatz },
                   Schuelers = { zeugnis.Schueler },
                   Zeugnisse = { zeugnis }
               };
    }
}
