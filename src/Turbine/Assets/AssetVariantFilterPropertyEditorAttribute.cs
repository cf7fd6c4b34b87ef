/*
 * Attribute for classes that names an editor class type by string. It can be applied once per
 * class, subclasses inherit it, and the constructor rejects a null name.
 */
using System;

namespace Turbine.Assets
{
    [System.AttributeUsage(
        System.AttributeTargets.Class,
        AllowMultiple = false,
        Inherited = true)]
    public class AssetVariantFilterPropertyEditorAttribute : Attribute
    {
        public string EditorClassTypeName { get; private set; }

        public AssetVariantFilterPropertyEditorAttribute(string editorClassTypeName)
        {
            Guard.Argument.IsNotNull(editorClassTypeName, "editorClassTypeName");

            EditorClassTypeName = editorClassTypeName;
        }
    }
}
