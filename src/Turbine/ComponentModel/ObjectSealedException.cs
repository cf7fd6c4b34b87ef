/*
 * Thrown by VerifyAccess in SealableObject and SealableNotificationObject when a change is
 * attempted after Seal; its three constructors just forward to Exception.
 */
using System;

namespace Turbine.ComponentModel
{
    public class ObjectSealedException : Exception
    {
        public ObjectSealedException()
        {
        }

        public ObjectSealedException(string message)
            : base(message)
        {
        }

        public ObjectSealedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
