using System.Runtime.Serialization;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the link-table business objects.
    /// </summary>
    public class LinkComponent : Component
    {
        public LinkComponent()
        {
        }

        protected LinkComponent(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
