/*
 * Offers registration for started and finished listeners and a DoGeneration entry point. Every
 * body is empty, so each call returns without effect and no registered listener is ever invoked.
 */
using System;
using UnityEngine;
using ToolsShared.MapGeneration;
using GameShared.MapGeneration;
using Turbine;
using Turbine.Threading.Deferrable;
using GameShared.Map;

namespace GameClient.MapGeneration
{
    public class DynamicPopulationInfoComponent : MonoBehaviour
    {
        public void RegisterOnStarted(Action startedWorkingListener)
        {
        }

        public void UnregisterOnStarted(Action startedWorkingListener)
        {
        }

        public void RegisterOnFinished(Action finishedWorkingListener)
        {
        }

        public void UnregisterOnFinished(Action finishedWorkingListener)
        {
        }

        public void DoGeneration()
        {
        }
    }
}
