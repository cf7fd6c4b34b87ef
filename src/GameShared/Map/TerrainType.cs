/*
 * Lists terrain types with implicit values counting from Water_Flat_Grass at 0, so inserting a
 * member shifts every later value.
 */
namespace GameShared.Map
{
    public enum TerrainType
    {
        /// <summary>
        /// Four regional groups of four members each fill values 0 to 19, ending with
        /// Crownlands_Terrace2_Mountain_Dark at 19.
        /// </summary>
        Water_Flat_Grass,
        Water_Blue_Light,
        Water_Blue_Medium,
        Water_Blue_Dark,
        FarNorth_Flat_Grass,
        FarNorth_Flat_Snow,
        FarNorth_Terrace1_Snow_Dark,
        FarNorth_Terrace2_Snow_Light,
        North_Flat_Grass,
        North_Flat_Grass_Thick,
        North_Terrace1_Forest_Light,
        North_Terrace2_Forest_Dark,
        Dorne_Flat_Grass,
        Dorne_Flat_Sand,
        Dorne_Terrace1_Mountain_Clay,
        Dorne_Terrace2_Mountain_Rock,
        Crownlands_Flat_Grass,
        Crownlands_Flat_Grass_Thick,
        Crownlands_Terrace1_Mountain_Light,
        Crownlands_Terrace2_Mountain_Dark,
        /// <summary>
        /// Five biome groups of three run from BiomeOneA at 20 to BiomeFiveC at 34.
        /// </summary>
        BiomeOneA,
        BiomeOneB,
        BiomeOneC,
        BiomeTwoA,
        BiomeTwoB,
        BiomeTwoC,
        BiomeThreeA,
        BiomeThreeB,
        BiomeThreeC,
        BiomeFourA,
        BiomeFourB,
        BiomeFourC,
        BiomeFiveA,
        BiomeFiveB,
        BiomeFiveC,
        /// <summary>
        /// Empty is 35, and the plain types after it end with Water at 42.
        /// </summary>
        Empty,
        Grass,
        Grass2,
        Grass3,
        Grass4,
        Grass5,
        GroundRoad,
        Water,
    }
}
