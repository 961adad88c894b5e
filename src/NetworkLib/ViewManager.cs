using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;


namespace NetworkLib
{
	/// <summary>
	/// MyNetworkViewを管理するサーバークライアントごとのクラス
	/// サーバー側は自身のNetworkとClientNetworkの２つのViewManegerがあるので
	/// 共通のクラスを使用する
	/// </summary>
	internal class ViewManager{
		/*
		 * ビューを管理するクラスに以下の機能を持たせておくよ
		 * 1．任意のスクリプトからユニークキー建てにView毎の操作をする機能
		 * 2．一括送信をするときにシリアライズする機能もってるp
		 */

		private const string LABEL = "[ViewMangager]";
		private const string DEBUGKEY = "Network";

		internal MyNetwork network{
			get;
			private set;
		}


		//ServerクラスのView（こっちの方はクライアント側）
		private BaseNetworkClass networkBase;


		// サーバー側自信が持つView（本当はクライアント側）
		private ViewManager innnerViewManager;



		#region 送信待機リスト

		//instantiate用
		private List<MyNetworkView> instantiateList;

		//RPC用
		private	List<MyRPCBufferParams>	 rpcBufferList;

		#endregion



		#region 共通情報
		// ユニークViewを識別するためのディクショナリ・ジョイン時にメソッドでAdd&削除する
		private Dictionary<int, MyNetworkView>	viewIdentifyByID = new Dictionary<int, MyNetworkView>();

		//割り当て済みビューID取得用キー/オブジェクシリアライズの時にView IDを取得するために使ってる
		private	Dictionary<int, MyNetworkViewID>	allocatedIDs = new Dictionary<int, MyNetworkViewID>();
		// -------------------- 共通情報 ここから --------------------



		// ここからはクライアント専用の変数
		private Dictionary<string, List<MyNetworkView>>	syncViewListByClassKey;

		private List<MyNetworkView> syncViewList;
		//　ここまでクライアント専用の変数


		#endregion -------------------- 共通情報 ここまで --------------------



		// 現在のローカルIDの最大値、IDの割り当て時にインクリメントする。０を飛ばしてインクリメントしていく
		private int lastAllocatedID;


		internal ViewManager(MyNetwork network , BaseNetworkClass networkBase)
		{
			this.network = network;
			this.networkBase = networkBase;

			instantiateList	= new List<MyNetworkView>();
			rpcBufferList	= new List<MyRPCBufferParams>();
			syncViewListByClassKey	= new Dictionary<string, List<MyNetworkView>>();
			syncViewList = new List<MyNetworkView>();
			//オフラインで動かしてる場合はこれ作らなくていいね
			if( network.IsServerClient )
			{
				innnerViewManager = new ViewManager(network, networkBase, instantiateList, rpcBufferList, syncViewListByClassKey, syncViewList);
			}
		}


		private ViewManager(MyNetwork network, BaseNetworkClass networkBase
		                    , List<MyNetworkView> instantiateList
		                    , List<MyRPCBufferParams> rpcBufferList
		                    , Dictionary<string, List<MyNetworkView>> syncViewListByClassKey
		                    , List<MyNetworkView> syncViewList)
		{
			this.network = network;
			this.networkBase = networkBase;

			this.instantiateList = instantiateList;
			this.rpcBufferList = rpcBufferList;
			this.syncViewListByClassKey = syncViewListByClassKey;
			this.syncViewList = syncViewList;
		}



		// 送信待機リストに追加・削除するためのメソッド

		internal void AddInstantiateBuffer(MyNetworkView view)
		{
			instantiateList.Add(view);
		}

		internal void RemoveInstantiateBuffer(MyNetworkView view)
		{
			if(instantiateList.Contains(view)){
				instantiateList.Remove ( view );
			}else{
				MyNetworkView v = view.GetComponent<MyNetworkView>();
				if(instantiateList.Contains( v )){
					instantiateList.Remove ( v );
				}
			}
		}

