using System;
using UnityEngine;


namespace NetworkLib
{
	[System.SerializableAttribute]
	public class MyNetworkViewID
	{
		const string LABEL = "[MyNetworkViewID]";
		const string DEBUGKEY = "Network";
		internal static int reserveSceneView=50;
		internal static int NetworkingMyRPCView = 1;

		internal static int MAX_SCENE_VIEW = 1000;
		internal static int MAX_SERVER_VIEW = 100000;

		internal static int MAX_CLIENT_VIEW = 2000;

		INetworkPlayer internalOwner;

		[SerializeField]
		int internalID;
		[SerializeField]
		ViewType internalType;
		public INetworkPlayer owner { get { return internalOwner; } }
		static MyNetworkViewID internalUnassigned = new MyNetworkViewID(0, null, null);

		private MyNetworkViewID(int localID, INetworkPlayer owner, MyNetwork network)
		{
			this.network = network;
			internalID = localID;
			internalOwner = owner;
			if (localID == 0 && owner == null)
			{
				internalType = ViewType.None;
			}
			else if (owner == null)
			{
				internalType = ViewType.Scene;
			}
			else
			{
				internalType = ViewType.Allocated;
			}

			if (Type == ViewType.None)
			{


			}
			else if (Type == ViewType.Scene)
			{

				if (internalID > MAX_SCENE_VIEW)
				{
					internalID = 0;
					internalOwner = null;
				}

			}

			else if (Type == ViewType.Allocated)
			{
				if (owner.isServer)
				{
					if (internalID > MAX_SERVER_VIEW)
					{
						internalID = 0;
						internalOwner = null;
					}
				}
				else
				{

					if (internalID > MAX_CLIENT_VIEW)
					{
						internalID = 0;
						internalOwner = null;
					}
				}

			}
		}

		public MyNetwork network { get; private set; }
		public ViewType Type { get { return internalType; } }

		public void setEditorAllocate()
		{
			if (!Application.isEditor)
			{
				return;
			}
			internalType = ViewType.Allocated;
			internalID = 0;
		}

		public int ID {
			get
			{
				if (Type == ViewType.Allocated)
				{
					if (owner == null)
					{
						return internalID;
					}
					if (owner.isServer)
					{
						return MAX_SCENE_VIEW + internalID;
					}
					else
					{
						return MAX_SCENE_VIEW + MAX_SERVER_VIEW + (owner.ID - 2)
							* MAX_CLIENT_VIEW + internalID;
					}
				}
				else
				{
					return internalID;
				}
			}
		}

		public bool isMine {
			get
			{
				return owner != null && owner.isLocal;
			}
		}

		public bool isInnnerServer { get; private set; }

		public override string ToString()
		{
			return Type.ToString() + " : " + ID.ToString();
		}

		public override bool Equals(object obj)
		{
			MyNetworkViewID v = obj as MyNetworkViewID;
			return (v != null && ID == v.ID);
		}

		public int getInternalID()
		{
			return internalID;
		}

		public override int GetHashCode()
		{
			return ID;
		}

		internal static MyNetworkViewID AllocateViewID(ViewManager viewManager)
		{
			if (viewManager.network.MyPlayer == null)
			{
				return null;
			}

			int id = viewManager.AllocatedFreeID();
			MyNetworkViewID viewID = new MyNetworkViewID(id, viewManager.network.MyPlayer,
				viewManager.network);
			viewManager.RegistAllocatedViewID(id, viewID);
			return viewID;
		}

		internal static MyNetworkViewID CloneServerViewID(MyNetworkViewID target)
		{
			MyNetworkViewID newID = new MyNetworkViewID(target.internalID, target.internalOwner, target.network);
			newID.isInnnerServer = true;
			return newID;
		}

		public static MyNetworkViewID AllocateSceneViewIDByEditor()
		{
			return AllocateSceneViewID(0, null);
		}

		internal static MyNetworkViewID AllocateSceneViewID(int jump, MyNetwork network)
		{
			int id = 1 + reserveSceneView + jump;
			if (id > MAX_SCENE_VIEW)
			{
				id = MAX_SCENE_VIEW - 100;
			}
			while (true)
			{
				if (IsSceneViewIDFree(id, network))
				{
					break;
				}
				id++;
				if (id > MAX_SCENE_VIEW)
				{
					return unassigned;
				}
			}
			MyNetworkViewID viewID = new MyNetworkViewID(id, null, network);
			return viewID;
		}

		internal static MyNetworkViewID ReservedSceneViewID(int id, MyNetwork network)
		{
			if (id <= 0 || id > reserveSceneView)
			{
				return unassigned;
			}

			MyNetworkViewID viewID = new MyNetworkViewID(id, null, network);
			return viewID;
		}

		static bool IsSceneViewIDFree(int ID, MyNetwork network)
		{
			if (ID <= 0)
			{
				return false;
			}

			MyNetworkView[] viewList = Resources.FindObjectsOfTypeAll(
				typeof(MyNetworkView)) as MyNetworkView[];
			foreach (MyNetworkView view in viewList)
			{
				if (view.viewID.Type == ViewType.Allocated || view.network != network)
				{
					continue;
				}
				if (view.viewID.ID == ID)
				{
					return false;
				}
			}

			return true;
		}

		internal static MyNetworkViewID preViewID()
		{
			return new MyNetworkViewID(0, null, null);
		}

		internal static MyNetworkViewID equalCreate(int internalID, int ownerID, MyNetwork network)
		{
			INetworkPlayer player = NetworkLib.Base.BasePlayer.Find(ownerID, network);
			MyNetworkViewID id = new MyNetworkViewID(internalID, player, network);
			return id;
		}

		public static MyNetworkViewID unassigned { get { return internalUnassigned; } }

		public void Clean()
		{
			internalOwner = null;
			network = null;
		}

		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		static void Error(string msg)
		{
#if UNITY_EDITOR
			var str = string.Format("{0}{1}", LABEL, msg);
			Debug.LogError(str);
#endif
		}

		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		static void Trace(string msg, bool addLine = true, bool dispConsole = true)
		{
		}
	}

}
