/*
 * Turns any status value into a DataID named after its type and value. Two subclasses mark the
 * error for notification display or panel display.
 */
using Turbine;

namespace GameShared.Error
{
    public class GenericErrorStatus
    {
        public DataID ErrorID { get; private set; }

        public GenericErrorStatus(object status)
        {
            // For example, an enum type MyStatus with value Busy gives the ID "MyStatus.Busy", and
            // a null status throws.
            this.ErrorID = DataID.GetOrCreate(string.Format("{0}.{1}", status.GetType().Name, status.ToString()));
        }

        public override string ToString()
        {
            return string.Format("GenericErrorStatus: {0}", this.ErrorID.ToString());
        }
    }

    public class GenericNotificationErrorStatus : GenericErrorStatus
    {
        public GenericNotificationErrorStatus(object status) : base(status)
        {
        }
    }

    public class GenericPanelErrorStatus : GenericErrorStatus
    {
        public GenericPanelErrorStatus(object status) : base(status)
        {
        }
    }
}
