/*
 * Declares one contract method, UpdateTranslations, which takes one boolean flag.
 */
namespace Selmetra.Thermography.IRAccess.Language
{
	public	interface IUpdateableTranslation
	{
		void UpdateTranslations( bool updateDynamicData );
	}
}
