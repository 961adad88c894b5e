/*
 * Per-tag record of an owner, its view, score, rank and the enemy data used for respawns.
 */
using UnityEngine;
using NetworkLib;

namespace VALRAVIO{
	namespace NetworkGame{
		public class ScoreData
		{
			public INetworkPlayer player;
			public MyNetworkView view;
			public int score;
			public int deadCount;
			public Data.EnemyData edata;
			public int rank;
		}
	}
}
