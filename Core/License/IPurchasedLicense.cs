using System.Collections;

namespace Welririx.Core.License
{
    /// <summary>
    /// The licence component: turns a licence's values into its encrypted content.
    /// </summary>
    public interface IPurchasedLicense
    {
        /// <summary>
        /// Encrypts the licence values (keys Agency, Name, Type, Licnumber, Expire) into sEncrypted.
        /// </summary>
        Result getEncryptStr(Hashtable oValues, ref string sEncrypted);
    }
}
