/// <summary>
/// Interface for a game that can be paused and resumed.
/// </summary>
public interface IGame
{
    void pauseGame();
    void resumeGame();
}
