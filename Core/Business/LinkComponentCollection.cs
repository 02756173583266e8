using System.Runtime.Serialization;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the link-table business-object collections.
    /// </summary>
    public class LinkComponentCollection : ComponentCollection
    {
        public LinkComponentCollection()
        {
        }

        protected LinkComponentCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
