/*
 * An empty component; all its behavior comes from NotificationMonoBehaviour.
 */
using GameClient;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Unity;

public class ForgeEquipmentUpgradeManager : NotificationMonoBehaviour
{
}
