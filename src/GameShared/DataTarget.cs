/*
 * Lists the targets data can belong to. Invalid is 0, so an unset value reads as Invalid.
 */
using System;
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region DataTarget enumeration

    public enum DataTarget
    {
		Invalid,
		StaticData,
		Shared,
		Shared_Base,
		Environment,
		Builder_UI,
		Builder,
		Attack_UI,
		Attack,
		Replay_UI,
		Replay,
		Map,
		MainMenu,
		Disco,
    }

    #endregion
}
