/*
 * Holds string values keyed by Guid, with get, set and delete for each key.
 */
using System;

namespace Selmetra.Thermography.IRAccess
{
	public interface IPrivatePropertiesContainer
	{
		String  GetPrivateProperty( Guid propertyGuid ); 
		void    SetPrivateProperty(Guid propertyGuid, String propertyValue);
		void    DeletePrivateProperty( Guid propertyGuid );
	}
}
