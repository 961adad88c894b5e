/*
 * Builds a StageDefine from a stage name and a parsed Hash. The name sets rank_snum: a name of
 * three underscore-separated parts gives rank and stage number, the two boss names give rank 3
 * with the normal or hard index, and "team" sets isTeam. The info, player and point sections are
 * required, and read returns null when any one is missing. Optional info keys are parsed from
 * strings and keep the field defaults when absent. Wave entries are resolved through
 * AG06Lib.EnemyDB, skipping unknown names and empty waves while counting each kept enemy in
 * enemyNum.
 */
namespace VALRAVIO.Stage{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALRAVIO.Data;
    using global::Lib;
    using UnityEngine;

    /// <summary>
    /// ステージ定義情報パーサ
    /// </summary>
    public class StageDefine
    {
        private const string LABEL = "[StageDefine]"; private const string DEBUGKEY = "explore";

        /// <summary>
        /// Stays null for stage names that match none of the patterns in read, such as "team", so
        /// isNomalBossRush would then throw.
        /// </summary>
        public int[] rank_snum;
        public string loadScene;
        public int level;
        public int release_chr;
        /// <summary>
        /// Holds two zeros unless release_weapon is given in the info section.
        /// </summary>
        public int[] release_weapon = new int[2];
        public Vector2 playerPosition;
        public int enemyNum;
        public bool opening; //オープニング出すか否か
        public bool ending; //エンディング出すか否か
        public bool isBossRush;
        public bool isTeam;
        public int heal;
        public string bgm;//そのステージ専用bgm、stageDef.json手入力分
        public float wall_disturb = 1.5f; //ステージ揺れるか否か
        public int wall_dmg = 100;
        public List<List<EnemyData>> wave = new List<List<EnemyData>>();
        public List<Vector2> spawnPosition = new List<Vector2>();

        /// <summary>
        /// These are static fields, not constants, and isNomalBossRush compares the second element
        /// of rank_snum against NomalIndex.
        /// </summary>
        public static int NomalIndex = 1;
        public static int HardIndex = 2;
        public bool isNomalBossRush() {
            // Checks only the second element, so a numbered stage also matches: "s_2_1" gives
            // rank_snum {2, 1}, and 1 equals NomalIndex.
            return rank_snum[1] == NomalIndex;
        }

