using System.Runtime.Serialization;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced link-table business objects; an agency can personalize it.
    /// </summary>
    public class EnhancedLinkComponent : LinkComponent, IEnhancedComponent
    {
        public EnhancedLinkComponent()
        {
        }

        protected EnhancedLinkComponent(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
