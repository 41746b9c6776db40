using PriraRen.Server.ContentModel;

namespace PriraRen.Server.Style;

/// <summary>
/// Default report-card font styles of one state.
/// </summary>
public interface IStyler
{
    List<StyleDefinition> GetBaseStyles();
}