		internal void AddRPCBuffer(MyRPCBufferParams rpc)
		{
			rpcBufferList.Add( rpc );
		}



		internal void ExecBuffer(INetworkPlayer player){

			// バッファーリストでインスタンスしてないビューをサーバー上に生成する
			network.baseNetworkClass.bufferInstantiate ( player, instantiateList );

			// バッファーリストのRPCを実行する
			networkBase.bufferRPC ( player, rpcBufferList );
		}





//---------------------- 共通情報管理メソッド ここから ----------------------

		internal void RegisterMyNetworkView(MyNetworkView view)
		{
			//サーバー側のViewManagerの時にここに入ります
			if ( innnerViewManager != null && view.isServer) 
			{
				innnerViewManager.RegisterMyNetworkView ( view );
				return;
			}

			if ( !viewIdentifyByID.ContainsKey ( view.viewID.ID ) )
			{
				viewIdentifyByID.Add ( view.viewID.ID, view );
			}else{
				
			}


			// 受信する側であれば以下の処理は必要ありません
			if ( network.IsHost && ! view.isServer ) return;


			if ( ! view.isMine ) return;

			if ( view.observed == null || view.synchronization == ViewSynchronization.Off ) return;
			
			string VKey = view.observed.GetType().FullName + "_" + view.synchronization;



			if ( ! syncViewListByClassKey.ContainsKey ( VKey ) )
			{
				// サーバーのクラエイトRequestの時にクライアントのクラエイトメソッドでNetorkViewを登録した時
				// リストがない場合は作成する必要があります
				List<MyNetworkView> views = new List<MyNetworkView>();
				syncViewListByClassKey[VKey] = views;

				//自分が制御するObserverクラスを管理するクラスを登録しているだけ
				networkBase.addSyncNetwork ( VKey, view.synchronization );

				views.Add ( view );
			}
			else
			{
				List<MyNetworkView> views = syncViewListByClassKey[VKey];
				views.Add ( view );
			}


		}



		internal void RemoveRegisterMyNetworkView(MyNetworkView view)
		{
			if ( innnerViewManager != null && view.isServer ) 
			{
				innnerViewManager.RemoveRegisterMyNetworkView ( view );
				return;
			}

			int viewID = view.viewID.ID;

			//削除する前にユニークビューIDから登録されている（自身が生成した）ビューを
			//がビューを除去しようとしてる場合は除去しない


			if ( viewIdentifyByID.ContainsKey ( viewID ) )
			{
				//オブジェクトを破棄しようした時、ViewIdentifyByIdが帰ってる＝破棄すべきオブジェが異なってる時
				//除去対象外のビューたち
				if ( viewIdentifyByID[viewID] != view ) {
					return ;
				}
				viewIdentifyByID.Remove ( viewID );


			}else{
				//対象外ビューの破棄しようとした時これに来ます
			}



			if ( !( view.observed == null || view.synchronization == ViewSynchronization.Off ) )
			{
				string VKey = view.observed.GetType().FullName + "_" + view.synchronization;
				if ( syncViewListByClassKey.ContainsKey ( VKey ) )
				{
					List<MyNetworkView> views = syncViewListByClassKey[VKey];
					if ( views != null )
					{
						if ( views.Contains ( view ) )
						{
							views.Remove ( view );
						}
					}
				}
			}



			if ( view.isMine )
			{
				int localID = view.viewID.getInternalID();
				if ( allocatedIDs.ContainsKey ( localID ) ) allocatedIDs.Remove ( localID );
			}
			
			// 送信リストに残っていたら削除する必要があるやね
			if ( instantiateList.Contains ( view ) ) instantiateList.Remove ( view );
			
			// RPCのバッファーリストの中に消去対象のビューを呼び出そうとしてるものがあれば
			// これは必要ね
			if ( rpcBufferList.Count > 0 )
			{
				List<MyRPCBufferParams> removeList = new List<MyRPCBufferParams>();
				foreach ( MyRPCBufferParams p in rpcBufferList )
				{
					if ( p.ViewID == view.viewID.ID )
					{
						removeList.Add ( p );
					}
				}
				foreach ( MyRPCBufferParams p in removeList )
				{
					rpcBufferList.Remove ( p );
				}
			}
			
		}



