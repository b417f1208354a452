/*
 * Plain holder of a name and a string value.
 */
namespace jalneLin.Filing.CommonLayer.Core.Utility
{
    public class NameValuePair
    {
        public string Value { get; set; }
        public string Name { get; set; }
    }
}
