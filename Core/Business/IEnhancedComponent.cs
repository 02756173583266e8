namespace Welririx.Core.Business
{
    /// <summary>
    /// A business object an agency can personalize: ServerApplication.LoadPersonalizedComponent gives it.
    /// </summary>
    public interface IEnhancedComponent : IComponent
    {
    }
}
