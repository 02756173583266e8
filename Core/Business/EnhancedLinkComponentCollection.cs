using System.Runtime.Serialization;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced link-table business-object collections; an agency can personalize it.
    /// </summary>
    public class EnhancedLinkComponentCollection : LinkComponentCollection, IEnhancedComponent
    {
        public EnhancedLinkComponentCollection()
        {
        }

        protected EnhancedLinkComponentCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
