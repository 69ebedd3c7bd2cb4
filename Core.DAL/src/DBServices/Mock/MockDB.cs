/*
 * Lazily created singleton holding one in-memory list per element type.
 */
using Core.DAL;
using Core.DAL.DBModel;
using Core.Utility;
using Realms;
using System.Collections.Generic;
using Realms.Sync;

namespace Core.DAL.DBServices.Mock
{
    public class MockDB<T>
    {
		/// <summary>
		/// A static field in a generic class exists once per T, so MockDB&lt;Plant&gt; and
		/// MockDB&lt;Project&gt; hold separate lists.
		/// </summary>
		static MockDB<T> instance = null;
		public List<T> db;

		MockDB()
		{
			db = new List<T>();
		}

		public static MockDB<T> Instance
		{
			get
			{
				if (instance == null)
					instance = new MockDB<T>();

				return instance;
			}
		}
    }



}
