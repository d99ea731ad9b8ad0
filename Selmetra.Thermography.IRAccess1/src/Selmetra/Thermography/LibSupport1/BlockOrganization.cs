namespace Selmetra.Thermography.LibSupport1
{
    // The layout of a data block; the native header declared it, the port only names BlockOrg_RECT.
    public enum BlockOrganization
    {
        BlockOrg_RECT = 0,
    }
}
