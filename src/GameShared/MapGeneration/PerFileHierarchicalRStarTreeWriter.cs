/*
 * Writes a hierarchical R*-tree's static data on a deferred task. The root node is serialized into
 * the root file first, and then the tree writes its subtrees through the same file locator.
 * WriteStaticData returns the promise at once, without waiting for the writing to finish.
 */
using GameShared.Map;
using GameShared.Serialization;
using System;
using System.IO;
using Turbine.Threading.Deferrable;


namespace GameShared.MapGeneration
{
    public class PerFileHierarchicalRStarTreeWriter<T> : IStaticDataWriter<WritableHierarchicalRStarTree<T>> where T : IRectBounded
    {
        IFileOutputLocator fileLocator;
        string rootFileName;
        ISerializer<RStarTree<HierarchicalRStarLeaf>> serializer;

        public PerFileHierarchicalRStarTreeWriter(IFileOutputLocator fileLocator, string rootFileName, ISerializer<RStarTree<HierarchicalRStarLeaf>> serializer)
        {
            this.fileLocator = fileLocator;
            this.rootFileName = rootFileName;
            this.serializer = serializer;
        }

        public IPromise WriteStaticData(WritableHierarchicalRStarTree<T> tree)
        {
            return Deferred.Start(() => WriteStaticDataInternal(tree));
        }

        void WriteStaticDataInternal(WritableHierarchicalRStarTree<T> tree)
        {
            using (Stream outStream = fileLocator.GetOutputStream(rootFileName))
            using (Stream rootBytes = serializer.Serialize(tree.Root))
            {
                byte[] buffer = new byte[SerializationExtensions.DEFAULT_OUTPUT_BUFFER_SIZE];
                // The CopyTo overload that takes a buffer flushes and rewinds outStream
                // afterwards, so the located stream must support seeking.
                rootBytes.CopyTo(outStream, buffer);
            }

            // Runs only after both streams are disposed, so the root file is closed before any
            // subtree is written.
            tree.SerializeSubtrees(fileLocator);
        }
    }
}
