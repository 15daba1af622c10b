namespace Armour.Data
{
    /// <summary>
    /// Where a contact comes from: the local contact store or the directory (GDD).
    /// </summary>
    public enum ContactOrigin
    {
        Local,
        Gdd
    }
}
