/*
 * Holds two process-wide flags that start false and can be read or set by any code through static
 * properties.
 */
using System.Windows.Forms;

namespace Welririx.MetaData
{
    public class IdentityMissing
    {
        private static bool bMDDifferent = false;
        public static bool MDDifferent { get { return bMDDifferent; } set { bMDDifferent = value; } }
        private static bool bDBDifferent = false;
        public static bool DBDifferent { get { return bDBDifferent; } set { bDBDifferent = value; } }
        /// <summary>
        /// Creating an instance changes nothing, because both flags are static and shared by every
        /// caller.
        /// </summary>
        public IdentityMissing() { }
    }
}
