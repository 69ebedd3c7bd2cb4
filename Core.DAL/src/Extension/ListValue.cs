/*
 * Turns concrete mix calibrations into a JSON array of [maturity, strength] number pairs. Rows
 * missing either value are skipped.
 */
using System.Collections.Generic;
using Core.DAL.DBModel;
using Newtonsoft.Json;

namespace Core.DAL.Extension
{
	public static class ListValue
    {

        public static string ToStringValue(this IList<ConcreteMixCalibration> calibrations)
		{
            // An empty list gives an empty string, not "[]". A non-empty list whose rows all lack
            // a value still serializes as "[]".
            if (calibrations.Count == 0)
                return string.Empty;
            
            var list = new List<List<double>>();
            foreach (var row in calibrations)
			{
                if (row.Maturity != null && row.Strength != null) 
                    list.Add(new List<double>() {row.Maturity.Value, row.Strength.Value });
			}

            return JsonConvert.SerializeObject(list);
		}

	}

}