		// このメソッドが呼ばれるのはMyNetworkView#ChangeSyncTypeが呼ばれた時
		// ＝シンクタイプが変更されたとき

		internal bool ChangeSyncType( MyNetworkView view, ViewSynchronization newsync, Observed newobs )
		{
			//テストプレイではサーバー側の変数にこっち入ります
			if ( innnerViewManager != null && view.isServer ) 
			{
				return innnerViewManager.ChangeSyncType( view, newsync, newobs );
			}


			
			// 基本的にこれ以下のセーブは生成側以外がやってきても何もしません


			if(network.IsHost && !view.isServer){
				return false;
			}

			if ( !view.isMine ) return false;

			// まずは登録を解除する古いシンクタイプの登録を解除する
			if ( !( view.observed == null || view.synchronization == ViewSynchronization.Off ) )
			{
				string VKey = view.observed.GetType().FullName + "_" + view.synchronization;
				bool canRemove = false;
				if ( syncViewListByClassKey.ContainsKey ( VKey ) )
				{
					List<MyNetworkView> views = syncViewListByClassKey[VKey];
					if ( views != null )
					{
						if ( views.Contains ( view ) )
						{
							canRemove = true;
							views.Remove ( view );
						}
					}
				}
				if ( ! canRemove )
				{
					Trace("新しく同期のネットワークビューを登録して引数が間違っています。\nクラスもしくはシンクタイプが異なっていると思われます" + view.observed.GetType().FullName+"::" + view.synchronization);
				}
			}
			// ここから先は新しくシンクタイプを登録するコードのようです
			if ( ! ( newobs == null || newsync == ViewSynchronization.Off ) )
			{
				string VKey = newobs.GetType().FullName + "_" + newsync;
				List<MyNetworkView> views;
				if ( ! syncViewListByClassKey.TryGetValue ( VKey, out views ) || views == null ) 
				{
					views = new List<MyNetworkView>();
					syncViewListByClassKey[VKey] = views;
					networkBase.addSyncNetwork ( VKey, newsync );
				}
				views.Add ( view );
			}

			return true;
		}

		
		internal MyNetworkViewID AllocateViewID()
		{
			return MyNetworkViewID.AllocateViewID(this);
		}



		// ローカルIDを割り当てる
		internal int AllocatedFreeID()
		{
			int localID = lastAllocatedID + 1;
			int maxID = network.MyPlayer.isServer ? MyNetworkViewID.MAX_SERVER_VIEW : MyNetworkViewID.MAX_CLIENT_VIEW;

			// 次に割り当てる空きIDが最大値を超えているか、すでに割り当て済みであるかを判定する
			while ( localID > maxID || allocatedIDs.ContainsKey ( localID ) )
			{
				localID++;

				//最大値を超えないようにする（０は飛ばす）
				if ( localID > maxID ) 
				{
					localID = 1;
				}
			}
			
			lastAllocatedID = localID;
			
			return localID;
		}

		// 登録すべきビューIDであることを登録する？
		internal void RegistAllocatedViewID(int newLocalID, MyNetworkViewID viewID)
		{
			if ( ! allocatedIDs.ContainsKey ( newLocalID ) ) 
			{
				allocatedIDs.Add ( newLocalID, viewID );
			}
		}

		// シーンビュー
		internal MyNetworkViewID AllocateScaneViewID(int jump)
		{

			#if UNITY_EDITOR
			MyNetworkViewID.jumpLog = true;
			#endif //UNITY_EDITOR

			return MyNetworkViewID.AllocateSceneViewID(jump, network);
		}



		
		internal MyNetworkViewID ReservedSceneViewID(int id)
		{
			return MyNetworkViewID.ReservedSceneViewID ( id, network );
		}





