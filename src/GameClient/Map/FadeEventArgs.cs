/*
 * Carries the current fade value, kept between 0 and 1, to fade event handlers.
 */
namespace GameClient.Map
{
  public class FadeEventArgs : System.EventArgs
  {
    public float CurrentFade { get; set; }
  }
}
