using System.Runtime.Serialization;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced code-table business objects; an agency can personalize it.
    /// </summary>
    public class EnhancedComponentCode : ComponentCode, IEnhancedComponent
    {
        public EnhancedComponentCode()
        {
        }

        protected EnhancedComponentCode(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
