/*
 * Static holder for a single method that receives an exception.
 */
using System;
using UnityEngine;

namespace GameClient
{
    public class CrashlyticsUtils
    {
        public static void RecordCustomException(Exception e)
        {
        }
    }
}
