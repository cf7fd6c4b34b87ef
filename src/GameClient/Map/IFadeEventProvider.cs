using System;

namespace GameClient.Map
{
    /// <summary>
    /// Something that fades a map object and tells when a fade begins, advances and ends.
    /// </summary>
    public interface IFadeEventProvider
    {
        event EventHandler<FadeEventArgs> PreBeginFadeEvent;

        event EventHandler<FadeEventArgs> PostEndFadeEvent;

        event EventHandler<FadeEventArgs> UpdateFadeEvent;
    }
}
