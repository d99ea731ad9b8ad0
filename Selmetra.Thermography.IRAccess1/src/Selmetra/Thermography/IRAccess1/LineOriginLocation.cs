namespace Selmetra.Thermography.IRAccess1
{
    // Where a marker's line starts, as IRMovieObjectISI.getLineOriginLocation reports it.
    public enum LineOriginLocation
    {
        FurthestLeft,
        FurthestRight,
        FurthestUp,
        FurthestDown,
    }
}