        /// <summary>
        /// スクリプト・ステージ定義を読み込む
        /// </summary>
        public static StageDefine read( string stage, Hash src ){
            StageDefine def = new StageDefine();

            //ステージ情報取得
            //ボスステージのチェック
            string[] stages = stage.Split('_');
            // For example "stage_2_5" splits into three parts and gives rank 2 and stage number 5;
            // int.Parse throws if either part is not a number.
            if( stages.Length == 3 ){
                int rank = int.Parse( stages[1] );
                int snum = int.Parse( stages[2] );
                def.rank_snum = new int[]{ rank, snum };
            } else if (stage == "boss_nomal") {
                def.rank_snum = new int[] { 3, NomalIndex };
            } else if (stage == "boss_hard") {
                def.rank_snum = new int[] { 3, HardIndex };
            }

            // This check is separate from the chain above; "team" splits into one part, so
            // rank_snum stays null for it.
            if (stage == "team") {
                def.isTeam = true;
            }
            //フィールド所定シーン
            if( !src.ContainsKey( "info" ) ){ return null; }
            // The as cast yields null when the value is not a Hash, and the next line then throws.
            Hash info = src[ "info" ] as Hash;
            def.loadScene = info[ "scene" ] as string;

            //オープニング、エンディング出るか否か定義
            if( info.Contains( "opening" ) ){
                var s = info[ "opening" ] as string;
                // bool.Parse accepts "true" or "false" in any letter case and throws on any other
                // text.
                def.opening = bool.Parse( s );
            }
            if( info.Contains( "ending" ) ){
                var s = info[ "ending" ] as string;
                def.ending = bool.Parse( s );
            }
            if( info.Contains( "bossrush" ) ){
                var s = info[ "bossrush" ] as string;
                def.isBossRush = bool.Parse( s );
            }
            if( info.Contains( "heal" ) )
            {
                var s = info["heal"] as string;
                def.heal = int.Parse(s);
            }
            if( info.Contains( "bgm" ) )
            {
                def.bgm = info[ "bgm" ] as string;
            }
            if( info.Contains( "wall_disturb" ) )
            {
                var s = info[ "wall_disturb" ] as string;
                // float.Parse uses the current culture's number format; when the key is absent the
                // default of 1.5 remains.
                def.wall_disturb = float.Parse( s );
            }
            if( info.Contains( "wall_dmg" ) )
            {
                var s = info[ "wall_dmg" ] as string;
                def.wall_dmg = int.Parse( s );
            }
            if( info.Contains( "level" ) )
            {
                var s = info[ "level" ] as string;
                def.level = int.Parse( s );
            }
            if( info.Contains( "release_chr" ) )
            {
                var s = info[ "release_chr" ] as string;
                def.release_chr = int.Parse( s );
            }
            if( info.Contains( "release_weapon" ) )
            {
                var s = info[ "release_weapon" ] as string;
                // The value must hold at least two comma-separated integers: "3,7" gives {3, 7},
                // extra values are ignored, and fewer than two throws.
                string[] wp = s.Split( ',' );
                int release_w1 = int.Parse(wp[0]);
                int release_w2 = int.Parse(wp[1]);
                def.release_weapon = new int[]{release_w1,release_w2};
            }


            //プレイヤー初期値
            if( !src.ContainsKey( "player" ) ){ return null; }
            Hash player = src[ "player" ] as Hash;

            // The player position stays at the origin when pos is absent.
            Vector2 playerPos = Vector2.zero;
            if( player.ContainsKey( "pos" ) ){
                var p = ((string)player[ "pos" ]).Split( ',' );
                float[] pos = new float[ 2 ];
                for( int i = 0; i < pos.Length; ++i ){
                    float w = 0;
                    // A failed TryParse sets w to 0, so "1.5,abc" gives the position (1.5, 0)
                    // instead of throwing.
                    if( !float.TryParse( p[ i ], out w ) ){
                    }
                    pos[ i ] = w;
                }
                playerPos = new Vector2( pos[ 0 ], pos[ 1 ] );
            }
            def.playerPosition = playerPos;

            //ステージ開始地点候補
            if( !src.ContainsKey( "point" ) ){ return null; }
            // point must be an array of strings, each "x,y"; unlike the player position,
            // float.Parse here throws on bad text.
            string[] spawnPoint = src[ "point" ] as string[];

            foreach( string point in spawnPoint ){
                string[] s = point.Split( ',' );
                float[] val = new float[ 2 ];
                for( int i = 0; i < val.Length; ++i ){
                    // For example the entry "3,-2" adds the spawn position (3, -2).
                    val[ i ] = float.Parse( s[ i ] );
                }

                Vector2 v = new Vector2( val[ 0 ], val[ 1 ] );
                def.spawnPosition.Add( v );
            }
            //ウェーブの敵情報を格納
            if( src.ContainsKey( "wave" ) ){
                string[] waves = src[ "wave" ] as string[];
                for( int i = 0; i < waves.Length; ++i ){
                    List<EnemyData> queue = new List<EnemyData>();

                    //タグ付き : rand:a,b,c, -> a もしくは b もしくは c　の指定されている敵者を格納
                    string wave = waves[ i ];
                    // Each wave string is split on commas, and each resulting token names one
                    // enemy, optionally prefixed by a tag.
                    string[] enemNames = wave.Split( ',' );

                    foreach( string name in enemNames ){
                        string enemName = name;

                        // A tagged token is split on colons; a tag other than order or rand leaves
                        // the whole token, colon included, as the lookup name.
                        if( name.Contains( ':' ) ){
                            string[] ary = name.Split( ':' );

                            switch( ary[ 0 ] ){
                                // "order:2:x" takes the character ID for order 2 from the player
                                // data; if that ID is 5, the enemy name becomes "enem5x".
                                case "order": {
                                    var pd = SceneManager.MyplayerData;
                                    int order = int.Parse( ary[ 1 ] );
                                    string id = ary[ 2 ];

                                    int chrID = pd.chrID( order );
                                    enemName = "enem" + chrID + id;
                                    break;
                                }
                                case "rand": {
                                    // The integer form of Random.Range excludes its maximum, so
                                    // index 0 (the tag) is never chosen: "rand:a:b:c" splits into
                                    // four parts and picks index 1, 2 or 3, that is a, b or c.
                                    int randIndex = UnityEngine.Random.Range( 1, ary.Length );
                                    enemName = ary[ randIndex ];
                                    break;
                                }
                            }
                        }

                        // Names missing from the enemy database are skipped and are not counted.
                        if( !AG06Lib.EnemyDB.ContainsKey( enemName ) ){
                            continue;
                        }

                        EnemyData data = AG06Lib.EnemyDB[ enemName ];
                        queue.Add( data );
                        // The count covers enemies in all waves, not only the current one.
                        def.enemyNum++;
                    }

                    // A wave with no known enemies is dropped, so wave indices in the result can
                    // differ from those in the source array.
                    if( queue.Count <= 0 ){ continue; }

                    def.wave.Add( queue );
                }
            }

            return def;
        }
        /// <summary>
        /// Calls to these methods are omitted unless the UNITY_EDITOR symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional( "UNITY_EDITOR" )]
        private static void Error( object msg ){
        }
        [System.Diagnostics.Conditional( "UNITY_EDITOR" )]
        private static void Trace( object msg, bool addLine = true, bool dispConsole = true ){
        }
    }
}
