using System;


namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public class SavedReportManager
	{
		public string Save(string fileName)
		{
			return "";
		}
	}

	/// <summary>
	/// Represents a sequence of Guids in ascending order of their integer value.
	/// </summary>
	public class OrderedGuids
	{
		private int currentIndex;
		private int size;
		private System.Guid[] guids;
		
		/// <summary>
		/// Constructs a OrderedGuids object containing a fixed number of consecutive Guids in ascending order.
		/// </summary>
		/// <param name="sz">The number of ordered guids.</param>
		public OrderedGuids(int sz)
		{
			size = sz;
			guids = new System.Guid[sz];

			for (int i = 0; i < size; i++)
			{
				guids[i] = System.Guid.NewGuid();
			}

			// Sorting once up front is what makes successive NewGuid calls ascend; the order is
			// that of Guid.CompareTo.
			System.Array.Sort(guids);	
		}
        
		/// <summary>
		/// Returns a Guid from the sequence of Guids in ascending order.
		/// </summary>
		/// <returns>A Guid object which has a higher value than any previously returned.</returns>
		public System.Guid NewGuid()
		{
			// Exactly sz Guids are handed out; every later call throws, since the array is never
			// refilled.
			if (currentIndex < size)
			{
				return guids[currentIndex++];
			}
			else 
			{
				throw new System.ApplicationException("Selected Guid out of range");
			}
		}
	}
}
