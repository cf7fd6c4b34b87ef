/*
 * Concrete director with base behavior only, registered under its own type.
 */
namespace GameClient
{
    public class UICameraDirector : AbstractCameraDirector
    {
    }
}
