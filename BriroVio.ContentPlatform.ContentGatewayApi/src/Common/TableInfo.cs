/*
 * Holds one table's description read from a message: its number, name, code identifier and type
 * byte.
 */
using MW=BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
  //
  // TableInfo
  //
  public class TableInfo
  {
    public int TableNumber;
    public string TableName;
    public string TableCodeIdentifier;
    public byte TableType;


    /// <summary>
    /// Reads in wire order: a big-endian 16-bit number, two strings, then one byte. Reordering
    /// these lines changes the format that is read.
    /// </summary>
    public void Deserialize(MW.BrivaTec.MessageValidator validator)
    {
      TableNumber            = validator.ValidateUnsignedBinaryIntegralShort(MW.BrivaTec.Endian.Big);
      TableName              = validator.ValidateString();
      TableCodeIdentifier    = validator.ValidateString();
      TableType              = validator.ValidateUnsignedBinaryIntegralByte(MW.BrivaTec.Endian.Big);
    }
  }
}
