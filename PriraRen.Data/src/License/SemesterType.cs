/*
 * Wraps a stored int as a semester kind, 0 for Halbjahr and 1 for Jahr, and converts implicitly
 * both ways. Any int is accepted, ToString gives "Unbekannt" for other values, and
 * default(SemesterType) equals Halbjahr.
 */
namespace PriraRen.Server.License;

public struct SemesterType(int dbValue)
{
    public static readonly SemesterType Halbjahr = new SemesterType(0);
    public static readonly SemesterType Jahr = new SemesterType(1);
    private readonly int dbValue = dbValue;

    public static implicit operator SemesterType(int dbValue)
    {
        return new SemesterType(dbValue);
    }

    public static implicit operator int(SemesterType g)
    {
        return g.dbValue;
    }

    public override string ToString()
    {
        return dbValue switch
               {
                   0 => "Halbjahr",
                   1 => "Jahr",
                   _ => "Unbekannt"
               };
    }
}
