using System;

namespace Catalyst
{
    /// <summary>
    /// A named value of a business object. Type is set by MappingList.Add&lt;T&gt; and is Object
    /// until then.
    /// </summary>
    public abstract class Mapping
    {
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        object value;
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        Type type = typeof(Object);
        public Type Type
        {
            get { return type; }
            set { type = value; }
        }

        bool isLoaded;
        public bool IsLoaded
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }
    }

    /// <summary>
    /// Mapping whose value is read from and written to one column of the object's table.
    /// </summary>
    public class DataMapping : Mapping
    {
        string columnName;
        public string ColumnName
        {
            get { return columnName; }
        }

        public DataMapping(string Name, TableSchema.TableColumn Column)
        {
            this.Name = Name;
            this.columnName = Column.ColumnName;
        }
    }

    /// <summary>
    /// Mapping whose value is computed by Loader.
    /// </summary>
    public class CustomMapping : Mapping
    {
        Func<object> loader;
        public Func<object> Loader
        {
            get { return loader; }
        }

        public CustomMapping(string Name, Func<object> Loader)
        {
            this.Name = Name;
            this.loader = Loader;
        }
    }
}
