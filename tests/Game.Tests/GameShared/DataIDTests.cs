/*
 * Checks that a DataID's ID is a case-insensitive hash of its name, that its printed form and its
 * bare ID text both convert back through the string cast, and that JSON carries the ID as text
 * while a DataIDService in scope restores the name.
 */
using System;
using GameShared;
using Newtonsoft.Json;
using Xunit;

namespace Game.Tests.GameShared
{
    [Collection(GameSharedCollection.Name)]
    public class DataIDTests
    {
        [Fact]
        public void NameHashesToCaseInsensitiveIdAndPrintedFormParsesBack()
        {
            // The 64-bit Avro fingerprint of the lower-cased name, as stored IDs were made.
            Assert.Equal(-5879204128348160521L, DataID.GetID("XP"));

            var gold = DataID.GetOrCreate("Gold");
            Assert.Equal(DataID.GetID("gold"), gold.ID);
            // Casing does not matter: "Gold", "gold" and "GOLD" hash to one ID, so the values
            // compare equal, while a different name gives a different ID.
            Assert.Equal(gold, DataID.GetOrCreate("GOLD"));
            Assert.NotEqual(gold, DataID.GetOrCreate("Silver"));

            // The printed form keeps the name as well as the ID, so casting it back recovers both.
            var parsed = (DataID)gold.ToString();
            Assert.Equal(gold.ID, parsed.ID);
            Assert.Equal("Gold", parsed.Name);
            // The bare decimal text of the ID also converts, and it gives a value equal to the one
            // made from the name.
            Assert.Equal(gold, (DataID)gold.ID.ToString());
        }

        [Fact]
        public void TextThatIsNeitherAnIdNorThePrintedFormIsRejected()
        {
            // Assert.Throws needs exactly Exception, not a subtype, so the cast must throw that
            // base type for plain text that is not a number.
            Assert.Throws<Exception>(() => (DataID)"Gold");
            // Bracketed text whose ID part is not a number is rejected in the same way.
            Assert.Throws<Exception>(() => (DataID)"ID [twelve] Name [Gold]");
        }

        [Fact]
        public void JsonCarriesTheIdAsTextAndKeepsTheName()
        {
            // Deserialising looks the ID up in the DataID service, so the name is created inside
            // this scope before the JSON round trip.
            using (new DataIDService())
            {
                var wood = DataID.GetOrCreate("Wood");
                string json = JsonConvert.SerializeObject(wood);
                // The ID is written as a quoted string, not as a JSON number.
                Assert.Contains("\"" + wood.ID + "\"", json);

                var back = JsonConvert.DeserializeObject<DataID>(json);
                Assert.Equal(wood, back);
                Assert.Equal("Wood", back.Name);
                // A bare JSON number, not a quoted one, also deserialises to the same DataID.
                Assert.Equal(wood, JsonConvert.DeserializeObject<DataID>(wood.ID.ToString()));
            }
        }
    }
}
