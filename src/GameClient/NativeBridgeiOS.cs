/*
 * ClearBadgeNumber and RequestReview are static methods with empty bodies, so calling either has
 * no effect.
 */
using UnityEngine;

namespace GameClient
{
    public class NativeBridgeiOS : MonoBehaviour
    {
        public static void ClearBadgeNumber() {}
        public static void RequestReview() {}
    }
}
