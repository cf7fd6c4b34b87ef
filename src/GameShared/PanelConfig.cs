/*
 * Describes one UI panel as a row of static data, read from the "Panels" worksheet or from JSON.
 * Besides the plain columns, a row may carry a dialog model. ReadFromExcelWorksheet reads the
 * extra DialogModelName and DialogModelData columns, builds an instance of the named GameShared
 * type by reflection, and fills it from the JSON text in the data column. If either column is
 * empty, DialogModel is left unset; if the type is unknown, it is null.
 */
using System;
using System.IO;
using System.Text;

using Newtonsoft.Json;

using Turbine;
using Turbine.Resources;
using Turbine.StaticResources;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(new string[] { DIALOG_MODEL_DATA, DIALOG_MODEL_NAME })]
    public class PanelConfig : StaticDataObject
    {
        [JsonProperty]
        [WorksheetField]
        [AssetBundle("GeneratedPanelBundle")]
        public string Prefab { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string PanelType { get; private set; }

        [JsonProperty]
        [WorksheetField("Preload")]
        public bool Preload { get; private set; }

        [JsonProperty]
        [WorksheetField("Instantiate")]
        public bool Instantiate { get; private set; }

        [JsonProperty]
        [WorksheetField("Priority")]
        public int Priority { get; private set; }

        [JsonProperty]
        [WorksheetField("Disables Camera")]
        public bool DisablesCamera { get; private set; }

        // Used for nested panel hierarchies, provide parent
        // panel path
        [JsonProperty]
        [WorksheetField]
        public string Parent { get; private set; }

        // Not a worksheet column; set only by ReadFromExcelWorksheet or from JSON.
        [JsonProperty]
        public object DialogModel{ get; private set; }

        private const string DIALOG_MODEL_DATA = "DialogModelData";

        private const string DIALOG_MODEL_NAME = "DialogModelName";

        public override string MainSheet
        {
            get
            {
                return "Panels";
            }
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }

        private object CreateModelFromName(string modelName)
        {
            if (String.IsNullOrEmpty(modelName))
                return null;

            // Example: "ConfirmDialogModel" becomes "GameShared.ConfirmDialogModel". Without an
            // assembly name, Type.GetType searches only the calling assembly and mscorlib.
            var modelNamespaceName = "GameShared." + modelName;
            var modelType = Type.GetType(modelNamespaceName);
            if (modelType == null)
                return null;

            var ctor = modelType.GetConstructor(Type.EmptyTypes);
            // Requires a public parameterless constructor; without one, GetConstructor returns
            // null and Invoke throws.
            return ctor.Invoke(null);
        }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            var dialogModelData = reader.GetString(DIALOG_MODEL_DATA, "");
            // The data column is checked first, so a name without data creates no model.
            if (String.IsNullOrEmpty(dialogModelData))
                return;

            var dialogModelName = reader.GetString(DIALOG_MODEL_NAME, "");
            if (String.IsNullOrEmpty(dialogModelName))
                return;

            DialogModel = CreateModelFromName(dialogModelName);
            if (DialogModel == null)
                return;

            var stream = new MemoryStream(Encoding.UTF8.GetBytes(dialogModelData));
            // The JSON overwrites only the members it names, and string values pass through the
            // StringLookup converter.
            JsonUtils.Populate(DialogModel, stream);
        }
    }
}
