/*
 * Declares a BereichKey subclass with no keys of its own, which TypeGen still exports.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

[ExportTsClass]
public class SLBereichKey : BereichKey
{
    
}
