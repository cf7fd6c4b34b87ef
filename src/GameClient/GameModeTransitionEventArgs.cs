/*
 * Event data carrying the game mode that a transition event reports, fixed at construction.
 */
using System;

namespace GameClient
{
    public class GameModeTransitionEventArgs : EventArgs
    {
        public eGameMode GameMode { get; private set; }
        public GameModeTransitionEventArgs(eGameMode gameMode)
        {
            this.GameMode = gameMode;
        }
    }
}
