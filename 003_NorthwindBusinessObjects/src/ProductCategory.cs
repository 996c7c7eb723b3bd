/*
 * Declares an empty internal class with no members and no base type.
 */
namespace NorthwindBusinessObjects
{
    class ProductCategory
    {
    }
}
