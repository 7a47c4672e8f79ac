/*
 * Classes for deserialising a feature query result with System.Text.Json. JsonPropertyName ties
 * each property to its exact JSON key. GisCollection holds the field descriptions, the aliases and
 * the features, and each Feature pairs an Attributes record with a point Geometry.
 * EAMSComparersFactory compares Feature objects, and for ASSET_TAG, HIERARCHYID, GlobalId,
 * Mxassetnum and RMC_GUID it treats a blank value on either side as a match.
 */
using System.Text.Json.Serialization;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels
{
    public class GisCollection
    {
        /// <summary>
        /// JsonPropertyName fixes the key. Under default serializer options that match is
        /// case-sensitive, so "DisplayFieldName" in the JSON would leave this null.
        /// </summary>
        [JsonPropertyName("displayFieldName")]
        public string DisplayFieldName { get; set; }

        [JsonPropertyName("fieldAliases")]
        public FieldAliases FieldAliases { get; set; }

        [JsonPropertyName("fields")]
        public Field[] Fields { get; set; }

        [JsonPropertyName("features")]
        public Feature[] Features { get; set; }

        /// <summary>
        /// True when the server returned only part of the matching features. A missing key leaves
        /// it false, which reads as a complete result.
        /// </summary>
        [JsonPropertyName("exceededTransferLimit")]
        public bool ExceededTransferLimit { get; set; }
    }

    /// <summary>
    /// A JSON null or a missing attributes or geometry object leaves the matching property null.
    /// Code reading Attributes.ASSET_TAG and the like must allow for that.
    /// </summary>
    public class Feature
    {
        [JsonPropertyName("attributes")]
        public Attributes Attributes { get; set; }

        [JsonPropertyName("geometry")]
        public Geometry Geometry { get; set; }
    }

    /// <summary>
    /// JSON keys are upper case, but several C# names differ (Objectid, Mxassetnum, GlobalId,
    /// MxStatus), so search by the JSON key to find an attribute. Dates are kept as raw strings, so
    /// no date parsing happens during deserialisation.
    /// </summary>
    public class Attributes
    {
        /// <summary>
        /// Geometry_X and Geometry_Y are strings, unlike the double x and y on Geometry. With
        /// default options, a JSON number in this key throws instead of converting.
        /// </summary>
        [JsonPropertyName("Geometry_X")]
        public string Geometry_X { get; set; }

        [JsonPropertyName("Geometry_Y")]
        public string Geometry_Y { get; set; }

        /// <summary>
        /// A long that is not nullable: a missing key gives 0, and a JSON null throws during
        /// deserialisation.
        /// </summary>
        [JsonPropertyName("OBJECTID")]
        public long Objectid { get; set; }

        /// <summary>
        /// One of the five identifiers that EAMSComparersFactory treats as matching when either
        /// side is null or whitespace.
        /// </summary>
        [JsonPropertyName("ASSET_TAG")]
        public string ASSET_TAG { get; set; }

        [JsonPropertyName("MXASSETNUM")]
        public string Mxassetnum { get; set; }

        [JsonPropertyName("GLOBALID")]
        public string GlobalId { get; set; }

        [JsonPropertyName("MXSTATUS")]
        public string MxStatus { get; set; }

        [JsonPropertyName("LAST_UPDATE_DATE")]
        public string LAST_UPDATE_DATE { get; set; }

        [JsonPropertyName("GFCODE")]
        public string GFCODE { get; set; }

        /// <summary>
        /// Nullable, so a null or missing value gives null. With default options, a number sent as
        /// a quoted string throws.
        /// </summary>
        [JsonPropertyName("ASSET_PRIORITY")]
        public int? ASSET_PRIORITY { get; set; }

        [JsonPropertyName("IP_ADDRESS")]
        public string IP_ADDRESS { get; set; }

        [JsonPropertyName("SUBNET")]
        public string SUBNET { get; set; }

        [JsonPropertyName("GATEWAY")]
        public string GATEWAY { get; set; }

        [JsonPropertyName("CONNECTION_TYPE")]
        public string CONNECTION_TYPE { get; set; }

        [JsonPropertyName("CAMERA_TYPE")]
        public string CAMERA_TYPE { get; set; }

        [JsonPropertyName("MANUFACTURER")]
        public string MANUFACTURER { get; set; }

        [JsonPropertyName("MODEL_NO")]
        public string MODEL_NO { get; set; }

        [JsonPropertyName("INSTALLATIONDATE")]
        public string INSTALLATIONDATE { get; set; }

        [JsonPropertyName("FIRMWARE_VERSION")]
        public string FIRMWARE_VERSION { get; set; }

        [JsonPropertyName("FIRMWARE_YEAR")]
        public string FIRMWARE_YEAR { get; set; }

        [JsonPropertyName("MANUFACTURING_YEAR")]
        public string MANUFACTURING_YEAR { get; set; }

        [JsonPropertyName("SERIAL_NO")]
        public string SERIAL_NO { get; set; }

        [JsonPropertyName("WARRANTY_END")]
        public string WARRANTY_END { get; set; }

        [JsonPropertyName("STRUCTURE_ASSET_TAG")]
        public string STRUCTURE_ASSET_TAG { get; set; }

        [JsonPropertyName("PROJECT_ID")]
        public string PROJECT_ID { get; set; }

        [JsonPropertyName("PROJECT_CODE")]
        public string PROJECT_CODE { get; set; }

        [JsonPropertyName("MXSITEID")]
        public string MXSITEID { get; set; }

        [JsonPropertyName("MXLOCATION")]
        public string MXLOCATION { get; set; }

        [JsonPropertyName("ROWSTAMP")]
        public string ROWSTAMP { get; set; }

        [JsonPropertyName("NRS_NUMBER")]
        public string NRS_NUMBER { get; set; }

        [JsonPropertyName("NRS_SECTION_NUMBER")]
        public string NRS_SECTION_NUMBER { get; set; }

        [JsonPropertyName("ROAD_CLASS")]
        public string ROAD_CLASS { get; set; }

        [JsonPropertyName("ROAD_TYPE")]
        public string ROAD_TYPE { get; set; }

        [JsonPropertyName("DISTRICT")]
        public string DISTRICT { get; set; }

        [JsonPropertyName("MUNICIPALITY")]
        public string MUNICIPALITY { get; set; }

        /// <summary>
        /// Same rules as ASSET_PRIORITY: null or missing gives null, and a quoted number throws
        /// with default options.
        /// </summary>
        [JsonPropertyName("ZONE_NO")]
        public int? ZONE_NO { get; set; }

        [JsonPropertyName("HIERARCHYID")]
        public string HIERARCHYID { get; set; }

        [JsonPropertyName("LAST_EDITED_BY")]
        public string LAST_EDITED_BY { get; set; }

        [JsonPropertyName("SURVEY_DATE")]
        public string SURVEY_DATE { get; set; }

        [JsonPropertyName("SURVEY_METHOD")]
        public string SURVEY_METHOD { get; set; }

        [JsonPropertyName("ASSET_CONDITION")]
        public string ASSET_CONDITION { get; set; }

        [JsonPropertyName("ASSET_CONDITION_DT")]
        public string ASSET_CONDITION_DT { get; set; }

        [JsonPropertyName("REMARKS")]
        public string REMARKS { get; set; }

        [JsonPropertyName("DESCRIPTION")]
        public string DESCRIPTION { get; set; }

        [JsonPropertyName("BIM_ID")]
        public string BIM_ID { get; set; }

        /// <summary>
        /// Another comparer identifier. Like ASSET_TAG, it counts as a match whenever either side
        /// is blank.
        /// </summary>
        [JsonPropertyName("RMC_GUID")]
        public string RMC_GUID { get; set; }

        [JsonPropertyName("FRAMEWORKZONE")]
        public string FRAMEWORKZONE { get; set; }

        [JsonPropertyName("MAINTAINER")]
        public string MAINTAINER { get; set; }

        [JsonPropertyName("PARENT_ASSET_ID")]
        public string PARENT_ASSET_ID { get; set; }

        [JsonPropertyName("CREATED_USER")]
        public string CREATED_USER { get; set; }

        [JsonPropertyName("CREATED_DATE")]
        public string CREATED_DATE { get; set; }

        [JsonPropertyName("LAST_EDITED_USER")]
        public string LAST_EDITED_USER { get; set; }

        [JsonPropertyName("LAST_EDITED_DATE")]
        public string LAST_EDITED_DATE { get; set; }

        [JsonPropertyName("CONTRACT_NO")]
        public string CONTRACT_NO { get; set; }

        [JsonPropertyName("FEATURE_LEVEL")]
        public string FEATURE_LEVEL { get; set; }

        [JsonPropertyName("OWNER")]
        public string OWNER { get; set; }

        [JsonPropertyName("PROJ_REF")]
        public string PROJ_REF { get; set; }

        [JsonPropertyName("SOURCE_DATA_INPUT_FORMAT")]
        public string SOURCE_DATA_INPUT_FORMAT { get; set; }

        [JsonPropertyName("STREET_NO")]
        public string STREET_NO { get; set; }

        [JsonPropertyName("FEATURE_STATUS")]
        public string FEATURE_STATUS { get; set; }

        [JsonPropertyName("EDIT_STATUS")]
        public string EDIT_STATUS { get; set; }

        [JsonPropertyName("QA_QC_STATUS")]
        public string QA_QC_STATUS { get; set; }

        [JsonPropertyName("EDIT_COMMENTS")]
        public string EDIT_COMMENTS { get; set; }

        [JsonPropertyName("QA_QC_COMMENTS")]
        public string QA_QC_COMMENTS { get; set; }
    }

    /// <summary>
    /// A point with double coordinates. A missing x or y gives 0, so a zero coordinate cannot be
    /// told apart from an absent one.
    /// </summary>
    public class Geometry
    {
        [JsonPropertyName("x")]
        public double x { get; set; }

        [JsonPropertyName("y")]
        public double y { get; set; }
    }

    /// <summary>
    /// Only four alias keys are mapped, and other keys in fieldAliases are dropped. ITEM_CODE
    /// appears here but has no property in Attributes.
    /// </summary>
    public class FieldAliases
    {
        [JsonPropertyName("OBJECTID")]
        public string Objectid { get; set; }

        [JsonPropertyName("ITEM_CODE")]
        public string ItemCode { get; set; }

        [JsonPropertyName("ASSET_TAG")]
        public string AssetTag { get; set; }

        [JsonPropertyName("MXASSETNUM")]
        public string Mxassetnum { get; set; }
    }

    /// <summary>
    /// Length is nullable and stays null when a field description has no length key.
    /// </summary>
    public class Field
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("alias")]
        public string Alias { get; set; }

        [JsonPropertyName("length")]
        public long? Length { get; set; }
    }
}
