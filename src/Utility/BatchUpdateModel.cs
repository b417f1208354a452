/*
 * Pairs an item of any type with a settable list of field update strings.
 */
using System.Collections.Generic;

namespace jalneLin.Filing.CommonLayer.Core.Utility
{
    public class BatchUpdateModel<T>
    {
        public T Item { get; set; }
        public List<string> FieldUpdates { get; set; }
    }
}
