/*
 * Maps each pricing tier to a fallback store offer. During reading, each row's name is parsed as a
 * PricingTier member name, so the row name both identifies the entry and sets its Tier. Verify
 * checks that the offer exists in OfferTable. The table's Verify requires an entry for every
 * PricingTier value, looked up by using the tier's name as the ID.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
    public class FallbackOffer : StaticDataObject
    {
        public FallbackOffer()
        {
        }

        [JsonProperty("Offer")]
        [WorksheetField("Offer")]
        public DataID Offer { get; private set; }

        [JsonProperty("PricingTier")]
        public PricingTier Tier { get; private set; }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            try
            {
                // Enum.Parse throws for a name that is not a tier; the message is recorded and
                // Tier keeps its default value.
                Tier = (PricingTier)Enum.Parse(typeof(PricingTier), this.DID.Name);
            }
            catch(Exception ex)
            {
                ec.Add(string.Format("Invalid Pricing Tier. Error: {0}", ex.Message));
            }
        }

        public override void Verify(ErrorCollector ec)
        {
            var offer = StaticDataProvider.Get<OfferTable>().Get(Offer);
            if(offer == null)
            {
                ec.Add(string.Format("Contains an offer [{0}] not in the offer table", Offer));
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class FallbackOfferTable : StaticDataObjectTable<FallbackOffer>
    {
        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            foreach (PricingTier pricingTier in Enum.GetValues(typeof(PricingTier)))
            {
                // Uses the tier name as the row ID, matching how ReadFromExcelWorksheet derives
                // Tier from the row name.
                if(!Objects.ContainsKey(DataID.GetID(pricingTier.ToString())))
                {
                    ec.Add(string.Format("FallbackOfferTable must contain an entry for pricing tier [{0}]",
                        pricingTier));
                }
            }
        }
    }
}
