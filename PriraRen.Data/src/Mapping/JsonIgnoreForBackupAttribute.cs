/*
 * Marker attribute with no members, allowed on any kind of target.
 */
using System;

namespace PriraRen.Server.Mapping;

[AttributeUsage(AttributeTargets.All)]
public class JsonIgnoreForBackupAttribute : Attribute
{
}
