using System;
using System.Reflection;

namespace Welririx.Core
{
    /// <summary>
    /// Reflection helpers for members.
    /// </summary>
    public static class MethodSet
    {
        /// <summary>
        /// The member's first attribute of type T (or derived), null when it has none.
        /// </summary>
        public static T GetTypeAttribute<T>(MemberInfo oMember, bool bInherit) where T : Attribute
        {
            if (oMember == null) { return null; }
            object[] aAttributes = oMember.GetCustomAttributes(typeof(T), bInherit);
            return aAttributes.Length == 0 ? null : (T)aAttributes[0];
        }
    }
}
