/*
 * Names a symbol within a table and supplies comparison, hashing, equality and text for it.
 * Ordering, equality and hash all look only at Symbol, so TableNumber plays no part when ids are
 * used as keys. Reset and Copy let one instance be reused across messages.
 */
using System;
using System.Text;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class SymbolId : IComparable<SymbolId> {
        public int TableNumber;
        public string Symbol;

        /// <summary>
        /// New ids start with TableNone and a null Symbol, the same state Reset restores.
        /// </summary>
        public SymbolId() {
            TableNumber = (int)BuiltInTableEnum.TableNone;
        }

        public SymbolId(string symbol) {
            TableNumber = (int)BuiltInTableEnum.TableNone;
            Symbol = symbol;
        }

        public SymbolId(int tableNumber, string symbol) {
            TableNumber = tableNumber;
            Symbol = symbol;
        }

        /// <summary>
        /// Only Symbol is compared, with null sorting before any string; TableNumber is ignored,
        /// which matches Equals and GetHashCode.
        /// </summary>
        public int CompareTo(SymbolId o) {
            return string.Compare( Symbol, o.Symbol );
        }

        public override int GetHashCode() {
            return Symbol == null ? 0 : Symbol.GetHashCode();
        }

        /// <summary>
        /// Exact type match is required, so a subclass instance never equals a SymbolId even with
        /// the same Symbol.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            if (GetType() != obj.GetType()) {
                return false;
            }
            SymbolId symbol = (SymbolId)obj;
            return Symbol == symbol.Symbol;
        }

        /// <summary>
        /// Example: Symbol "ABC" in table 5 gives "ABC [5]"; a null or empty Symbol gives "[5]".
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            if (Symbol != null && Symbol != "") {
                stringBuilder.Append( Symbol );
                stringBuilder.Append( " [" );
            } else {
                stringBuilder.Append( "[" );
            }
            stringBuilder.Append( TableNumber );
            stringBuilder.Append( "]" );
            return stringBuilder.ToString();
        }

        public void Reset() {
            TableNumber = (int)BuiltInTableEnum.TableNone;
            Symbol = null;
        }

        /// <summary>
        /// Copies values, not references to this object, so later changes to copyFrom's fields
        /// don't reach this id.
        /// </summary>
        public void Copy(SymbolId copyFrom) {
            TableNumber = copyFrom.TableNumber;
            Symbol = copyFrom.Symbol;
        }
    }
}
