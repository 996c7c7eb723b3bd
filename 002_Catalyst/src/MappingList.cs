/*
 * Dictionary of mappings keyed by mapping name. Add<T> records each mapping's type before storing
 * it, and AddRelation fills a relation mapping's value first. Names rebuilds a sorted list of keys
 * that also takes in keys from nested business objects.
 */
using System;
using System.Collections.Generic;

namespace Catalyst
{
	public class MappingList : System.Collections.Generic.Dictionary<string, Mapping>
    {
		List<string> names;
        
		public MappingList()
        {
            names = new List<string>();
        }

        public MappingList(IEnumerable<Mapping> Mappings)
            : this()
        {
            foreach (Mapping mapping in Mappings)
            {
                this.Add(mapping.Name, mapping);
            }
        }

		/// <summary>
		/// Return a list of property names.
		/// </summary>
		public List<string> Names
		{
			get
			{
				if (this.Count > 0)
				{
					names = new List<string>();
					foreach (KeyValuePair<string, Mapping> mapping in this)
					{
						names.Add(mapping.Key);
						IBusinessObject value = mapping.Value.Value as IBusinessObject;
						if (value != null)
						{
							// Nested names are added without a prefix, so one name can appear more
							// than once in the result.
							names.AddRange(value.GetMappings().Names);
						}
					}

					names.Sort();
				}
				else
				{
					names = new List<string>();
				}

				return names;
			}
		}

		/// <summary>
		/// Adds a relationship mapping to the MappingList.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="Mapping">The DataRelationMapping to be added.</param>
		public void AddRelation<T>(DataRelationMapping Mapping) where T : IDataRelational, new()
		{
			// A reference type gets a new instance, because its default is null; a value type
			// keeps its default.
			Mapping.Value = default(T) == null ? new T() : default(T);
			this.Add<T>(Mapping);
		}

		public void Add<T>(Mapping mapping)
		{
			// AddRelation sets Value before calling here, so only a relation mapping added
			// directly with a null Value fails; a repeated name throws in Dictionary.Add.
			if (mapping is DataRelationMapping && mapping.Value == null)
				throw new Exception(
					String.Format("Mapping \"{0}\" is a DataRelationMapping and must be added using MappingList.AddRelation() method.",mapping.Name)
				);

			mapping.Type = typeof(T);
			base.Add(mapping.Name, mapping);
		}
    }
}
