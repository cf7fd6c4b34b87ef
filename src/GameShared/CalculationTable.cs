/*
 * Holds game calculations read from a worksheet and keeps them in one ordered list. Each
 * Calculation row names driver properties and an optional client data property.
 * CalculationTable.ImportWorksheets creates a single OrderedCalculations container under the
 * reserved OrderedCalculations ID and appends every Calculation it reads, in worksheet row order.
 * Lookups all go through that container: GetCalculations returns its list, ContainsCalculation
 * scans it, and GetCalculationByDID uses a dictionary built lazily from it on the first call.
 */
using Newtonsoft.Json;
using Turbine;
using System.Collections.Generic;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptOut)]
    [WorksheetExtraHeaders(new string[] { DRIVER_PROPERTIES })]
    public class Calculation : StaticDataObject
    {
        // Starts with an empty driver list so ReadFromExcelWorksheet can append to it.
        public Calculation()
        {
            DriverProperties = new List<DataID>();
        }

        [JsonProperty]
        public List<DataID> DriverProperties
        {
            get;
            private set;
        }

        // Column header pattern for the driver columns; the \d+ lets any number of numbered driver
        // columns be collected.
        private const string DRIVER_PROPERTIES = @"{{Driver Property \d+}}";

        [WorksheetField("Driver Constant", false)]
        [JsonProperty]
        public double DriverConstant { get; private set; }
        [WorksheetField("Display Order", false)]
        [JsonProperty]
        public float DisplayOrder { get; private set; }
        [WorksheetField("Client Data Property", false)]
        [JsonProperty]
        public DataID ClientDataProperty { get; private set; }


        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);
            // Collects the values of all columns matching the driver header pattern. Each name
            // becomes a DataID, created if not yet known, and drivers keep the column order.
            List<string> driverPropNames = reader.GetCollection(DRIVER_PROPERTIES, true);

            for (int i = 0; i < driverPropNames.Count; i++)
            {
                this.DriverProperties.Add(DataID.GetOrCreate(driverPropNames[i]));
            }
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // The client data property is optional: DataID.Invalid skips the check, and any other
            // value must name an entry in PropertyTable.
            if (DataID.Invalid != ClientDataProperty)
            {
                PropertyTable propTable = StaticDataProvider.Get<PropertyTable>();
                Property prop;
                if (!propTable.TryGet(ClientDataProperty, out prop))
                    ec.Add(string.Format("Driver value is neither a property nor a calculation [{0}]", ClientDataProperty));
            }
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class CalculationTable : StaticDataObjectTable<OrderedCalculations>
    {

        /// <summary>
        /// Cache from DID to calculation. It stays null until the first GetCalculationByDID call
        /// and is then built once, from the list as it stands at that moment.
        /// </summary>
        private Dictionary<DataID, Calculation> calculationDictionary;
        /// <summary>
        /// Returns null when no calculation has the given DID.
        /// </summary>
        public Calculation GetCalculationByDID(DataID DID)
        {
            if (calculationDictionary == null)
            {
                InitializeCalculationDictionary();
            }

            Calculation calc;
            if (calculationDictionary.TryGetValue(DID, out calc))
            {
                return calc;
            }

            return null;
        }

        private void InitializeCalculationDictionary()
        {
            calculationDictionary = new Dictionary<DataID, Calculation>();
            foreach (var calc in GetCalculations())
            {
                // Dictionary.Add throws if two calculations share a DID.
                calculationDictionary.Add(calc.DID, calc);
            }
        }

        public List<Calculation> GetCalculations()
        {
            return Objects[ReservedDataID.OrderedCalculations].Calculations;
        }

        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            // Only one container object is created. Its list order is the worksheet row order,
            // which OrderedCalculations.Verify relies on to check that drivers come before the
            // calculations that use them.
            OrderedCalculations singleObject = new OrderedCalculations(ReservedDataID.OrderedCalculations);
            Objects.Add(singleObject.DID.ID, singleObject);
            WorksheetReader reader = WorksheetReader.Create<Calculation>(i_worksheets);
            ReadObjects<Calculation>(reader, ec, (Calculation staticObject) =>
                {
                    AddObject(singleObject, staticObject);
                });
            PostProc(ec);
        }

        public bool ContainsCalculation(DataID calculation)
        {
            // Linear scan of the list; it neither uses nor builds the cached dictionary.
            return -1 != GetCalculations().FindIndex((Calculation other) => other.DID == calculation);
        }

        private void AddObject(OrderedCalculations parent, Calculation staticObject)
        {
            parent.Calculations.Add(staticObject);
        }
    }
}
