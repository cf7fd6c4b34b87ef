/*
 * Three public entry points each toggle one assigned text asset in the canvas's StyleSheets
 * component, removing it if it is present and adding it if it is absent; a missing canvas, asset
 * or component makes the call do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Turbine.Unity.Styling;

public class StyleTestScript : MonoBehaviour
{
	public Canvas canvas;
	 
	public TextAsset style1;
	 
	public TextAsset style2;
	 
	public TextAsset style3;
	
	public void ToggleTest1()
	{
		ToggleStyleSheet(style1);
	}
	
	public void ToggleTest2()
	{
		ToggleStyleSheet(style2);
	}
	
	public void ToggleTest3()
	{
		ToggleStyleSheet(style3);
	}
	

	private void ToggleStyleSheet(TextAsset textAsset)
	{
		if(canvas == null || textAsset == null)
			return;
		
		var styleSheets = canvas.GetComponent<StyleSheets>();

		if(styleSheets == null)
			return;

		if(styleSheets.StyleSheetAssets.Contains(textAsset))
		{
			styleSheets.StyleSheetAssets.Remove(textAsset);
		}
		else
		{
			styleSheets.StyleSheetAssets.Add(textAsset);
		}
	}
}
