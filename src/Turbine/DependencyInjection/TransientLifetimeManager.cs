/*
 * Holds no value: Value always reads Undefined and ignores assignments, so one shared Default
 * instance serves every registration.
 */
namespace Turbine.DependencyInjection
{
    public class TransientLifetimeManager : LifetimeManager
    {
        public static readonly TransientLifetimeManager Default = new TransientLifetimeManager();

        public override object Value
        {
            get { return Undefined; }
            set { }
        }
    }
}
