/*
 * Event data for a change in a credit balance: the credit's name, the amount it changed by and the
 * resulting total.
 */
using System;

namespace Turbine.Advertisement
{
    public class CreditsChangedEventArgs : EventArgs
    {
        public string Name { get; }
        public double Change { get; }
        public double NewTotal { get; }

        public CreditsChangedEventArgs(
            string name,
            double change,
            double newTotal)
        {
            this.Name = name;
            this.Change = change;
            this.NewTotal = newTotal;
        }
    }
}
