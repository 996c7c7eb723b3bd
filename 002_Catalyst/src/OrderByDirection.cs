/*
 * Gives the two sort directions: ascending and descending.
 */
namespace Catalyst
{
    public enum OrderByDirection
    {
        Asc = 1,
        Desc = 2
    }
}
