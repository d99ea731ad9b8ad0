/*
 * Adds a computation identifier query to the initialization check inherited from IIRRelatedData.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface ICalDataRoot : IIRRelatedData
    {
        int GetComputationID();
    }
}
