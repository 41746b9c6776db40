namespace PriraRen.Server.ContentModel
{
    /// <summary>
    /// Gives the data layer the signed-in user of the current request, or null when there is none.
    /// </summary>
    public interface IUserAccessor
    {
        Benutzer GetUser();
    }
}
