/*
 * Holds the XML namespace that Territory passes when it provides its serialization schema.
 */
namespace NorthwindBusinessObjects
{
    public static class Namespaces
    {
        #region Static Fields

        public const string Default = "http://northwind.example/";

        #endregion
    }
}
