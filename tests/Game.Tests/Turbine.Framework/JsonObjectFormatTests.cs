/*
 * Writes an object graph to a stream and reads it back through a format whose items are of mixed
 * types. ShelfJsonFormat handles the shelf itself and asks the serialization context for
 * IJsonObjectFormat to handle each item. The services passed to its constructor register that
 * resolving format together with a map from item type to BookJsonFormat or PenJsonFormat. The test
 * writes to a MemoryStream, checks the type tag on an item, rewinds the stream and checks that the
 * read graph matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.IO;
using Turbine.Json;
using Xunit;

namespace Game.Tests.Turbine.Framework
{
    /// <summary>
    /// Turbine.Json: a JSON object format writes an object graph to a stream and reads it back, the nested
    /// items going through the resolving format that the format's own services register.
    /// </summary>
    public class JsonObjectFormatTests
    {
        /// <summary>
        /// Items are typed as object, so the format for each item has to be chosen at run time and
        /// not from the field type.
        /// </summary>
        public class Shelf
        {
            public string Name;
            public List<object> Items = new List<object>();
        }

        public class Book
        {
            public string Title;
            public int Pages;
        }

        public class Pen
        {
            public string Colour;
        }

        private class ShelfJsonFormat : JsonObjectFormat<Shelf>
        {
            /// <summary>
            /// The service configuration goes to the base class. It is the source of the
            /// IJsonObjectFormat that Read and Write look up.
            /// </summary>
            public ShelfJsonFormat(Action<IServiceCollection> configureServices) : base(configureServices) { }

            public override Shelf Read(ISerializationContext context, JObject jObject)
            {
                // Gets the resolving format, which picks the Book or Pen format for each item.
                var itemFormat = context.GetRequiredService<IJsonObjectFormat>();
                var shelf = new Shelf { Name = jObject.GetValueAsString("name") };
                foreach (var item in (JArray)jObject["items"])
                    shelf.Items.Add(itemFormat.Read(context, (JObject)item));
                return shelf;
            }

            public override void Write(ISerializationContext context, JObject jObject, Shelf instance)
            {
                var itemFormat = context.GetRequiredService<IJsonObjectFormat>();
                var items = new JArray();
                foreach (var item in instance.Items)
                {
                    // Each item gets its own empty JObject, which the resolving format fills with
                    // the item's fields and its "$type" entry.
                    var jItem = new JObject();
                    itemFormat.Write(context, jItem, item);
                    items.Add(jItem);
                }
                // The keys "name" and "items" must match the ones that Read looks up.
                jObject["name"] = instance.Name;
                jObject["items"] = items;
            }
        }

        /// <summary>
        /// This is built with no services, because it is only reached through the resolver map
        /// registered in the test.
        /// </summary>
        private class BookJsonFormat : JsonObjectFormat<Book>
        {
            public override Book Read(ISerializationContext context, JObject jObject)
            {
                return new Book { Title = jObject.GetValueAsString("title"), Pages = jObject.GetValueAsInt32("pages") };
            }

            public override void Write(ISerializationContext context, JObject jObject, Book instance)
            {
                jObject["title"] = instance.Title;
                jObject["pages"] = instance.Pages;
            }
        }

        private class PenJsonFormat : JsonObjectFormat<Pen>
        {
            public override Pen Read(ISerializationContext context, JObject jObject)
            {
                return new Pen { Colour = jObject.GetValueAsString("colour") };
            }

            public override void Write(ISerializationContext context, JObject jObject, Pen instance)
            {
                jObject["colour"] = instance.Colour;
            }
        }

        [Fact]
        public void WriteThenRead_RestoresTheGraphThroughTheResolvingFormat()
        {
            var format = new ShelfJsonFormat(services =>
            {
                // Book and Pen are keyed by their runtime type, which the resolving format uses on
                // write to find the format for each item.
                services.AddJsonObjectFormatResolver(formats =>
                {
                    formats[typeof(Book)] = new BookJsonFormat();
                    formats[typeof(Pen)] = new PenJsonFormat();
                });
                // Registers the IJsonObjectFormat that the shelf format asks its context for.
                services.AddResolvingJsonObjectFormat();
            });
            var shelf = new Shelf { Name = "desk" };
            shelf.Items.Add(new Book { Title = "Atlas", Pages = 320 });
            shelf.Items.Add(new Pen { Colour = "blue" });

            using (var stream = new MemoryStream())
            {
                // The context is null here, yet the test expects Shelf's Write to find the item
                // format, so the lookup relies on the services given to the constructor.
                format.Write(null, stream, shelf);

                // The caller's stream stays open, and each item carries the name of its type.
                var json = JObject.Parse(Encoding.UTF8.GetString(stream.ToArray()));
                // Items keep their order, so index 1 is the Pen. Type.GetType must be able to
                // resolve the written "$type" string back to the Pen class.
                Assert.Equal(typeof(Pen), Type.GetType((string)json["items"][1]["$type"]));

                // Write leaves the position at the end of the stream, so it is rewound before
                // reading. Reading the same stream also shows that Write did not dispose it.
                stream.Position = 0;
                var read = format.Read(null, stream);

                Assert.Equal("desk", read.Name);
                // Assert.IsType returns the item already cast, which lets its fields be checked
                // directly.
                var book = Assert.IsType<Book>(read.Items[0]);
                Assert.Equal("Atlas", book.Title);
                Assert.Equal(320, book.Pages);
                Assert.Equal("blue", Assert.IsType<Pen>(read.Items[1]).Colour);
            }
        }
    }
}
