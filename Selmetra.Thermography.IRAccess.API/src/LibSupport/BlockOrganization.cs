namespace Selmetra.Thermography.LibSupport
{
	/// <summary>
	/// How the elements of a data block are laid out: MatrixOrganization holds the rows of the
	/// block's associated rectangle one after the other.
	/// </summary>
	public enum BlockOrganization
	{
		MatrixOrganization = 0
	}
}
