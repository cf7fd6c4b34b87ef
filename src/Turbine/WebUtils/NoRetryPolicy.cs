/*
 * Allows zero retries, so RestClient's attemptNum < MaxRetries check fails at 0 and GetDelay is
 * not called.
 */
using System;

namespace Turbine.WebUtils
{
   public class NoRetryPolicy
      : IRetryPolicy
   {
      public int MaxRetries => 0;

      public TimeSpan GetDelay(DateTime initialRequestTime, int attemptNum)
      {
         throw new NotSupportedException();
      }
   }
}
