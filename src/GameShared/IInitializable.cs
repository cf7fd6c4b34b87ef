/*
 * Lets an object be set up from an untyped argument and panel type.
 */
namespace GameShared {
    public interface IInitializable
    {
        void Initialize( object arg, object panelType );
    }
}
