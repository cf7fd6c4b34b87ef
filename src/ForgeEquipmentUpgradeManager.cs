using GameClient;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Unity;

// Token: 0x020001F9 RID: 505
public class ForgeEquipmentUpgradeManager : NotificationMonoBehaviour
{
}
