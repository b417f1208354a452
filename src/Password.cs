/*
 * Holds a password only in the form returned by Base64Encode and checks a candidate by encoding it
 * the same way. GetValue exposes that stored string under the field name "Password". The copy
 * constructor and ToModel copy the stored string without encoding it again.
 */
using jalneLin.Filing.CommonLayer.Core.Extensions;

namespace jalneLin.Filing.CommonLayer.Core
{
    public class Password : IModel
    {
        private string _password;

        public Password(string password)
        {            
            this._password = password.Base64Encode();
        }
        public Password()
        {
        }
        public Password(Password password)
        {
            // Copies the already encoded value, so encoding is not applied twice.
            _password = password.Value;
        }

        public string Value
        {
            get
            {
                return _password;
            }
        }

        /// <summary>
        /// The candidate must be encoded first because only the encoded form is kept.
        /// </summary>
        public bool Match(string password)
        {
            if (password.Base64Encode() == this._password)
            {
                return true;
            }
            return false;
        }

        public object GetValue(string fieldName)
        {
            if (fieldName == "Password")
            {
                return _password;
            }
            return null;
        }

        public string ToCardString()
        {
            // No card or row text is produced for a password.
            return null;
        }

        public string ToRowString()
        {
            return null;
        }

        public Password ToModel()
        {
            return new Password(this);
        }
    }
}