		// クライアントー上でサーバーのマネージダーのビューIDの配列をクローンしてMyNetworkViewIDを生成する
		internal MyNetworkViewID[] CloneInnnerView( MyNetworkViewID[] target )
		{
			MyNetworkViewID[] res = new MyNetworkViewID[target.Length];
			for ( int j = 0; j < res.Length; j++ )
			{
				res[j] = MyNetworkViewID.CloneServerViewID ( target[j] );
			}
			return res;
		}

//---------------------- 共通情報管理メソッド ここまで ----------------------






//---------------------- ゲッター ここから ------------




		internal bool ContainID( int ID )
		{
			return viewIdentifyByID.ContainsKey ( ID );
		}



		internal bool ContainID( int ID, bool isInner )
		{
			if( isInner ) return innnerViewManager.ContainID ( ID );
			else		  return this.ContainID ( ID );
		}



		internal MyNetworkView GetView( int ID )
		{
			if ( viewIdentifyByID.ContainsKey ( ID ) ) 
			{
				return viewIdentifyByID[ID];
			}
			Trace("没ビュー確認" + ID);
			return null;
		}



		internal MyNetworkView GetView( int ID,  bool isInner )
		{
			if( isInner ) return innnerViewManager.GetView ( ID );
			else		  return this.GetView ( ID );
		}



		internal IEnumerable<MyNetworkView> GetViewList()
		{
			return viewIdentifyByID.Values;
		}



		internal IEnumerable<MyNetworkView> GetInnnerViewList()
		{
			return innnerViewManager.GetViewList ();
		}



		internal bool ContainSyncClass(string classKey)
		{
			return syncViewListByClassKey.ContainsKey ( classKey );
		}



		internal List<MyNetworkView> GetSyncList(string classKey)
		{
			if ( syncViewListByClassKey.ContainsKey ( classKey ) )
			{
				return syncViewListByClassKey[classKey];
			}
			return null;
		}



		internal IEnumerable<KeyValuePair<string, List<MyNetworkView>>> GetSyncViewListByClassKey()
		{
			return syncViewListByClassKey;
		}
		
		internal void RemoveSyncViewList(string classKey)
		{
			if ( syncViewListByClassKey.ContainsKey ( classKey ) ) 
			{
				syncViewListByClassKey.Remove ( classKey );
			}
		}






		internal bool ContainSyncNetwork(MyNetworkView view)
		{
			return syncViewList.Contains ( view );
		}



		internal void RemoveSyncNetwork(MyNetworkView view)
		{
			if ( syncViewList.Contains ( view ) ) 
			{
				syncViewList.Remove ( view );
			}
		}



		internal void AddSyncNetwork(MyNetworkView view)
		{
			syncViewList.Add ( view );
		}



		internal IEnumerable<MyNetworkView> GetSyncNetworkList()
		{
			return syncViewList;
		}

//---------------------- ゲッター ここまで ------------





		internal void Clean()
		{
			network = null;
			networkBase = null;

			if(innnerViewManager != null)
				innnerViewManager.Clean();
			innnerViewManager = null;
			allocatedIDs.Clear ();
			viewIdentifyByID.Clear ();
			instantiateList.Clear ();
			rpcBufferList.Clear ();
			syncViewListByClassKey.Clear ();
			syncViewList.Clear ();



			instantiateList = null;
			rpcBufferList = null;
			allocatedIDs = null;
			syncViewListByClassKey = null;
			viewIdentifyByID = null;
			syncViewList = null;
		}

		
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private static void Error(	object msg)
		{
			MyNetwork.Error( msg );
		}




		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private static void Trace(object msg, bool addLine = true, bool dispConsole = true)
		{
			MyNetwork.Trace( msg, addLine, dispConsole );
		}
	}
}
