/*
 * Describes a character by a settable name, image and icon string.
 */
namespace GameShared {
public interface ICharacterInfo
{
    string Name { get; set; }

    string Image { get; set; }

    string Icon { get; set; }
}
}
