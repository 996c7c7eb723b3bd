using System;
using System.Xml.Serialization;

namespace Catalyst
{
    /// <summary>
    /// Values come from a MappingList that GetMappings builds on first access and then caches.
    /// </summary>
    public abstract class CustomBusinessObject<ItemType> : IBaseBusinessObject where ItemType : new()
    {
        internal MappingList mappingList;
        private bool useLazyLoading = true;
        private bool isLoaded = true;

        public abstract MappingList GetMappings();

        [XmlIgnore]
        public bool UseLazyLoading
        {
            get { return this.useLazyLoading; }
            set { this.useLazyLoading = value; }
        }
        
        [XmlIgnore]
        public bool IsLoaded
        {
            get { return this.isLoaded; }
            set { this.isLoaded = value; }
        }

        /// <summary>
        /// Gets the value of a mapping from the MappingList which matches the specified name.
        /// </summary>
        /// <typeparam name="T">Expected Type to be returned</typeparam>
        /// <param name="Name">The name of the mapping to retrieve.</param>
        /// <returns>The value of the requested mapping.</returns>
        public T GetObjectValue<T>(string Name)
        {
			// Get the object value
			object value = this.GetObjectValue(Name);

			// Convert the value type if necessary
			if (value != null)
			{
				// Null values skip conversion and return default(T), so a null read as int gives
				// 0.
				return new Tools().ConvertType<T>(value);
			}
			else
				return default(T);
        }

        /// <summary>
        /// Gets the value of a mapping from the MappingList which matches the specified name.
        /// </summary>
        /// <param name="Name">The name of the mapping to retrieve.</param>
        /// <returns>The value of the requested mapping.</returns>
        public object GetObjectValue(string Name)
        {
            MappingList mappings = getMappings();

			// An unknown name throws instead of returning null.
			if (mappings.ContainsKey(Name))
			{
				Mapping mapping = mappings[Name];

				// The Loader runs unless lazy loading is on and the mapping is already loaded.
				// With UseLazyLoading false, it runs on every read. A mapping that needs loading
				// but is not a CustomMapping throws.
				if (mapping != null && !(UseLazyLoading && mapping.IsLoaded))
				{
					if (mapping is CustomMapping)
					{
						CustomMapping cMapping = (CustomMapping)mapping;
						mapping.Value = cMapping.Loader();
						mapping.IsLoaded = true;
					}
					else
					{
						throw new Exception(String.Format("Mapping {0} is not a CustomMapping",mapping.Name));
					}
				}

				return mapping.Value;
			}
			else
				throw new Exception(String.Format("Mapping \"{0}\" does not exist in MappingList",Name));
        }

        /// <summary>
        /// Gets the mappings. If the object has not yet been bound,
        /// returns the default MappingList.
        /// </summary>
        /// <returns></returns>
        private MappingList getMappings()
        {
            // GetMappings is called again on each access until it returns a non-null list. A null
            // result throws every time.
            if (mappingList == null)
            {
                mappingList = GetMappings();

                // If we still don't have a mapping
                if (mappingList == null)
                {
                    throw new Exception(String.Format("No mappings found for CustomBusinessObject {0}",this.GetType().FullName));
                }
            }

            return mappingList;
        }
    }
}
