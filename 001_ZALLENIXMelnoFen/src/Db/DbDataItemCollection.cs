/*
 * Collects result items up to DataLimit, which defaults to 50000. Add drops any item past the
 * limit and sets IsDataCountLimited, which only Clear resets. CreateNewDataItem calls the factory
 * given at construction, or returns null when there is none.
 */
using System;
using System.Collections.Generic;

namespace ZALLENIX.MelnoFen.Db
{
	public class DbDataItemCollection
	{
		public int DataLimit { get; set; } = 50000;

		public IList<IDataItem> Items { get; set; } = new List<IDataItem>();

		private readonly Func<DbDataItem> m_dataCreationFunction;

		public DbDataItemCollection(Func<DbDataItem> dataCreationFunction)
		{
			m_dataCreationFunction = dataCreationFunction;
		}

		public void Add(IDataItem dataItem)
		{
			// Lowering DataLimit below Count keeps the existing items but drops every later Add.
			if (Items.Count < DataLimit)
			{
				Items.Add(dataItem);
			}
			else
			{
				IsDataCountLimited = true;
			}

			return;
		}

		public void Clear()
		{
			Items.Clear();
			IsDataCountLimited = false;
		}

		public DbDataItem CreateNewDataItem()
		{
			if (m_dataCreationFunction != null)
			{
				return m_dataCreationFunction();
			}
			return null;
		}

		public int Count
		{
			get { return Items.Count; }
		}

		public bool IsDataCountLimited { get; private set; }

		public IDataItem this[int i]
		{
			get { return Items[i]; }
		}
	}
}
