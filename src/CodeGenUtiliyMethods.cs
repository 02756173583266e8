/*
 * Builds CodeDom statements for generated methods that work with a Result type: declaring a result
 * variable as null or as Result.Success, returning that variable or Result.Success, and assigning
 * a string, int, bool or variable value to a property of a named variable. Each helper is static
 * and stateless and returns a new statement for the caller to add to a method body.
 */
#region Using Directives

using System.Resources;
using System.Windows.Forms;
using System.CodeDom;

#endregion

namespace Welririx.MetaData
{
    public class CodeGenUtiliyMethods
    {
        /// <summary>
        /// Declares a variable of type Result, named by the argument, starting as null, e.g. "res"
        /// gives Result res = null in C#.
        /// </summary>
        public static CodeVariableDeclarationStatement GetStmt_DeclareResultAsNull(string sResultVariableName)
        {
            return new CodeVariableDeclarationStatement("Result", sResultVariableName, new CodePrimitiveExpression(null));
        }

        /// <summary>
        /// A field reference with a null target emits just its name, so the initializer is written
        /// as Result.Success.
        /// </summary>
        public static CodeVariableDeclarationStatement GetStmt_DeclareResultAsSuccess(string sResultVariableName)
        {
            return new CodeVariableDeclarationStatement("Result", sResultVariableName, new CodePropertyReferenceExpression(new
            CodeFieldReferenceExpression(null, "Result"), "Success"));
        }

        public static CodeMethodReturnStatement GetStmt_ReturnResult(string sResultVariableName)
        {
            return new CodeMethodReturnStatement(new CodeVariableReferenceExpression(sResultVariableName));
        }

        /// <summary>
        /// Writes the same Result.Success text as the declaration helper, here through a variable
        /// reference named Result.
        /// </summary>
        public static CodeMethodReturnStatement GetStmt_ReturnSuccess()
        {
            return new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("Result"), "Success"));
        }

        public static CodeAssignStatement GetStmt_AssignStringToProperty(string sTarget, string sProperty, string sValue)
        {
            // A primitive expression emits sValue as an escaped string literal, so a backslash,
            // quote or newline in it stays part of the text; a null value gives "".
            return new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(sTarget), sProperty),
                new CodePrimitiveExpression(sValue ?? ""));
        }

        /// <summary>
        /// An argument reference emits its name verbatim, so 42 becomes the bare text 42 rather
        /// than a quoted literal.
        /// </summary>
        public static CodeAssignStatement GetStmt_AssignIntToProperty(string sTarget, string sProperty, int iValue)
        {
            return new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(sTarget), sProperty),
               new CodeArgumentReferenceExpression(iValue.ToString()));
        }
        /// <summary>
        /// The primitive expression lets each language's generator spell the keyword, such as true
        /// in C#.
        /// </summary>
        public static CodeAssignStatement GetStmt_AssignBoolToProperty(string sTarget, string sProperty, bool bValue)
        {
            return new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(sTarget), sProperty),
               new CodePrimitiveExpression(bValue));
        }

        /// <summary>
        /// sValue is emitted as an identifier, not a literal: "x", "Name", "other" gives x.Name =
        /// other.
        /// </summary>
        public static CodeAssignStatement GetStmt_AssignObjectToProperty(string sTarget, string sProperty, string sValue)
        {
            return new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(sTarget), sProperty),
                new CodeVariableReferenceExpression(sValue));
        }
    }
}
