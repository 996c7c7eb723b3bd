/*
 * Lists four regions with explicit values starting at 1, so the enum's default value of 0 names
 * none of them.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using Catalyst.Xml.Serialization;
using Catalyst;
using SubSonic.TableSchema;

namespace NorthwindBusinessObjects
{
    public enum Region
    {
        Eastern = 1,
        Western = 2,
        Northern = 3,
        Southern = 4
    }
}
