/*
 * Unity component that, on start, logs the string returned by a serialization speed benchmark.
 */
using UnityEngine;
using GameShared;
using GameClient;

namespace Assets.Scripts.UnitTests
{
    public class SerializationBenchmarker : MonoBehaviour
    {
        public void Start() 
        {
            Debug.Log(SerializationBenchmarks.SerializationSpeed());
        }
    }
}
