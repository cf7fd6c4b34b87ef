/*
 * Computes a randomized delay before each retry that grows exponentially and is capped at
 * MaxDelay. The caller passes the 1-based retry number, and the result is a uniform fraction of
 * the cap.
 */
using System;

namespace Turbine.WebUtils
{
   public class ExponentialBackoffRetryPolicy : IRetryPolicy
   {
      private Random _randomGenerator = new Random();

      public int MaxRetries { get; set; }
      public double MaxDelay { get; set; }
      public double BaseRetryTime { get; set; }

      public TimeSpan GetDelay(DateTime initialRequestTime, int attemptNum)
      {
         Guard.Argument.IsInRange(attemptNum, 1, MaxRetries, nameof(attemptNum));

         Guard.State.IsTrue(MaxRetries > 0, "Expected MaxRetries > 0");
         Guard.State.IsTrue(MaxDelay > 0, "Expected MaxDelay > 0");
         Guard.State.IsTrue(BaseRetryTime > 0, "Expected BaseRetryTime > 0");
         
         // With BaseRetryTime 0.25 and attempt 3, the cap is 0.25 × 2^3 = 2 seconds. By attempt 6
         // it would be 16, which clamps to a MaxDelay of 15.
         var delaySeconds = Math.Min(MaxDelay, BaseRetryTime * Math.Pow(2, attemptNum));
         // Full jitter: the wait is drawn uniformly from zero up to the cap.
         delaySeconds = _randomGenerator.NextDouble() * delaySeconds;

         return TimeSpan.FromSeconds(delaySeconds);
      }
   }
}
