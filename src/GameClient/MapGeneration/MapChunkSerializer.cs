using System;
using System.Collections.Generic;
using System.IO;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared;
using GameShared.Map;
using GameShared.Serialization;

namespace GameClient.MapGeneration {
	/// <summary>
	/// Serializes map chunks and writes them out to some location.
	/// </summary>
	public class MapChunkSerializer<T> : GameShared.IStaticDataWriter<IChunkable<T>> {
		/// <summary>
		/// Turns one chunk object into a stream. WriteChunk takes ownership of that stream and
		/// disposes it.
		/// </summary>
		private ISerializer<T> m_singleObjectSerializer;

		/// <summary>
		/// The chunk locator, which tells us where to put each chunk.
		/// </summary>
		private IChunkOutputLocator m_chunkLocator;
		
		/// <summary>
		/// Constructor for a new Map chunk serializer, which can write chunks out to disk, serialized using some given serializer.
		/// </summary>
		/// <param name="singleObjectSerializer">Serializer for the type of map chunk which we'll write out.</param>
		public MapChunkSerializer(ISerializer<T> singleObjectSerializer, IChunkOutputLocator chunkLocator) {
			m_singleObjectSerializer = singleObjectSerializer;
			m_chunkLocator = chunkLocator;
		}

		/// <summary>
		/// Queues one promise per chunk and returns a single promise that settles once all of them
		/// have. Chunk failures are logged, not rethrown.
		/// </summary>
		public IPromise WriteStaticData(IChunkable<T> chunkable) {
			var chunkSerializations = new List<IPromise>();

            var numChunksTall = chunkable.GetNumChunksTall();
            var numChunksWide = chunkable.GetNumChunksWide();
			var chunkSize = chunkable.GetChunkSize();
			var mapPos = new MapCoord();

            for(int chunkY = 0; chunkY < numChunksTall; ++chunkY) {
                // Chunk origins are chunk indices scaled by chunk size, e.g. chunk (3, 2) with
                // size 64 starts at (192, 128).
                mapPos.y = chunkSize.y*chunkY;
                for(int chunkX = 0; chunkX < numChunksWide; ++chunkX) {
                    mapPos.x = chunkSize.x*chunkX;
                    // The loop variables are copied per iteration so each deferred callback writes
                    // to its own chunk indices rather than the final loop values.
                    var targetX = chunkX;
                    var targetY = chunkY;

                    // The output chunk we'll be writing.
                    var serializationPromise = chunkable.GetChunkAt(mapPos).Then(obj => {
                        // The stream must stay open until WriteChunk copies it. WriteChunk
                        // disposes it afterwards.
                        var objSerializedData = m_singleObjectSerializer.Serialize(obj); // Don't put disposable in using here!
                        WriteChunk(targetX, targetY, objSerializedData);
					});

					chunkSerializations.Add(serializationPromise);
                }
            }

			return Deferred.WhenAll(chunkSerializations).Catch(HandleExceptions);
		}

		private void HandleExceptions(Exception ex) {
			var agg = ex as AggregateException;
			if(agg != null) {
				// Logs each inner failure separately and marks all of them handled, so nothing is
				// rethrown.
				agg.Handle(innerException => {
                    LogException(innerException);
					return true;
				});
			} else {
                LogException(ex);
			}
		}

		private void LogException(Exception ex) {
            UnityEngine.Debug.LogError("Exception while writing: " + ex.Message + " stack: " + ex.StackTrace);
		}

		private void WriteChunk(int chunkX, int chunkY, Stream serializedChunk) {
            // Disposes both the serialized source and the output stream even if the copy throws.
            using(serializedChunk) {
                using(var outputStream = m_chunkLocator.GetOutputStream(chunkX, chunkY)) {
                    var bytes = new byte[SerializationExtensions.DEFAULT_OUTPUT_BUFFER_SIZE];
                    serializedChunk.CopyTo(outputStream, bytes);
                }
            }
		}
	}
}
