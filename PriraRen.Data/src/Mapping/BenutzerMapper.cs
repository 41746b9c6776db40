/*
 * Moves Benutzer, BenutzerKPRaster and BenutzerTextbaustein entities between a BenutzerScope and
 * the database context. The To... methods flatten Benutzer objects into a scope. InitFromScope
 * writes a scope back by matching on Id, updating rows that exist and adding the rest. The Add...
 * methods insert scope items as copies by giving each a fresh Guid once it is tracked. None of
 * them saves; each returns the same context so calls can be chained before the caller saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraRen.Server.Dto;
using PriraRen.Server.ContentModel;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Mapping
{
    public static class BenutzerMapper
    {
        /// <summary>
        /// Each item costs one database query by Id, so a scope of n items makes n lookups;
        /// Benutzers are handled first, then rasters, then Textbausteine.
        /// </summary>
        public static IApplicationDbContext InitFromScope(this IApplicationDbContext context, BenutzerScope scope)
        {
            foreach (var benutzer in scope.Benutzers)
            {
                // AsNoTracking keeps the looked-up row from being attached, so the scope's own
                // instance is the only one tracked under that Id when Update runs; a tracked copy
                // with the same key would clash with it.
                var b = context.Benutzers.AsNoTracking().FirstOrDefault(b => b.Id == benutzer.Id);

                // A row with this Id already exists, so the item is updated; otherwise it is added
                // under the Id it already carries.
                if (b != null)
                {
                    context.Update(benutzer);
                } else
                { 
                    context.Add(benutzer);
                }
            }

            foreach (var raster in scope.BenutzerKPRasters)
            {
                var r = context.BenutzerKPRasters.AsNoTracking().FirstOrDefault(r => r.Id == raster.Id);
                if (r != null)
                {
                    context.Update(raster);
                }
                else
                {
                    context.Add(raster);
                }
            }

            foreach (var textbaustein in scope.BenutzerTextbausteine)
            {
                var t = context.BenutzerTextbausteine.AsNoTracking().FirstOrDefault(t => t.Id == textbaustein.Id);
                if (t != null)
                {
                    context.Update(textbaustein);
                }
                else
                {
                    context.Add(textbaustein);
                }
            }
            
            return context;
        }
        /// <summary>
        /// Everything is added before any rekeying, because the Local view lists entities only once
        /// the context tracks them.
        /// </summary>
        public static IApplicationDbContext AddFromScope(this IApplicationDbContext context, BenutzerScope scope)
        {
            foreach (var benutzer in scope.Benutzers)
            {
                context.Add(benutzer);
            }
            foreach (var raster in scope.BenutzerKPRasters)
            {
                context.Add(raster);
            }
            foreach (var textbaustein in scope.BenutzerTextbausteine)
            {
                context.Add(textbaustein);
            }

            // Example: a scope Benutzer with Id X is matched here after being added and gets a new
            // Guid, so it is saved under a new key rather than X.
            foreach (var b in context.Benutzers.Local.Where(cb => scope.Benutzers.Any(sb => cb.Id == sb.Id)))
            {
                b.Id = Guid.NewGuid();
            }

            foreach (var r in context.BenutzerKPRasters.Local.Where(cr => scope.BenutzerKPRasters.Any(sr => cr.Id == sr.Id)))
            {
                r.Id = Guid.NewGuid();
            }

            foreach (var tb in context.BenutzerTextbausteine.Local.Where(ct => scope.BenutzerTextbausteine.Any(st => ct.Id == st.Id)))
            {
                tb.Id = Guid.NewGuid();
            }

            return context;
        }
        /// <summary>
        /// Same add-then-rekey steps as AddFromScope, restricted to BenutzerKPRasters; the scope's
        /// Benutzers and Textbausteine are left out.
        /// </summary>
        public static IApplicationDbContext AddBenutzerKPRastersFromScope(this IApplicationDbContext context, BenutzerScope scope)
        {
            foreach (var raster in scope.BenutzerKPRasters)
            {
                context.Add(raster);
            }

            foreach (var r in context.BenutzerKPRasters.Local.Where(cr => scope.BenutzerKPRasters.Any(sr => cr.Id == sr.Id)))
            {
                r.Id = Guid.NewGuid();
            }

            return context;
        }
        /// <summary>
        /// Same add-then-rekey steps as AddFromScope, restricted to BenutzerTextbausteine; the
        /// scope's Benutzers and rasters are left out.
        /// </summary>
        public static IApplicationDbContext AddBenutzerTextbausteineFromScope(this IApplicationDbContext context, BenutzerScope scope)
        {
            foreach (var textbaustein in scope.BenutzerTextbausteine)
            {
                context.Add(textbaustein);
            }

            foreach (var tb in context.BenutzerTextbausteine.Local.Where(ct => scope.BenutzerTextbausteine.Any(st => ct.Id == st.Id)))
            {
                tb.Id = Guid.NewGuid();
            }

            return context;
        }
        /// <summary>
        /// Only the Benutzers list is filled here; a null sequence makes the foreach throw
        /// NullReferenceException.
        /// </summary>
        public static BenutzerScope ToScope(this IEnumerable<Benutzer> benutzers)
        {
            var scope = new BenutzerScope();
            foreach (var benutzer in benutzers)
            {
                scope.Benutzers.Add(benutzer);
            }

            return scope;
        }

        /// <summary>
        /// Gathers one Benutzer with the items of its two navigation collections, giving the shape
        /// that InitFromScope and AddFromScope read; each collection must be non-null for its
        /// foreach.
        /// </summary>
        public static BenutzerScope ToScopeIncludeKPRasterAndTextbausteine(this Benutzer benutzer)
        {
            var scope = new BenutzerScope();

            scope.Benutzers.Add(benutzer);
            foreach (var raster in benutzer.BenutzerKPRasters)
            {
                scope.BenutzerKPRasters.Add(raster);
            }
            foreach (var textbaustein in benutzer.BenutzerTextbausteins)
            {
                scope.BenutzerTextbausteine.Add(textbaustein);
            }

            return scope;
        }
    }
}
