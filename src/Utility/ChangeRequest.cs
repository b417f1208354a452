/*
 * Carries a change request's user, object, field and data as strings and formats them on one line.
 */
namespace jalneLin.Filing.CommonLayer.Core.Utility
{
    public class ChangeRequest
    {
        public string UserName { get; set; }
        public string UserSoid { get; set; }
        public string ObjectSoid { get; set; }
        public string FieldName { get; set; }
        public string Data { get; set; }

        public override string ToString()
        {
            // Null parts format as empty text between the fixed separators.
            return string.Format("{0} [{1}] : {2} | {3} | {4}", UserName, UserSoid, ObjectSoid, FieldName, Data);
        }
    }
}
