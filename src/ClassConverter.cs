using System;
using System.Linq;
using System.Reflection;

namespace BraneTro
{
	public class ClassConverter
	{
		public ClassConverter()
		{
			
		}

		/// <summary>
		/// Copies each non-null property of input onto output when output has a property with the
		/// same name and exact type; null values never overwrite the target.
		/// </summary>
		public static void ConvertObject<T>(object input, ref T output)
		{
			var getProperties = input.GetType().GetRuntimeProperties();
			var setProperties = output.GetType().GetRuntimeProperties();

			foreach (var p in getProperties)
			{
				var value = p.GetValue(input);
				var target = setProperties.FirstOrDefault(x => x.Name == p.Name && x.PropertyType == p.PropertyType);
				if (value != null && target != null)
					try{
						// Sets via the target's own PropertyInfo, so a target of another class
						// takes the value too; failures are logged and the remaining properties
						// still copy.
						target.SetValue(output, value);
					}catch(Exception ex){
						Toaster.Log("Conversion Exception" + ex);
					}
			}
		}
	}
}
