/*
 * One row of tutorial data: sequence and module IDs, a row type, a subtype string and a parameter
 * list. TutorialCondition parses SubTypeString into a condition type and copies Parameters.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject( MemberSerialization.OptIn )]
    [WorksheetExtraHeaders("Type")]
    public class TutorialData : StaticDataObject
    {
        private const string ModuleType = "Type";

        public enum DataType
        {
            Invalid = 0,
            Condition,
            Stage
        }

        [JsonProperty]
        [WorksheetField("SequenceID")]
        public DataID SequenceID{get;set;}

        [JsonProperty]
        [WorksheetField("ModuleID")]
        public DataID ModuleID{get;set;}

        /// <summary>
        /// Unlike the neighboring properties, Type has no WorksheetField; the "Type" column is
        /// declared as an extra header instead.
        /// </summary>
        [JsonProperty]
        public DataType Type{get;set;}

        [JsonProperty]
        [WorksheetField("SubType")]
        public string SubTypeString{get;set;}

        [JsonProperty]
        [WorksheetField("Parameters")]
        public List<string> Parameters{get;set;}
    }
}
