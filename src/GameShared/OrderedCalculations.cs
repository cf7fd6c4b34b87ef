/*
 * Container for all calculations in evaluation order. Verify checks that every driver is either a
 * property or a calculation that appears earlier in the list.
 */
using Newtonsoft.Json;
using Turbine;
using System.Collections.Generic;

namespace GameShared
{
    public class OrderedCalculations : StaticDataObject
    {
        [JsonProperty]
        public List<Calculation> Calculations { get; set; } = new List<Calculation>();

        public OrderedCalculations()
        {
        }

        public OrderedCalculations(DataID didThis)
        {
            DID = didThis;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            PropertyTable propTable = StaticDataProvider.Get<PropertyTable>();

            for (int i = 0; i < Calculations.Count; i++)
            {
                Calculation curCalc = Calculations[i];

                for (int j = 0; j < curCalc.DriverProperties.Count; j++)
                {
                    DataID driver = curCalc.DriverProperties[j];

                    if (propTable.Get(driver) != null)
                        continue;
                    
                    // Example: for calculations [A, B, C], if B's driver is C, FindIndex gives 2,
                    // which is not below B's index 1, so an error is added. A driver of A would
                    // pass. A calculation that drives itself also fails.
                    int indexInCalcs = Calculations.FindIndex((Calculation other) => other.DID == driver);

                    if (-1 == indexInCalcs)
                        ec.Add(string.Format("Driver value is neither a property nor a calculation [{0}]", driver));
                    else if (indexInCalcs >= i)
                        ec.Add(string.Format("Driver value must appear before a calculation which uses it. Calculation[{0}: {1}] Driver Value[{2}: {3}]", i, curCalc.DID, indexInCalcs, driver));
                }
            }
        }
    }
}
