using System.Runtime.Serialization;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced business objects; an agency can personalize it.
    /// </summary>
    public class EnhancedComponent : Component, IEnhancedComponent
    {
        public EnhancedComponent()
        {
        }

        protected EnhancedComponent(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
