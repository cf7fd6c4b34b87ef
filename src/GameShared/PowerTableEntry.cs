/*
 * Gives a power either as a fixed PowerValue or, when that value is zero, through a progression
 * looked up in ProgressionTable.
 */
using Newtonsoft.Json;
using Turbine;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptOut)]
    public class PowerTableEntry : StaticDataObject
    {
        [JsonProperty]
        public DataID PowerProperty { get; set; }

        [WorksheetField("Power Progression", true)]
        [JsonProperty]
        public DataID PowerProgression { get; private set; }

        [WorksheetField("Power", true)]
        [JsonProperty]
        [JsonConverter(typeof(ToStringConverter<double>))]
        public double PowerValue { get; private set; }

        /// <summary>
        /// An entry with neither a value nor a progression reports itself as excluded; otherwise
        /// the base decision applies.
        /// </summary>
        public override bool Exclude()
        {
            return PowerValue == 0 && PowerProgression == DataID.Invalid ? true : base.Exclude();
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // Exactly one source is allowed. A negative value is an error. Zero requires a
            // progression that exists and is a non-decreasing long progression. A positive value
            // must not also name a progression.
            if (PowerValue < 0)
            {
                ec.Add(string.Format("Negative Power Value [{0}] not allowed!", PowerValue));
            }
            else if (PowerValue == 0)
            {
                ProgressionTable progs = StaticDataProvider.Get<ProgressionTable>();
                IProgression prog = progs.Get(PowerProgression);
                if (prog == null)
                {
                    ec.Add(string.Format("Invalid power progression: {0}", PowerProgression.Name));
                }
                else
                {
                    ProgressionVerifier.VerifyNonDecreasingProgression<long>(prog, ec);
                }
            }
            else if (PowerProgression != DataID.Invalid)
            {
                ec.Add(string.Format("Both power progression [{0}] and power value [{1}] specified.", PowerProgression.Name, PowerValue));
            }
        }
    }
}
