/*
 * Serializable pair of a field name and its current value.
 */
using System;

namespace jalneLin.Filing.CommonLayer.Core.Utility
{
    [Serializable]
    public class ImportChange
    {
        public string FieldName;
        public string CurrentValue;
    }
}
