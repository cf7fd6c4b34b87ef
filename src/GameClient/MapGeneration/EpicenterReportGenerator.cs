/*
 * EpicenterReportGenerator exposes report generation and start/finish listener registration, all
 * with empty bodies, so these calls have no effect. EpicenterReportWriter saves an EpicenterReport
 * by serializing it with the supplied serializer. It copies the result into the output stream that
 * the locator returns for the name "EpicenterReport". That work runs as deferred work, and the
 * writer returns its promise.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.Serialization;
using ToolsShared.MapGeneration;
using Turbine;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.MapGeneration
{
    public class EpicenterReportGenerator : MonoBehaviour
    {
        public void GenerateReport(IEnumerable<DynamicPopulationInfoPostProcessor> processors)
        {
        }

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
    }

    public class EpicenterReportWriter : IStaticDataWriter<EpicenterReport>
    {
        ISerializer<EpicenterReport> serializer;
        IFileOutputLocator outputLocator;

        static readonly string FILE_NAME = "EpicenterReport";

        public EpicenterReportWriter(ISerializer<EpicenterReport> serializer, IFileOutputLocator outputLocator)
        {
            this.serializer = serializer;
            this.outputLocator = outputLocator;
        }

        /// <summary>
        /// Both streams are disposed when the copy ends. The serialized stream is read from its
        /// current position, so a serializer must return it rewound, as the CSV serializer does.
        /// The copy goes through a buffer of DEFAULT_OUTPUT_BUFFER_SIZE bytes.
        /// </summary>
        public IPromise WriteStaticData(EpicenterReport obj)
        {
            return Deferred.Start(() =>
            {
                using (System.IO.Stream stream = outputLocator.GetOutputStream(FILE_NAME))
                using (System.IO.Stream serializedData = serializer.Serialize(obj))
                {
                    byte[] buffer = new byte[SerializationExtensions.DEFAULT_OUTPUT_BUFFER_SIZE];
                    serializedData.CopyTo(stream, buffer);

                    stream.Flush();
                }
            });
        }

        private string GetUnityPath(string filePath)
        {
            return filePath.Replace('\\', '/');
        }
    }
}
