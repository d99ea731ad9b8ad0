/*
 * Declares a single call that asks an implementer to refresh its translations.
 */
namespace Selmetra.Thermography.IRAccess.Language
{
	public interface IUpdateableTranslation
	{
		void UpdateTranslations(bool updateDynamicData);
	}
}
