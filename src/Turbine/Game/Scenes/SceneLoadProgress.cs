/*
 * Progress of a scene load as a float from 0 to 1, with one event when it changes and another when
 * it reaches 1. Only this assembly and subclasses can set it; SceneManager copies Unity's load
 * progress into it and sets 1 at the end.
 */
using static Turbine.Guard;
using System;

namespace Turbine.Game.Scenes
{
    public class SceneLoadProgress
    {
        public bool IsCompleted
        {
            get
            {
                return this.Progress == 1.0F;
            }
        }
        public event EventHandler<EventArgs> IsCompletedChanged;
        protected virtual void OnIsCompletedChanged(EventArgs e)
        {
            this.IsCompletedChanged?.Invoke(this, e);
        }

        private float progress;
        public float Progress
        {
            get
            {
                return progress;
            }
            protected internal set
            {
                // Out-of-range values are rejected by the guard before anything changes, and
                // setting the current value again raises no events.
                Argument.IsInRange(value, 0.0F, 1.0F, nameof(value), "Value must be between 0.0 and 1.0.");

                if (this.progress == value)
                {
                    return;
                }

                this.progress = value;

                this.OnProgressChanged(EventArgs.Empty);
                if (this.IsCompleted)
                {
                    this.OnIsCompletedChanged(EventArgs.Empty);
                }
            }
        }
        public event EventHandler<EventArgs> ProgressChanged;
        protected virtual void OnProgressChanged(EventArgs e)
        {
            this.ProgressChanged?.Invoke(this, e);
        }
    }
}
