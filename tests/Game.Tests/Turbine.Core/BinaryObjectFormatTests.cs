/*
 * Checks binary object formats by round-tripping through memory streams. Two hand-written formats,
 * Marker and Counter, use packed integers and counted arrays. The tests write several objects to
 * one stream and read them back, push edge values through the packed readers and writers, and
 * resolve a format from the container that writes each object's type so mixed objects come back as
 * the right type. A last test checks that the wrong object type is rejected. The tests call Read
 * and Write with a stream and a null context, while the overrides receive a BinaryReader or
 * BinaryWriter.
 */
using System;
using System.IO;
using System.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.IO;
using Xunit;

namespace Game.Tests.Turbine.Core
{
    /// <summary>
    /// Turbine.IO: binary object formats, which the resource databases and static data are
    /// written and read with.
    /// </summary>
    public class BinaryObjectFormatTests
    {
        public class Marker
        {
            public string Name { get; set; }
            public int X { get; set; }
            public long Y { get; set; }
            public string[] Tags { get; set; }
        }

        public class Counter
        {
            public uint Count { get; set; }
        }

        /// <summary>A format in the style of the game's own: packed numbers, counted arrays.</summary>
        public class MarkerFormat : BinaryObjectFormat<Marker>
        {
            /// <summary>
            /// Fields must be read in exactly the order Write wrote them: name, packed X, packed Y,
            /// then the counted tag array.
            /// </summary>
            public override Marker Read(ISerializationContext context, BinaryReader reader)
            {
                return new Marker
                {
                    Name = reader.ReadString(),
                    X = reader.ReadPackedInt32(),
                    Y = reader.ReadPackedInt64(),
                    Tags = reader.ReadArray(() => reader.ReadString()),
                };
            }

            public override void Write(ISerializationContext context, BinaryWriter writer, Marker instance)
            {
                writer.Write(instance.Name);
                writer.WritePacked(instance.X);
                writer.WritePacked(instance.Y);
                // The method group binds to the string overload of Write, which writes each tag
                // the way ReadString reads it.
                writer.WriteArray(instance.Tags, writer.Write);
            }
        }

        public class CounterFormat : BinaryObjectFormat<Counter>
        {
            public override Counter Read(ISerializationContext context, BinaryReader reader)
            {
                return new Counter { Count = reader.ReadPackedUInt32() };
            }

            public override void Write(ISerializationContext context, BinaryWriter writer, Counter instance)
            {
                writer.WritePacked(instance.Count);
            }
        }

        [Fact]
        public void WrittenObjectsReadBackFromTheSameOpenStream()
        {
            var format = new MarkerFormat();
            // The values mix positive, negative and extreme numbers, so both packed readers are
            // exercised beyond small values.
            var first = new Marker { Name = "keep", X = 300, Y = -5, Tags = new[] { "a", "b" } };
            var second = new Marker { Name = "camp", X = int.MinValue, Y = long.MaxValue, Tags = new[] { "c" } };

            using (var stream = new MemoryStream())
            {
                // A null context works here because neither format uses it.
                format.Write(null, stream, first);
                // The format's writer must not close the caller's stream.
                format.Write(null, stream, second);

                stream.Position = 0;
                var readFirst = format.Read(null, stream);
                var readSecond = format.Read(null, stream);

                // Position equal to Length shows the two reads used exactly the bytes that were
                // written, with nothing left over.
                Assert.Equal(stream.Length, stream.Position);
                AssertSame(first, readFirst);
                AssertSame(second, readSecond);
            }
        }

        /// <summary>
        /// 0, 127, 128, -1 and int.MaxValue cover zero, the boundary the test name refers to, a
        /// negative value and the largest value; each is written as a 32-bit and a 64-bit number
        /// and read back in that order.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(127)]
        [InlineData(128)]
        [InlineData(-1)]
        [InlineData(int.MaxValue)]
        public void PackedNumbersKeepTheirValueAtByteBoundaries(int value)
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen is true, so disposing the writer flushes it without closing the stream
                // that is read afterwards.
                using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
                {
                    writer.WritePacked(value);
                    writer.WritePacked((long)value);
                }

                stream.Position = 0;
                using (var reader = new BinaryReader(stream))
                {
                    Assert.Equal(value, reader.ReadPackedInt32());
                    Assert.Equal((long)value, reader.ReadPackedInt64());
                }
            }
        }

        [Fact]
        public void ResolvingFormatFromTheContainerWritesTheTypeAndReadsMixedObjectsBack()
        {
            var services = new BasicServiceCollection();
            // Maps each type to its format; the resolving format looks up the one for each object.
            services.AddBinaryObjectFormatResolver(formats =>
            {
                formats[typeof(Marker)] = new MarkerFormat();
                formats[typeof(Counter)] = new CounterFormat();
            });
            // Lists the types whose identity is written in front of each object, so that Read
            // knows which format to use.
            services.AddBinaryTypeLookupSerializer(new[] { typeof(Marker), typeof(Counter) });
            services.AddResolvingBinaryObjectFormat();
            var format = new BasicServiceProvider(services).GetRequiredService<IBinaryObjectFormat>();

            var objects = new object[]
            {
                new Counter { Count = 70000 },
                new Marker { Name = "poi", X = 1, Y = 2, Tags = new[] { "x" } },
                new Counter { Count = 0 },
            };

            using (var stream = new MemoryStream())
            {
                foreach (var instance in objects)
                {
                    format.Write(null, stream, instance);
                }

                stream.Position = 0;
                // One read per written object; ToArray runs the reads in order.
                var read = objects.Select(_ => format.Read(null, stream)).ToArray();

                Assert.Equal(70000u, Assert.IsType<Counter>(read[0]).Count);
                AssertSame((Marker)objects[1], Assert.IsType<Marker>(read[1]));
                // A count of zero must survive the round trip as well.
                Assert.Equal(0u, Assert.IsType<Counter>(read[2]).Count);
            }
        }

        [Fact]
        public void WritingTheWrongTypeIsRejected()
        {
            // Going through the untyped interface lets a Counter reach MarkerFormat, which has to
            // reject it with ArgumentException.
            IBinaryObjectFormat untyped = new MarkerFormat();

            using (var stream = new MemoryStream())
            {
                Assert.Throws<ArgumentException>(() => untyped.Write(null, stream, new Counter()));
            }
        }

        /// <summary>
        /// Assert.Equal on the tag arrays compares their elements, not the array references.
        /// </summary>
        private static void AssertSame(Marker expected, Marker actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.X, actual.X);
            Assert.Equal(expected.Y, actual.Y);
            Assert.Equal(expected.Tags, actual.Tags);
        }
    }
}
