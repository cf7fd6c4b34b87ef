/*
 * Replaces the Radial360 fill of a UI Image with a mirrored fill. The rect is split at the
 * horizontal centre of its full drawing rect, and each half is clipped by a straight cut line that
 * runs from that centre on the y edge to the outer side, at a height set by fillAmount.
 * OnPopulateMesh hands every other fill method, and a full fill, back to Image. Otherwise
 * GenerateMesh builds padded and unpadded rects, finds where the cut line crosses each half's
 * edges with TryGetIntersection, and emits one or two quads per half through AddQuad, which maps
 * positions back to sprite UVs. The static scratch arrays are shared by all instances and
 * overwritten on every pass.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace GameClient {

    // Class written so the infinity symbol (radial meter) can be drawn blue
    // up to some point and then black after that point
    public class MirrorFillImage : Image {

        /// <summary>
        /// Positions of the quad about to be emitted, and the UVs AddQuad computes for it; the
        /// contents only mean something within a single GenerateMesh pass.
        /// </summary>
        private static readonly Vector3[] s_Xy = new Vector3[4];
        private static readonly Vector3[] s_Uv = new Vector3[4];

        /// <summary>
        /// Endpoints of the current half's cut line, and of the rect edge being tested against it.
        /// </summary>
        private static readonly Vector2[] cutLine = new Vector2[2];
        private static readonly Vector2[] lineSegment = new Vector2[2];
        /// <summary>
        /// Corners of the current half in the order (x,y), (x,w), (z,w), (z,y); the edge tests and
        /// the quad building below depend on these indices.
        /// </summary>
        private static readonly Vector3[] spriteMeshVerts = new Vector3[4];

        protected override void OnPopulateMesh(VertexHelper toFill) {
            // A full fill draws the whole sprite exactly as a plain Image would, so no clipping is
            // needed.
            if( fillMethod != FillMethod.Radial360 || fillAmount == 1 ) {
                base.OnPopulateMesh( toFill );
                return;
            }

            GenerateMesh( toFill, preserveAspect );
        }

        private void GenerateMesh(VertexHelper toFill, bool preserveAspect) {
            toFill.Clear();

            // figure out the bounds of the circle. In order to draw the
            // infinity symbol with this texture, the fill must start and end
            // in the center - meaning we have to draw from the center coord
            // towards some point left or right of the center, usually.
            Vector4 drawingDimensions = GetDrawingDimensions( preserveAspect );
            // The cut line is built from the unpadded rect, so it stays fixed relative to the
            // whole sprite while padding only trims the area actually drawn.
            Vector4 fullDimensions = GetFullDrawingDimensions( preserveAspect );
            // With no sprite every UV collapses to zero.
            Vector4 textureExtents = overrideSprite != null ? DataUtility.GetOuterUV( overrideSprite ) : Vector4.zero;

            float halfWay = (fullDimensions.x + fullDimensions.z) * 0.5f;
            for( int i = 0; i < 2; ++i ) {
                // Figure out if we need to draw the left side or the right side - if the drawing dimensions
                // are entirely on one side of the infinity symbol then we can skip handling that case.
                if( i == 0 ) {
                    // The padded rect lies wholly right of centre, so there is no left half to
                    // draw.
                    if( drawingDimensions.x > halfWay ) {
                        continue;
                    }

                    cutLine[0].x = fullDimensions.x;
                    // Example: with a full rect of 0..100 on both axes and fill 0.25, the left cut
                    // line runs from (0,75) to (50,0); with fill 0 it starts at (0,100). The right
                    // half mirrors this.
                    cutLine[0].y = fullDimensions.y + (fullDimensions.w - fullDimensions.y) * ( 1 - fillAmount );
                    cutLine[1].x = (fullDimensions.x + fullDimensions.z) * 0.5f;
                    cutLine[1].y = fullDimensions.y;

                    spriteMeshVerts[0].x = drawingDimensions.x;
                    spriteMeshVerts[1].x = drawingDimensions.x;
                    // Clamping to the centre keeps the left half from drawing into the right one.
                    spriteMeshVerts[2].x = Mathf.Min( halfWay, drawingDimensions.z );
                    spriteMeshVerts[3].x = Mathf.Min( halfWay, drawingDimensions.z );

                    spriteMeshVerts[0].y = drawingDimensions.y;
                    spriteMeshVerts[1].y = drawingDimensions.w;
                    spriteMeshVerts[2].y = drawingDimensions.w;
                    spriteMeshVerts[3].y = drawingDimensions.y;
                } else {
                    // The padded rect lies wholly left of centre, so there is no right half to
                    // draw.
                    if( drawingDimensions.z < halfWay ) {
                        continue;
                    }

                    cutLine[0].x = (fullDimensions.x + fullDimensions.z) * 0.5f;
                    cutLine[0].y = fullDimensions.y;
                    cutLine[1].x = fullDimensions.z;
                    cutLine[1].y = fullDimensions.y + (fullDimensions.w - fullDimensions.y) * ( 1 - fillAmount );

                    spriteMeshVerts[0].x = Mathf.Max( drawingDimensions.x, halfWay );
                    spriteMeshVerts[1].x = Mathf.Max( drawingDimensions.x, halfWay );
                    spriteMeshVerts[2].x = drawingDimensions.z;
                    spriteMeshVerts[3].x = drawingDimensions.z;

                    spriteMeshVerts[0].y = drawingDimensions.y;
                    spriteMeshVerts[1].y = drawingDimensions.w;
                    spriteMeshVerts[2].y = drawingDimensions.w;
                    spriteMeshVerts[3].y = drawingDimensions.y;
                }

                // Write out the vertices and texture coordinates for the sprite based on
                // the angle of the cut line, the left of the sprite rectangle.
                {
                    // Tests the edge at drawingDimensions.y. In the 0..100 example the cut line
                    // meets it at the centre corner (50,0), and the 0.1 tolerance in
                    // TryGetIntersection lets that corner count as a hit.
                    lineSegment[0] = spriteMeshVerts[0];
                    lineSegment[1] = spriteMeshVerts[3];

                    Vector2 topIntersect;
                    if( !TryGetIntersection( lineSegment, cutLine, out topIntersect )) {
                        // There's no intersection, sprite should render full.
                        AddQuad( toFill, spriteMeshVerts, textureExtents, drawingDimensions );
                        // The cut line misses this edge, so the whole half is drawn uncut.
                        continue;
                    }

                    // See if the cut line also intersects with the side of the drawing rect.
                    lineSegment[0] = spriteMeshVerts[1];
                    // The opposite horizontal edge, at drawingDimensions.w.
                    lineSegment[1] = spriteMeshVerts[2];

                    Vector2 sideIntersect;
                    // The cut line crosses both horizontal edges, so a single quad keeps the
                    // centre-side part: both crossings plus the two corners nearest halfWay.
                    if( TryGetIntersection( lineSegment, cutLine, out sideIntersect )) {
                        if( i == 0 ) {
                            s_Xy[0] = topIntersect;
                            s_Xy[1] = sideIntersect;
                            s_Xy[2] = spriteMeshVerts[2];
                            s_Xy[3] = spriteMeshVerts[3];
                        } else {
                            s_Xy[0] = spriteMeshVerts[0];
                            s_Xy[1] = spriteMeshVerts[1];
                            s_Xy[2] = sideIntersect;
                            s_Xy[3] = topIntersect;
                        }

                        AddQuad( toFill, s_Xy, textureExtents, drawingDimensions );
                        continue;
                    }

                    // There is no side intersection,
                    // this angle cuts through the side of the drawing
                    // rect and the top.

                    // Get the intersection with the horizontal side of the
                    // sprite rect and use the y value on the y axis for both
                    // squares.
                    if( i == 0 ) {
                        // Tests the outer vertical edge of the half: drawingDimensions.x on the
                        // left and drawingDimensions.z on the right.
                        lineSegment[0] = spriteMeshVerts[0];
                        lineSegment[1] = spriteMeshVerts[1];
                    } else {
                        lineSegment[0] = spriteMeshVerts[2];
                        lineSegment[1] = spriteMeshVerts[3];
                    }

                    Vector2 inCircleIntersect;
                    if( !TryGetIntersection( lineSegment, cutLine, out inCircleIntersect ) ) {
                        // Returning here ends the whole mesh build, so the other half is not
                        // emitted either.
                        Debug.LogError( "Image Fill found no top or side intersection!" );
                        return;
                    }

                    // First quad is a full-width strip from the crossing height up to w; in the
                    // fill 0.25 example it spans y 75..100 and x 0..50.
                    s_Xy[0] = spriteMeshVerts[0];
                    s_Xy[0].y = inCircleIntersect.y;
                    s_Xy[1] = spriteMeshVerts[1];
                    s_Xy[2] = spriteMeshVerts[2];
                    s_Xy[3] = spriteMeshVerts[3];
                    s_Xy[3].y = inCircleIntersect.y;

                    AddQuad( toFill, s_Xy, textureExtents, drawingDimensions );

                    // Second quad lies below the crossing height, with one corner moved onto the
                    // first crossing. In the example it becomes (50,0), (0,75), (50,75), (50,0): a
                    // degenerate quad that draws the triangle between the cut line and the centre.
                    s_Xy[0] = spriteMeshVerts[0];
                    s_Xy[1] = spriteMeshVerts[1];
                    s_Xy[1].y = inCircleIntersect.y;
                    s_Xy[2] = spriteMeshVerts[2];
                    s_Xy[2].y = inCircleIntersect.y;
                    s_Xy[3] = spriteMeshVerts[3];

                    if( i == 0 ) {
                        s_Xy[0].x = topIntersect.x;
                    } else {
                        s_Xy[3].x = topIntersect.x;
                    }

                    AddQuad( toFill, s_Xy, textureExtents, drawingDimensions );
                } // scope
            }
        }

        /// <summary>
        /// InverseLerp turns each position into a 0..1 fraction of the padded rect (clamped to that
        /// range), and Lerp maps that fraction into the sprite's outer UV range. Example: x 25 in
        /// 0..100 with a UV x range of 0.5..1 gives 0.25, which becomes 0.625.
        /// </summary>
        private void AddQuad(VertexHelper toFill, Vector3[] newVerts, Vector4 textureExtents, Vector4 meshExtents) {
            // compute the u and v tex coords of each of the four vertices.
            // we might need to handle rotated sprites here, but ATM no sprites are rotated.
            float u0 = Mathf.InverseLerp(meshExtents.x, meshExtents.z, newVerts[0].x);
            float u1 = Mathf.InverseLerp(meshExtents.x, meshExtents.z, newVerts[1].x);
            float u2 = Mathf.InverseLerp(meshExtents.x, meshExtents.z, newVerts[2].x);
            float u3 = Mathf.InverseLerp(meshExtents.x, meshExtents.z, newVerts[3].x);

            float v0 = Mathf.InverseLerp(meshExtents.y, meshExtents.w, newVerts[0].y);
            float v1 = Mathf.InverseLerp(meshExtents.y, meshExtents.w, newVerts[1].y);
            float v2 = Mathf.InverseLerp(meshExtents.y, meshExtents.w, newVerts[2].y);
            float v3 = Mathf.InverseLerp(meshExtents.y, meshExtents.w, newVerts[3].y);

            s_Uv[0].x = Mathf.Lerp( textureExtents.x, textureExtents.z, u0 );
            s_Uv[0].y = Mathf.Lerp( textureExtents.y, textureExtents.w, v0 );

            s_Uv[1].x = Mathf.Lerp( textureExtents.x, textureExtents.z, u1 );
            s_Uv[1].y = Mathf.Lerp( textureExtents.y, textureExtents.w, v1 );

            s_Uv[2].x = Mathf.Lerp( textureExtents.x, textureExtents.z, u2 );
            s_Uv[2].y = Mathf.Lerp( textureExtents.y, textureExtents.w, v2 );

            s_Uv[3].x = Mathf.Lerp( textureExtents.x, textureExtents.z, u3 );
            s_Uv[3].y = Mathf.Lerp( textureExtents.y, textureExtents.w, v3 );

            // Uses the Image's own color for all four vertices.
            AddQuad( toFill, newVerts, color, s_Uv );
        }

        /// <summary>
        /// Writes each segment as a x + b y = c, with a = dy and b = x0 - x1, and solves the pair
        /// by Cramer's rule. The result counts only if it lies on both segments.
        /// </summary>
        private bool TryGetIntersection(Vector2[] line1, Vector2[] line2, out Vector2 intersect) {
            // Test for parallel lines and overlapping lines 
            // xa dy - ya dx = 0
            // intersect_x x dy + intersect_y x dx = c
            // where c = xa x dy + ya x dx

            float d1 = line1[1].y - line1[0].y;           // dy1
            float d2 = line1[0].x - line1[1].x;           // dx1
            float c1 = (d1 * line1[0].x) + (d2 * line1[0].y);

            float d3 = line2[1].y - line2[0].y;           // dy2
            float d4 = line2[0].x - line2[1].x;           // dx2
            float c2 = (d3 * line2[0].x) + (d4 * line2[0].y);

            float determinant = d1 * d4 - d3 * d2;

            // A zero determinant means the lines are parallel or collinear; intersect is zeroed
            // and no crossing is reported.
            if (determinant == 0) {
                intersect.x = 0;
                intersect.y = 0;
                return false;
            }

            intersect.x = (d4 * c1 - d2 * c2) / determinant;
            intersect.y = (d1 * c2 - d3 * c1) / determinant;

            // The solved point must fall inside the overlap of both segments' bounding boxes,
            // widened by 0.1 on every side. For a vertical segment at x = 0 this still accepts x
            // from -0.1 to 0.1, which absorbs float error at corners.
            float leftCeiling   = Mathf.Max(Mathf.Min(line1[0].x, line1[1].x), Mathf.Min(line2[0].x, line2[1].x)) - .1f;
            float rightFloor    = Mathf.Min(Mathf.Max(line1[0].x, line1[1].x), Mathf.Max(line2[0].x, line2[1].x)) + .1f;

            float topCeiling    = Mathf.Max(Mathf.Min(line1[0].y, line1[1].y), Mathf.Min(line2[0].y, line2[1].y)) - .1f;
            float bottomFloor   = Mathf.Min(Mathf.Max(line1[0].y, line1[1].y), Mathf.Max(line2[0].y, line2[1].y)) + .1f;

            if (intersect.x < leftCeiling || intersect.x > rightFloor)
                return false;

            if (intersect.y < topCeiling || intersect.y > bottomFloor)
                return false;

            return true;
        }

        /// <summary>
        /// Vertices are added in the given order and joined as triangles 0-1-2 and 2-3-0, so
        /// callers must pass the corners in perimeter order.
        /// </summary>
        private static void AddQuad(VertexHelper vertexHelper, Vector3[] quadPositions, Color32 color, Vector3[] quadUVs) {
            int startIndex = vertexHelper.currentVertCount;

            for (int i = 0; i < 4; ++i)
                vertexHelper.AddVert( quadPositions[i], color, quadUVs[i] );

            // Setup indices for the next 2 triangles (one quad).
            vertexHelper.AddTriangle( startIndex, startIndex + 1, startIndex + 2 );
            vertexHelper.AddTriangle( startIndex + 2, startIndex + 3, startIndex );
        }

        /// <summary>
        /// Axis-aligned variant, with corners in the same order: min-min, min-max, max-max,
        /// max-min.
        /// </summary>
        private static void AddQuad(VertexHelper vertexHelper, Vector2 posMin, Vector2 posMax, Color32 color, Vector2 uvMin, Vector2 uvMax) {
            int startIndex = vertexHelper.currentVertCount;

            vertexHelper.AddVert( new Vector3( posMin.x, posMin.y, 0 ), color, new Vector2( uvMin.x, uvMin.y ) );
            vertexHelper.AddVert( new Vector3( posMin.x, posMax.y, 0 ), color, new Vector2( uvMin.x, uvMax.y ) );
            vertexHelper.AddVert( new Vector3( posMax.x, posMax.y, 0 ), color, new Vector2( uvMax.x, uvMax.y ) );
            vertexHelper.AddVert( new Vector3( posMax.x, posMin.y, 0 ), color, new Vector2( uvMax.x, uvMin.y ) );

            // Setup indices for the next 2 triangles (one quad).
            vertexHelper.AddTriangle( startIndex, startIndex + 1, startIndex + 2 );
            vertexHelper.AddTriangle( startIndex + 2, startIndex + 3, startIndex );
        }

        /// <summary>
        /// With preserveAspect, one axis shrinks to the sprite's ratio and is offset by the pivot.
        /// Example: a 100x100 rect and a sprite with ratio 2 give a height of 50, and with pivot y
        /// 0.5 the rect moves up by 25.
        /// </summary>
        private Vector4 GetFullDrawingDimensions(bool shouldPreserveAspect) {
            Vector2 spriteSize = overrideSprite == null ? Vector2.zero : new Vector2( overrideSprite.rect.width, overrideSprite.rect.height );

            Rect r = GetPixelAdjustedRect();

            if( shouldPreserveAspect && spriteSize.sqrMagnitude > 0.0f ) {
                float spriteRatio = spriteSize.x / spriteSize.y;
                float rRatio      = r.width  / r.height;

                if( spriteRatio > rRatio ) {
                    float oldHeight = r.height;
                    r.height        = r.width * ( 1.0f / spriteRatio );
                    r.y            += ( oldHeight - r.height ) * rectTransform.pivot.y;
                } else {
                    float oldWidth  = r.width;
                    r.width         = r.height * spriteRatio;
                    r.x             += ( oldWidth - r.width ) * rectTransform.pivot.x;
                }
            }

            Vector4 v = new Vector4( r.x, r.y, r.x + r.width, r.y + r.height );

            return v;
        }

        private Vector4 GetDrawingDimensions(bool shouldPreserveAspect) {

            // Padding becomes fractions of the sprite's rounded pixel size, then scales the fitted
            // rect. Example: a 100-wide sprite with left and right padding of 10 on a 200-wide
            // rect draws from r.x+20 to r.x+180.
            Vector4 padding = overrideSprite == null ? Vector4.zero : DataUtility.GetPadding( overrideSprite );
            Vector2 spriteSize = overrideSprite == null ? Vector2.zero : new Vector2( overrideSprite.rect.width, overrideSprite.rect.height);

            Rect r = GetPixelAdjustedRect();

            int spriteW = Mathf.RoundToInt( spriteSize.x );
            int spriteH = Mathf.RoundToInt( spriteSize.y );

            Vector4 size = new Vector4(
                padding.x / spriteW,
                padding.y / spriteH,
                ( spriteW - padding.z ) / spriteW,
                ( spriteH - padding.w ) / spriteH
            );

            // Same aspect fit as GetFullDrawingDimensions, so the padded rect stays inside the
            // full one.
            if( shouldPreserveAspect && spriteSize.sqrMagnitude > 0.0f ) {
                float spriteRatio = spriteSize.x / spriteSize.y;
                float rRatio      = r.width  / r.height;

                if( spriteRatio > rRatio ) {
                    float oldHeight = r.height;
                    r.height        = r.width * ( 1.0f / spriteRatio );
                    r.y            += ( oldHeight - r.height ) * rectTransform.pivot.y;

                } else {
                    float oldWidth  = r.width;
                    r.width         = r.height * spriteRatio;
                    r.x             += ( oldWidth - r.width ) * rectTransform.pivot.x;
                }
            }

            size = new Vector4(
                r.x + ( r.width * size.x ),
                r.y + ( r.height * size.y ),
                r.x + ( r.width * size.z ),
                r.y + ( r.height * size.w )
            );

            return size;
        }    
    }

} // namespace GameClient
