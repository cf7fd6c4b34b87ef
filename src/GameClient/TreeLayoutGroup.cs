namespace GameClient
{
    using System.Collections.Generic;
    using GameShared;
    using Turbine.Unity;
    using Turbine.Unity.Bindings;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Tree layout group.
    /// </summary>
    public class TreeLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// The line template to draw between tree layout elements.
        /// </summary>
        [SerializeField]
        protected GameObject line;

        /// <summary>
        /// The corner to start filling in the grid with items.
        /// </summary>
        [SerializeField]
        protected Corner m_StartCorner;

        /// <summary>
        /// The axis to start filling in the grid with items.
        /// </summary>
        [SerializeField]
        protected Axis m_StartAxis;

        /// <summary>
        /// The number of lines used in the most recent layout update.
        /// </summary>
        protected int linesUsed;

        /// <summary>
        /// The color of enabled lines.
        /// </summary>
        [SerializeField]
        protected Color enabledLineColor = new Color(1, 1, 1, 1);

        /// <summary>
        /// The color of disabled lines.
        /// </summary>
        [SerializeField]
        protected Color disabledLineColor = new Color(1, 1, 1, 0.5f);

        /// <summary>
        /// The max columns a tree layout will have.
        /// </summary>
        [SerializeField]
        protected int maxColumns = 10;

        /// <summary>
        /// The cell size.
        /// </summary>
        protected Vector2 cellSize = new Vector2(125, 125);

        /// <summary>
        /// The spacing between cells.
        /// </summary>
        [SerializeField]
        protected Vector2 m_Spacing = Vector2.zero;

        /// <summary>
        /// The data identifier to rect dictionary.
        /// </summary>
        protected Dictionary<DataID, RectTransform> dataIDToRect = new Dictionary<DataID, RectTransform>();

        /// <summary>
        /// The tree element to rect dictionary.
        /// </summary>
        protected Dictionary<ITreeLayoutElement, RectTransform> treeElementToRect = new Dictionary<ITreeLayoutElement, RectTransform>();

        /// <summary>
        /// The line cache of unused lines. Designed to be re-used instead of destroying and instantiating game objects all the time.
        /// </summary>
        protected List<GameObject> lineCache = new List<GameObject>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeLayoutGroup"/> class.
        /// </summary>
        protected TreeLayoutGroup()
        {
        }

        /// <summary>
        /// The start corner property.
        /// </summary>
        /// <value>The start corner.</value>
        public Corner startCorner
        {
            get { return this.m_StartCorner; }
            set { this.SetProperty(ref this.m_StartCorner, value); }
        }

        /// <summary>
        /// The start axis property.
        /// </summary>
        /// <value>The start axis.</value>
        public Axis startAxis
        {
            get { return this.m_StartAxis; }
            set { this.SetProperty(ref this.m_StartAxis, value); }
        }

        /// <summary>
        /// Gets or sets the max columns.
        /// </summary>
        /// <value>The max columns.</value>
        public int MaxColumns
        {
            get
            {
                return this.maxColumns;
            }

            set
            {
                this.SetProperty(ref this.maxColumns, value);
            }
        }

        /// <summary>
        /// Sets the cell size.
        /// </summary>
        protected void SetCellSize()
        {
            // Fits MaxColumns cells into the width after padding and spacing. Example: width 1000,
            // padding 0, spacing 10, 10 columns gives (1000 - 100) / 10 = 90.
            float width = (this.rectTransform.rect.width - this.padding.horizontal - (this.spacing.x * this.MaxColumns)) / this.MaxColumns;

            // Cells are square, so the height follows the width.
            this.cellSize = new Vector2(width, width);
        }

        /// <summary>
        /// The spacing property. The spacing between cells.
        /// </summary>
        /// <value>The spacing.</value>
        public Vector2 spacing
        {
            get { return this.m_Spacing; }
            set { this.SetProperty(ref this.m_Spacing, value); }
        }

        /// <summary>
        /// Adds the lines.
        /// </summary>
        protected void AddLines()
        {
            // Counts the lines placed in this pass; lines past the count are hidden afterwards.
            linesUsed = 0;

            foreach (KeyValuePair<ITreeLayoutElement, RectTransform> treeElement in treeElementToRect)
            {
                RectTransform treeRect = treeElement.Value;
                for (int i = 0; i < treeElement.Key.VisualRequirements.Count; i++)
                {
                    // A requirement with no laid-out element gets no line.
                    this.dataIDToRect.TryGetValue(treeElement.Key.VisualRequirements[i], out RectTransform requirementRect);
                    if (requirementRect == null)
                    {
                        continue;
                    }

                    linesUsed++;

                    Vector2 vector = treeRect.position - requirementRect.position;
                    // The line sits halfway between the two elements and is stretched along Y to
                    // span the distance.
                    Vector3 position = (requirementRect.position + treeRect.position) / 2f;
                    // Adding 90 degrees turns the line's vertical axis to point along the vector
                    // between the elements.
                    float angle = (Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg) + 90;
                    Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                    // The length is the distance plus 2 so the ends overlap the elements; the line
                    // template is assumed to be one unit tall.
                    Vector3 scale = new Vector3(1, vector.magnitude + 2, 0);
                    // Lines to level 0 elements use the dimmer disabled color.
                    Color lineColor = treeElement.Key.Level > 0 ? enabledLineColor : disabledLineColor;

                    GameObject lineInstance;
                    // The pool grows only when more lines are needed than have ever been created;
                    // otherwise lines are reused by index.
                    if (lineCache.Count < linesUsed)
                    {
                        lineInstance = Instantiate(line, this.transform, false);
                        lineCache.Add(lineInstance);
                    }
                    else
                    {
                        lineInstance = lineCache[linesUsed - 1];
                    }

                    Image image = lineInstance.GetComponent<Image>();

                    // Moves the line before both elements it joins so it draws behind them.
                    if (lineInstance.transform.GetSiblingIndex() > treeRect.GetSiblingIndex() || lineInstance.transform.GetSiblingIndex() > requirementRect.GetSiblingIndex())
                    {
                        lineInstance.transform.SetAsFirstSibling();
                    }

                    // Each property is written only when it changes, to avoid extra transform and
                    // graphic updates on every layout pass.
                    if (lineInstance.transform.position != position)
                    {
                        lineInstance.transform.position = position;
                    }

                    if (lineInstance.transform.localScale != scale)
                    {
                        lineInstance.transform.localScale = scale;
                    }

                    if (lineInstance.transform.rotation != rotation)
                    {
                        lineInstance.transform.rotation = rotation;
                    }

                    if (image.color != lineColor)
                    {
                        image.color = lineColor;
                    }

                    if (!lineInstance.activeSelf)
                    {
                        lineInstance.SetActive(true);
                    }
                }
            }

            DisableUnusedLines();
        }

        /// <summary>
        /// Disables the unused lines.
        /// </summary>
        protected void DisableUnusedLines()
        {
            // Hides the pooled lines above this pass's count rather than destroying them.
            for (int i = linesUsed; i < lineCache.Count; i++)
            {
                lineCache[i].SetActive(false);
            }
        }

        /// <summary>
        /// Called when [disable].
        /// </summary>
        protected override void OnDisable()
        {
            // A disabled group shows no lines; a zero count hides the whole pool.
            linesUsed = 0;
            DisableUnusedLines();
            base.OnDisable();
        }

        /// <summary>
        /// Sets the dictionaries.
        /// </summary>
        protected void SetDictionaries()
        {
            // Rebuilt on every horizontal layout pass from the current children, so removed
            // children drop out.
            this.dataIDToRect.Clear();
            this.treeElementToRect.Clear();

            for (int i = 0; i < this.rectChildren.Count; i++)
            {
                Bindings bindings = this.rectChildren[i].GetComponent<Bindings>();
                if (bindings == null)
                {
                    continue;
                }

                ITreeLayoutElement treeElement = bindings.DataContext as ITreeLayoutElement;
                if (treeElement == null)
                {
                    continue;
                }

                // Two children bound to the same element or DataID make Add throw.
                this.treeElementToRect.Add(treeElement, this.rectChildren[i]);
                this.dataIDToRect.Add(treeElement.DataID, this.rectChildren[i]);
            }
        }

        /// <summary>
        /// The max rows property.
        /// </summary>
        /// <value>The max rows.</value>
        protected int MaxRows { get; set; }

        /// <summary>
        /// Determine max rows by examining the latest tree structure.
        /// </summary>
        protected void SetMaxRows()
        {
            int maxRow = 0;
            foreach (ITreeLayoutElement treeElement in this.treeElementToRect.Keys)
            {
                if (treeElement.Row > maxRow)
                {
                    maxRow = treeElement.Row;
                }
            }

            // Rows are counted from 1 by the largest row, so the maximum row number is the row
            // count. With no elements this gives 0.
            this.MaxRows = maxRow;
        }

        /// <summary>
        /// Calculates the horizontal layout.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();

            // The order matters: the dictionaries feed the row count, and the cell size must be
            // set before it is used in the sizes below.
            this.SetDictionaries();
            this.SetMaxRows();
            this.SetCellSize();

            this.SetLayoutInputForAxis(
                this.padding.horizontal + ((this.cellSize.x + this.spacing.x) * this.MaxColumns) - this.spacing.x,
                this.padding.horizontal + ((this.cellSize.x + this.spacing.x) * this.MaxColumns) - this.spacing.x,
                -1,
                0
            );
        }

        /// <summary>
        /// Calculates the vertical layout.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            // Example: padding 0, cell 90, spacing 10, 3 rows gives 3 * 100 - 10 = 290.
            var minSpace = this.padding.vertical + ((this.cellSize.y + this.spacing.y) * this.MaxRows) - this.spacing.y;
            this.SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
        }

        /// <summary>
        /// Sets the horizontal layout.
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            this.SetCellsAlongAxis(0);
        }

        /// <summary>
        /// Sets the vertical layout.
        /// </summary>
        public override void SetLayoutVertical()
        {
            this.SetCellsAlongAxis(1);
        }

        /// <summary>
        /// Called when [transform children changed].
        /// </summary>
        protected override void OnTransformChildrenChanged()
        {
        }

        /// <summary>
        /// Sets the cells along axis.
        /// </summary>
        /// <param name="axis">The axis.</param>
        private void SetCellsAlongAxis(int axis)
        {
            // Set the positions for each tree layout element rect
            if (axis == 0)
            {
                foreach (KeyValuePair<ITreeLayoutElement, RectTransform> treeElement in this.treeElementToRect)
                {
                    // Anchor to the upper left corner
                    this.m_Tracker.Add(this, treeElement.Value, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta);
                    treeElement.Value.anchorMin = Vector2.up;
                    treeElement.Value.anchorMax = Vector2.up;
                    // Elements are drawn at twice the cell size and overlap their neighbours.
                    treeElement.Value.sizeDelta = this.cellSize * 2;
                }

                // Positions are set only on the vertical pass, once the cell size and row count
                // from the horizontal pass are known.
                return;
            }
            else
            {
                // The enum packs the corner: bit 0 for right, value / 2 for lower. Example:
                // LowerRight = 3 gives x 1, y 1.
                int startCornerX = (int)this.startCorner % 2;
                int startCornerY = (int)this.startCorner / 2;

                Vector2 totalSize = new Vector2(
                    this.MaxColumns * this.cellSize.x + ((this.MaxColumns - 1) * this.spacing.x),
                    this.MaxRows * this.cellSize.y + ((this.MaxRows - 1) * this.spacing.y));

                Vector2 combinedStartPosition = new Vector2(
                      this.GetStartOffset(0, totalSize.x),
                      this.GetStartOffset(1, totalSize.y));

                foreach (KeyValuePair<ITreeLayoutElement, RectTransform> treeElement in this.treeElementToRect)
                {
                    // Column and Row are 1-based; a value of 0 would give an index of -1.
                    int xPosition = treeElement.Key.Column - 1;
                    int yPosition = treeElement.Key.Row - 1;

                    if (startCornerX == 1)
                    {
                        // Mirrors the index when filling from the right or the bottom.
                        xPosition = this.MaxColumns - 1 - xPosition;
                    }

                    if (startCornerY == 1)
                    {
                        yPosition = this.MaxRows - 1 - yPosition;
                    }

                    this.SetChildAlongAxis(treeElement.Value, 0, combinedStartPosition.x + ((this.cellSize[0] + this.spacing[0]) * xPosition), this.cellSize[0] * 2);
                    this.SetChildAlongAxis(treeElement.Value, 1, combinedStartPosition.y + ((this.cellSize[1] + this.spacing[1]) * yPosition), this.cellSize[1] * 2);
                }

                // Lines are drawn after every element has its final position so their endpoints
                // are correct.
                this.AddLines();
            }
        }

        /// <summary>
        /// An enumeration of corner types.
        /// </summary>
        public enum Corner
        {
            /// <summary>
            /// The upper left corner.
            /// </summary>
            UpperLeft = 0,

            /// <summary>
            /// The upper right corner.
            /// </summary>
            UpperRight = 1,

            /// <summary>
            /// The lower left corner.
            /// </summary>
            LowerLeft = 2,

            /// <summary>
            /// The lower right corner.
            /// </summary>
            LowerRight = 3
        }

        /// <summary>
        /// An enumeration of axis types.
        /// </summary>
        public enum Axis
        {
            /// <summary>
            /// Horizontal axis.
            /// </summary>
            Horizontal = 0,

            /// <summary>
            /// Vertical axis.
            /// </summary>
            Vertical = 1
        }
    }
}
