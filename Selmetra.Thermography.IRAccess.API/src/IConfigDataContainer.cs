/*
 * Index-addressed store of string key and data pairs, cleared as a whole or edited item by item.
 * Add and the getters report a status code through ref int err alongside their result.
 */
using System;

namespace Selmetra.Thermography.IRAccess
{
    public interface IConfigDataContainer
    {
        void ClearConfig();

        int GetConfigItemsCount();

        int AddConfigItem(String configItemKey, String configItemData, ref int err);

        int DeleteConfigItem(int configItemIndex);

        int ChangeConfigItem(int configItemIndex, String configItemKey, String configItemData);

        String GetConfigItemKey(int configItemIndex, ref int err);

        String GetConfigItemData(int configItemIndex, ref int err);

        /// <summary>
        /// This overload looks up data by key instead of by index.
        /// </summary>
        String GetConfigItemData(String configItemKey, ref int err);
    }
}
