/*
 * Exposes a list of key and data string pairs that can be read by index or by key. Failures come
 * back as an int result or through a ref err argument.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;

    internal interface IConfigDataContainerIRData : IConfigDataContainer
    {
        void ClearConfig();
        int GetConfigItemsCount();
        int AddConfigItem(string configItemKey, string configItemData, ref int err);
        int DeleteConfigItem(int configItemIndex);
        int ChangeConfigItem(int configItemIndex, string configItemKey, string configItemData);
        string GetConfigItemKey(int configItemIndex, ref int err);
        string GetConfigItemData(string configItemKey, ref int err);
        string GetConfigItemData(int configItemIndex, ref int err);
    }
}
