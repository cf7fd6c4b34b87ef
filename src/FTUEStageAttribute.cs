/*
 * Attribute that tags a stage class with the FTUEStageType it implements, at most once per class.
 */
using System;

using GameClient;
using GameShared;

[AttributeUsage( AttributeTargets.Class, AllowMultiple = false )]
public class FTUEStageAttribute : Attribute
{
	private FTUEStageType _id;

	public FTUEStageAttribute( FTUEStageType id )
	{
		this._id = id;
	}

	public FTUEStageType Id
	{
		get { return this._id; }
	}
}
