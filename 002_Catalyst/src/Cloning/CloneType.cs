/*
 * Names the kinds of copying: none, shallow or deep.
 */
namespace Catalyst.Cloning
{
    public enum CloneType
    {
        None = 0,
        ShallowCloning,
        DeepCloning,
    }
}
