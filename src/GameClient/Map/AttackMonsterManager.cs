/*
 * Turns a map selection into the monster definition and level shown on the attack panel, and keeps
 * an AttackMonsterCommand on the same game object pointed at that selection. Initialize sets
 * SelectionData, whose setter looks the node's type up in the monsters table. Assigning
 * SelectedMonster then creates or clears AttackCommand.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Combat;
    using GameShared.Map;
    using Turbine.ComponentModel;
    using Turbine.Unity;

    internal class AttackMonsterManager : NotificationMonoBehaviour, IInitializable
    {
        private MapSelectionData selectionData;
        public MapSelectionData SelectionData
        {
            get { return this.selectionData; }
            set 
            { 
                // The change is raised under the name SelectedMapNode, not SelectionData.
                this.SetProperty(ref this.selectionData, value, "SelectedMapNode"); 
                // A null selection leaves the previous monster, level and command in place.
                if (this.SelectionData != null)
                {
                    this.UpdateMonsterSelection();
                }
            }
        }

        private PvEMonsterDef selectedMonster;
        public PvEMonsterDef SelectedMonster
        {
            get { return this.selectedMonster; }
            set 
            { 
                this.SetProperty(ref this.selectedMonster, value); 
                this.UpdateAttackCommand();
            }
        }

        private void UpdateMonsterSelection()
        {
            var node = this.SelectionData.SelectedMapNode;
            if (node == null)
            {
                this.SelectedMonster = null;
                return;
            }

            var table = StaticDataProvider.Get<MonstersTable>();
            PvEMonsterDef monster;
            // A node whose type is not in the monsters table clears the monster, which also sets
            // AttackCommand to null.
            if (!table.TryGet(node.TypeID, out monster))
            {
                this.SelectedMonster = null;
                return;
            }

            this.SelectedMonster = monster;

            if (this.SelectedMonster != null)
            {
                // Every monster node is expected to implement ILeveledMapNode, because the cast
                // throws otherwise; the level is set after the command has already been updated.
                var levelNode = (ILeveledMapNode)node;
                this.SelectedMonsterLevel = levelNode.Level;
            }
        }

        private int selectedMonsterLevel;
        public int SelectedMonsterLevel
        {
            get { return this.selectedMonsterLevel; }
            set { this.SetProperty(ref this.selectedMonsterLevel, value); }
        }

        private void UpdateAttackCommand()
        {
            // GetOrAddComponent reuses an existing component, so repeated selections share one
            // command instance; with no monster only the property is cleared and the component
            // stays on the game object.
            if (this.SelectedMonster == null)
            {
                this.AttackCommand = null;
            }
            else
            {
                // add an attack command
                this.AttackCommand = this.gameObject.GetOrAddComponent<AttackMonsterCommand>();
                this.AttackCommand.SelectionData = this.SelectionData;
            }
        }
    
        public void Initialize(object arg, object panelType)
        {
            this.SelectionData = (MapSelectionData)arg;
        }

        private AttackCommandBase attackCommand;
        public AttackCommandBase AttackCommand 
        {
            get { return this.attackCommand; }
            set { this.SetProperty(ref this.attackCommand, value); }
        }
    }
}
