/// <summary>
/// Interface that exposes the IGame instance held by a controller.
/// </summary>
public interface IGameController
{
    IGame getGame();
}
