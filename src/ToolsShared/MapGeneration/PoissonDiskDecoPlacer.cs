using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    // A DecoPlacer implementing Poisson Disk Sampling.
    // The core distinguishing feature between this and the simple deco placer is that objects placed with the 
    // Poisson disk sampling method are distributed in a way such that they're typically no closer to one another 
    // than some specified distance. This generates an appearance that these objects are "evenly" spaced.
    public class PoissonDiskDecoPlacer : IDecoPlacer
    {
        // We only want to even this out (the radius calculation) and not actually change the distances
        private const float GLOBAL_RADIUS_MULTIPLIER = 1.0f;

        // this is a safeguard to avoid crashing the server with infinite loops in the event
        // we screw something up in a build
        private const int MAX_ITERATIONS_SAFEGUARD = 100000;

        // This is a container class to hold the context between the placement functions
        // it is an implementation detail and doesn't get used elsewhere
        private class PoissonDiskPlacerState
        {
            // the intended density at each region coord, in region units
            public float[,] DensityByWorldCoord { get; set; }

            // true if coords in this grid can have objects placed, false if not
            public bool[,] CoordAvailability { get; set; }

            // for each column, the number of possible remaining places an object can go
            public int[] RemainingWeightPerColumn { get; set; }

            // total number of discrete coords in X direction
            public int NumDiscretePointsX { get; set; }

            // total number of discrete coords in Y direction
            public int NumDiscretePointsY { get; set; }

            // when all places are full, this is 0. This is the sum of RemainingWeightPerColumn
            public int TotalRemainingWeightX { get; set; }

            // the size of each discrete block
            public MapCoord DiscretePointSize { get; set; }
        }

        public IEnumerable<MapCoord> FindPlacesInArea(DecoGenerationInputs inputs)
        {
            // The main difference from the usual Poisson disc algorithm is that, rather than having a user-specified density
            // the density comes from design constraints.
            PoissonDiskPlacerState placerState = InitAvailableCoords(inputs);
            // If every discrete point starts out with zero density there is nothing to place, and
            // the column picker would be handed an empty range.
            if (placerState.TotalRemainingWeightX == 0)
            {
                return new List<MapCoord>();
            }

            // start the main loop
            return FindPlacesForObjects(placerState, inputs);
        }

        private PoissonDiskPlacerState InitAvailableCoords(DecoGenerationInputs inputs)
        {
            var placerState = new PoissonDiskPlacerState();

            // first scan for the overall density range in this area
            float densityMax = InitDensityAndGetMax(placerState, inputs);

            // The grid is sized from the densest tile, giving the smallest radius and so the
            // finest spacing. For example, a max density of 4 gives a radius of 4^-0.5 = 0.5.
            float radius = GetRadiusFromDensity(densityMax);

            IDecoLayerMapGenSettings settings = DecoGenUtils.GetSettings(inputs);

            // For example, a width of 10 with granularity 2 and radius 0.5 gives ceil(10 * 2 /
            // 0.5) = 40 columns.
            placerState.NumDiscretePointsX = (int)Math.Ceiling(inputs.Extents.Width * settings.PoissonPointGranularity / radius);
            placerState.NumDiscretePointsY = (int)Math.Ceiling(inputs.Extents.Height * settings.PoissonPointGranularity / radius);

            // the size of each discrete block
            placerState.DiscretePointSize = new MapCoord(inputs.Extents.Width / placerState.NumDiscretePointsX, inputs.Extents.Height / placerState.NumDiscretePointsY);

            placerState.CoordAvailability = new bool[placerState.NumDiscretePointsX, placerState.NumDiscretePointsY];
            placerState.RemainingWeightPerColumn = new int[placerState.NumDiscretePointsX];
            // Every point starts open; closed ones are subtracted below through DecreaseWeight,
            // keeping each column total and the grand total in step.
            placerState.TotalRemainingWeightX = placerState.NumDiscretePointsX * placerState.NumDiscretePointsY;

            for (int x = 0; x < placerState.NumDiscretePointsX; x++)
            {
                placerState.RemainingWeightPerColumn[x] = placerState.NumDiscretePointsY;
                for (int y = 0; y < placerState.NumDiscretePointsY; y++)
                {
                    float desiredDensityAt = GetDensityAtRegionCoord(placerState, DiscreteToRegionCoords(placerState, x, y));
                    // Points whose density is zero or below float.Epsilon are closed up front so
                    // the sampler never places anything there.
                    bool canPlaceHere = !(desiredDensityAt <= float.Epsilon);
                    if (!canPlaceHere)
                    {
                        placerState.CoordAvailability[x, y] = false;
                        DecreaseWeight(placerState, x);
                    }
                    else
                    {
                        placerState.CoordAvailability[x, y] = true;
                    }
                }
            }

            return placerState;
        }

        /// <summary>
        /// Radius is the inverse square root of density, so 4 objects per unit area give a spacing
        /// of 0.5 and 0.25 gives 2.
        /// </summary>
        private float GetRadiusFromDensity(float density)
        {
            return GLOBAL_RADIUS_MULTIPLIER * (float)Math.Pow(density, -0.5);
        }

        private float InitDensityAndGetMax(PoissonDiskPlacerState placerState, DecoGenerationInputs inputs)
        {
            float densityMax = 0f;
            IEnumerable<IDensityModifier> allDensityModifiers = DecoGenUtils.GetDensityModifiers(inputs);

            // The density grid is indexed from the extents' minimum corner, one cell per whole
            // unit, rounded up to cover partial tiles.
            placerState.DensityByWorldCoord = new float[(int)Math.Ceiling(inputs.Extents.Width), (int)Math.Ceiling(inputs.Extents.Height)];
            MapCoord regionCoord = new MapCoord();
            for (float y = inputs.Extents.Min.y; y < inputs.Extents.Min.y + Math.Ceiling(inputs.Extents.Height); y++)
            {
                regionCoord.y = y;
                for (float x = inputs.Extents.Min.x; x < inputs.Extents.Min.x + Math.Ceiling(inputs.Extents.Width); x++)
                {
                    regionCoord.x = x;
                    float desiredDensityAt = DecoGenUtils.ComputeDesiredDensityAt(inputs, regionCoord, allDensityModifiers);
                    placerState.DensityByWorldCoord[(int)(regionCoord.x - inputs.Extents.Min.x), (int)(regionCoord.y - inputs.Extents.Min.y)] = desiredDensityAt;
                    densityMax = Math.Max(desiredDensityAt, densityMax);
                }
            }

            return densityMax;
        }

        private IEnumerable<MapCoord> FindPlacesForObjects(PoissonDiskPlacerState placerState, DecoGenerationInputs inputs)
        {
            var result = new List<MapCoord>();

            int iterations = 0;
            // The safeguard caps the result at MAX_ITERATIONS_SAFEGUARD points even if the fill
            // target is never reached.
            while (!Done(placerState, inputs) && iterations < MAX_ITERATIONS_SAFEGUARD)
            {
                // pick a random column that has things that can be placed in it
                // weight the chosen column by the amount of remaining places things can be placed
                // this gets us an even spread when choosing a random spot
                int col = FindWeightedRandomCol(placerState, inputs);

                // pick a random available location within that column and remove it
                int row = FindWeightedRandomRow(placerState, inputs, col);

                MapCoord regionCoord = GetAndRemoveMapCoord(placerState, inputs, col, row);
                result.Add(regionCoord);

                iterations++;
            }

            return result;
        }

        private int FindWeightedRandomCol(PoissonDiskPlacerState placerState, DecoGenerationInputs inputs)
        {
            // This draws a value from 1 to the total open weight, then walks the columns until
            // their cumulative weight reaches it, so columns are chosen in proportion to their
            // open points.
            int randomNumber = inputs.RandomGenerator.Next(placerState.TotalRemainingWeightX) + 1;

            int col;
            // The last column is never subtracted; it is returned whenever the walk runs past all
            // the others.
            for (col = 0; col < placerState.NumDiscretePointsX - 1; col++)
            {
                randomNumber -= placerState.RemainingWeightPerColumn[col];
                if (randomNumber <= 0)
                {
                    break;
                }
            }
            return col;
        }

        private int FindWeightedRandomRow(PoissonDiskPlacerState placerState, DecoGenerationInputs inputs, int col)
        {
            // The row is drawn in the same way within the chosen column, counting only available
            // rows.
            int randomNumber = inputs.RandomGenerator.Next(placerState.RemainingWeightPerColumn[col]) + 1;

            int row;
            for (row = 0; row < placerState.NumDiscretePointsY - 1; row++)
            {
                randomNumber -= (placerState.CoordAvailability[col, row] ? 1 : 0);
                if (randomNumber <= 0)
                {
                    break;
                }
            }
            return row;
        }

        private bool Done(PoissonDiskPlacerState placerState, DecoGenerationInputs inputs)
        {
            IDecoLayerMapGenSettings settings = DecoGenUtils.GetSettings(inputs);
            // For example, with a fill percent of 0.3 the loop stops once 70% or less of all
            // points remain open.
            float weightPerDiscretePoint = placerState.TotalRemainingWeightX;
            float totalWeightPerDiscretePoint = placerState.NumDiscretePointsX * placerState.NumDiscretePointsY;
            // the share of discrete coords still open; done once it falls to what the fill percent allows to stay open
            return weightPerDiscretePoint / totalWeightPerDiscretePoint <= (1 - settings.PoissonFillPercent);
        }

        private MapCoord GetAndRemoveMapCoord(PoissonDiskPlacerState placerState, DecoGenerationInputs inputs, int x, int y)
        {
            // The weighted picks must land on an open point; reaching a closed one means the
            // weights and the availability grid have drifted apart.
            if (!placerState.CoordAvailability[x, y])
            {
                throw new Exception("Error: unavailable point retrieved: " + x + ", " + y);
            }

            // The chosen point is closed through the neighbor sweep, since its own distance of 0
            // falls inside its own radius.
            SetUnavailableAndUpdateNeighbors(placerState, inputs, x, y);

            MapCoord regionCoord = DiscreteToRegionCoords(placerState, x, y);


            // This jitters the point anywhere inside its discrete cell so that placements do not
            // line up on the grid.
            regionCoord = regionCoord + new MapCoord(
                (float)(inputs.RandomGenerator.NextDouble() * placerState.DiscretePointSize.x),
                (float)(inputs.RandomGenerator.NextDouble() * placerState.DiscretePointSize.y));

            return RegionToWorldCoords(inputs, regionCoord);
        }

        private MapCoord DiscreteToRegionCoords(PoissonDiskPlacerState placerState, int x, int y)
        {
            return new MapCoord(x * placerState.DiscretePointSize.x, y * placerState.DiscretePointSize.y);
        }

        /// <summary>
        /// Region coords are offsets from Extents.Min; world coords add that minimum back.
        /// </summary>
        private MapCoord RegionToWorldCoords(DecoGenerationInputs inputs, MapCoord regionCoord)
        {
            return inputs.Extents.Min + regionCoord;
        }

        /// <summary>
        /// This closes every open point inside the exclusion circle around (x, y), keeping the
        /// weight totals in step.
        /// </summary>
        private void SetUnavailableAndUpdateNeighbors(PoissonDiskPlacerState placerState, DecoGenerationInputs inputs, int x, int y)
        {
            MapCoord regionCoord = DiscreteToRegionCoords(placerState, x, y);
            float desiredDensity = GetDensityAtRegionCoord(placerState, regionCoord);
            float currRadius = GetRadiusFromDensity(desiredDensity);

            // The radius is converted into a count of columns; the range is clamped to the grid
            // and Math.Ceiling makes the upper bound reach the circle edge.
            float xRadius = currRadius / placerState.DiscretePointSize.x;
            int startX = (int)Math.Max(0, x - xRadius);
            int endX = (int)Math.Min(placerState.NumDiscretePointsX, Math.Ceiling(x + xRadius));
            for (int xNeighbor = startX; xNeighbor < endX; xNeighbor++)
            {
                // find the height of a slice of the circle of radius currRadius at distance xNeighbor - x from the center
                MapCoord neighbourRegionCoordStart = DiscreteToRegionCoords(placerState, xNeighbor, y);
                // Columns at the edge of the range can lie beyond currRadius, where Acos receives
                // a value over 1 and returns NaN.
                float halfHeightAtX = GetCircleHalfHeightAt(neighbourRegionCoordStart.x - regionCoord.x, currRadius);

                // iterates through the discrete points of this column that lie within the circle
                float yRadius = halfHeightAtX / placerState.DiscretePointSize.y;
                int startY = (int)Math.Max(0, y - yRadius);
                int endY = (int)Math.Min(placerState.NumDiscretePointsY, Math.Ceiling(y + yRadius));
                for (int yNeighbor = startY; yNeighbor < endY; yNeighbor++)
                {
                    // Skipping points that are already closed keeps DecreaseWeight from counting
                    // the same point twice.
                    if (!placerState.CoordAvailability[xNeighbor, yNeighbor])
                    {
                        continue;
                    }

                    bool conflictExists = CheckDistForConflict(placerState, inputs, regionCoord, currRadius, xNeighbor, yNeighbor);

                    if (conflictExists)
                    {
                        DecreaseWeight(placerState, xNeighbor);
                        placerState.CoordAvailability[xNeighbor, yNeighbor] = false;
                    }
                }
            }
        }

        private void DecreaseWeight(PoissonDiskPlacerState placerState, int column)
        {
            placerState.RemainingWeightPerColumn[column]--;
            placerState.TotalRemainingWeightX--;
        }

        private bool CheckDistForConflict(PoissonDiskPlacerState placerState, DecoGenerationInputs inputs, MapCoord regionCoord, float exclusionRadius, int otherX, int otherY)
        {
            MapCoord otherRegionCoord = DiscreteToRegionCoords(placerState, otherX, otherY);
            float density = GetDensityAtRegionCoord(placerState, otherRegionCoord);

            // the distance from the provided point such that, at that distance, the placed object would have a density equal
            // to the desired density at the provided point.
            float distAtOther = GetRadiusFromDensity(density);
            // this modification takes the first thing we would place that would conflict with the place
            // we're currently considering
            float lessDistance = Math.Min(exclusionRadius, distAtOther);

            if(MapCoordUtils.GetDistSquared(regionCoord, otherRegionCoord) < (lessDistance * lessDistance))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// By Pythagoras this returns sqrt(r^2 - d^2); for example r = 5 and d = 3 give 4.
        /// </summary>
        private float GetCircleHalfHeightAt(float distFromCenter, float totalRadius)
        {
            distFromCenter = Math.Abs(distFromCenter);
            return (float)(totalRadius * Math.Sin(Math.Acos(distFromCenter / totalRadius))); 
        }

        private float GetDensityAtRegionCoord(PoissonDiskPlacerState placerState, MapCoord regionCoord)
        {
            // Truncating to an int means any region coord within a tile reads that tile's density.
            return placerState.DensityByWorldCoord[(int)regionCoord.x, (int)regionCoord.y];
        }
    }
}
