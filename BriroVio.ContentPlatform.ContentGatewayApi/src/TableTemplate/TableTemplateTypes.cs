using BriroVio.Middleware.Database;
using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate
{
    /// <summary>
    /// Table types, named in a template's type attribute.
    /// </summary>
    public enum TableTypes
    {
        [EnumDescription("Realtime")]
        TableTypeRealtime
    }

    /// <summary>
    /// The properties of an index, named in a template's property attribute; the values are those
    /// of IndexSpecification.
    /// </summary>
    public enum IndexProperties
    {
        [EnumDescription("None")]
        PropertyNone = IndexSpecification.PropertyNone,
        [EnumDescription("Unique")]
        PropertyUnique = IndexSpecification.PropertyUnique,
        [EnumDescription("Duplicate")]
        PropertyDuplicate = IndexSpecification.PropertyDuplicate,
        [EnumDescription("Primary Unique")]
        PropertyPrimaryUnique = IndexSpecification.PropertyPrimaryUnique
    }
}
