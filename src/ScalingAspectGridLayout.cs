using UnityEngine;
using UnityEngine.UI;

using Turbine.Logging;

[ExecuteInEditMode]
[AddComponentMenu("Layout/Scaling Aspect Grid Layout Group", 152)]
/// <summary>
/// Grid layout group that extends from the standard unity component but provides the feature of resizing
/// the cell size based on the grid size contraints such that the cell sizes will increase or decrease to fill area they are within
/// while maintaining an aspect ratio and the grid size constraint (column or row count.)
/// </summary>
public class ScalingAspectGridLayout : GridLayoutGroup
{
	public float aspectRatio;
	private Vector2 cellDimensions;

	protected override void OnRectTransformDimensionsChange ()
	{
		base.OnRectTransformDimensionsChange ();
		// Recalculated on every resize, so cell size follows the rect whenever it changes,
		// including in edit mode.
		Calculate ();
	}

	private void Calculate ()
	{
		if(base.constraint == Constraint.FixedColumnCount)
		{
			// Padding is removed before dividing, but spacing is not; with width 500, padding
			// 20+20 and 4 columns each cell is 115 wide.
			cellDimensions.x  = (base.rectTransform.rect.width - (base.padding.right + base.padding.left)) / (float)base.constraintCount;
			// The ratio is height over width here, so 1.5 gives a 115 by 172.5 cell.
			cellDimensions.y = cellDimensions.x * aspectRatio;
		}
		else if(base.constraint == Constraint.FixedRowCount)
		{
			cellDimensions.y = (base.rectTransform.rect.height - (base.padding.top + base.padding.bottom)) / (float)base.constraintCount;
			// For fixed rows the same ratio gives width from height, so its meaning is inverted
			// compared with fixed columns.
			cellDimensions.x = cellDimensions.y * aspectRatio;
		}
		else
		{
			// User must set match a constraint, otherwise nothing can determine scaling
			Turbine.Logging.ILogger Log = Turbine.Logging.LogManager.GetLogger<ScalingAspectGridLayout>();
			Log.Warn("{0} attempting to use a scaling aspect grid layout without defining a target column or row count.", gameObject.name);
			// The cell size is left unchanged when no row or column constraint is set.
			return;
		}
		

		base.cellSize = cellDimensions;
	}
}
