using System.Runtime.Serialization;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced business-object collections; an agency can personalize it.
    /// </summary>
    public class EnhancedComponentCollection : ComponentCollection, IEnhancedComponent
    {
        public EnhancedComponentCollection()
        {
        }

        protected EnhancedComponentCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
