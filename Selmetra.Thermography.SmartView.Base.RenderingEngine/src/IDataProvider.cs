/*
 * Internal contract for one request that takes string-keyed arguments and returns an untyped
 * object.
 */
using System.Collections.Generic;

namespace Selmetra.Thermography.SmartView.Base.RenderingEngine
{
    internal interface IDataProvider
    {
        object Request(Dictionary<string, object> args);
    }
}
