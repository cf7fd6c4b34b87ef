/*
 * Builds the forge's recipe list for one equipment slot. On enable it takes the slot from a
 * ForgeEquipmentEntry data context and then rebinds itself as the context. Assigning
 * FocusEquipmentSlot rebuilds RecipeList in place, with one entry per recipe for that slot.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.StaticData;
using Turbine.Unity.Bindings;
using UnityEngine;
using Turbine.Unity;

public class ForgeRecipeManager : NotificationMonoBehaviour
{
    private EquipmentSlot focusEquipmentSlot;
    public EquipmentSlot FocusEquipmentSlot
    {
        get { return focusEquipmentSlot; }
        set
        {
            this.SetProperty(ref focusEquipmentSlot, value);
            UpdateRecipeList();
        }
    }

    private List<ForgeRecipeEntry> recipeList;
    public List<ForgeRecipeEntry> RecipeList
    {
        get { return recipeList; }
        set { this.SetProperty(ref recipeList, value); }
    }

    void Awake()
    {
        RecipeList = new List<ForgeRecipeEntry>();
    }

    void OnEnable()
    {
        Bindings bindings = GetComponent<Bindings>();
        if (bindings.DataContext is ForgeEquipmentEntry)
        {
            FocusEquipmentSlot = ((ForgeEquipmentEntry)bindings.DataContext).EquipmentSlotData;
            // Once the context is replaced, a later OnEnable finds this object as the context and
            // keeps the previous slot.
            bindings.DataContext = this;
        }
    }

    
    private void UpdateRecipeList()
    {
        RecipeTable table = StaticDataProvider.Get<RecipeTable>();

        RecipeList.Clear();

        List<Recipe> recipes = table.GetAllRecipesForEquipmentSlot(FocusEquipmentSlot.DID);

        ItemTable itemTable = StaticDataProvider.Get<ItemTable>();

        for (int i = 0; i < recipes.Count; i++)
        {
            ForgeRecipeEntry recipe = new ForgeRecipeEntry();
            // ItemData goes first because setting RecipeData runs UpdateRecipe, which reads it.
            recipe.ItemData = itemTable.Get(recipes[i].DID);
            recipe.RecipeData = recipes[i];
            RecipeList.Add(recipe);
        }
        // The list is changed in place, so the change is announced by name.
        this.RaisePropertyChanged("RecipeList");
        return;
    }
}
