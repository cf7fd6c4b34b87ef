/*
 * Stage that plays a full-screen movie from the StreamingAssets Video folder and completes
 * afterwards. autoAdvance is off, so completion comes from the coroutine.
 */
using System.Collections;
using System.IO;

using UnityEngine;

using GameClient;
using GameShared;
using Turbine.Logging;
using Turbine.Unity;

[FTUEStage( FTUEStageType.PlayVideo )]
public class FTUEStagePlayVideo : FTUEStageBase
{
    private string videoName;

    public override void Initialize( FTUEStage stage )
	{
        // Base Initialize sets DID and delay from the stage.
        base.Initialize( stage );
        this.videoName = stage.GameObjectName;
        this.autoAdvance = false;
	}


	protected override void OnEnterStage()
	{
        // Runs on MonoBehaviourHost because a stage is not a MonoBehaviour.
        MonoBehaviourHost.Instance.StartCoroutine( PlayVideo( this.videoName ) );		
	}

	IEnumerator PlayVideo( string videoName )
	{
        string videoLocation = string.Format( "{0}/{1}", "Video", videoName );

        // A missing file is only logged; playback is still attempted.
        if ( !File.Exists( Path.Combine( Application.streamingAssetsPath, videoLocation ) ) )
        {
            LogManager.GetLogger<FTUEStagePlayVideo>().Error( "Movie not found at {0}", videoLocation );
        }

        Handheld.PlayFullScreenMovie( videoLocation, Color.white, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit );

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        FTUEManager.Current.CompleteStage( this.DID );
	}
}
