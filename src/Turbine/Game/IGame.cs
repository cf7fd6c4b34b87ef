/*
 * Contract for a disposable game object: Initialize starts setup, and two events report whether it
 * succeeded or failed.
 */
using System;
using Turbine.Client;

namespace Turbine.Game
{
    public interface IGame : IDisposable
    {
        bool IsInitialized { get; }
        IServiceProvider ServiceProvider { get; }

        event EventHandler<InitializationErrorEventArgs> InitializationError;
        event EventHandler<EventArgs> Initialized;

        void Initialize();
    }
}
