/*
 * Carries the networking library's built-in messages through one reserved view: object creation
 * from a registered template or a resource prefab, destruction, replay of buffered RPCs and
 * instantiations to one player, creation of sync-network objects, and coordinated level loading.
 * Most outgoing operations write a one-letter tag and their fields into a MyByteStream and send it
 * as RPC "m", and the override m reads the tag and hands the stream to the reader that reads the
 * same fields in the same order. The sender allocates view IDs itself and sends only their
 * internal part; receivers rebuild each ID from that part and the owner's ID. When the local
 * player is the server in server-client mode, objects are built twice: once normally and once
 * shifted by serverObjVec under serverRootObj with cloned view IDs. Init must run before anything
 * else, because it sets up the view and the collaborators every other method uses.
 */
using NetworkLib.Base;
using NetworkLib.Interface;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
namespace NetworkLib
{
    internal class BaseNetworkClass : MyMonoBehaviour
    {
        private const string LABEL = "[BaseNetowrkClass]";
        private const string DEBUGKEY = "Network";
        protected ViewManager viewManager;
        /// <summary>
        /// Peer that runs replayed RPCs and starts the game RPC after a level load;
        /// ChangeNetworking can replace it at any time.
        /// </summary>
        protected INetworkingPeer networking;
        protected BaseNetworkMono networkMono;
        /// <summary>
        /// View added by Init to the network root; every message of this class is sent and received
        /// through it.
        /// </summary>
        protected MyNetworkView myView;
        protected GameObject networkObj;
        /// <summary>
        /// Level last loaded while this side was server, resent by BufferLevelLoad to players who
        /// ask for it; while it is null that resend is skipped.
        /// </summary>
        private string currentLevelBuffer;
        /// <summary>
        /// Prefix of the latest load: serverLevelLoad sends it plus one for a new load, and
        /// BufferLevelLoad sends it unchanged so a late player gets the current one.
        /// </summary>
        private int lastLevelPrefix;
        /// <summary>
        /// True while a load runs; serverLevelLoad refuses a second load and BufferLevelLoad waits
        /// for it to clear.
        /// </summary>
        internal bool isLevelLoading;
        public event MyNetwork.NetworkEvent NetworkLevelLoaded;
        public event MyNetwork.NetworkEventP PlayerLevelLoaded;
        public BaseNetworkClass()
        {
        }
        /// <summary>
        /// Stores the collaborators and adds the message view to NetworkRoot, with this object as
        /// its msgClass so that incoming RPCs reach the methods here.
        /// </summary>
        public virtual void Init(GameObject NetworkRoot, ViewManager viewManager, INetworkingPeer networking, BaseNetworkMono networkMono)
        {
            this.viewManager = viewManager;
            this.networking = networking;
            this.networkMono = networkMono;
            this.networkObj = NetworkRoot;
            MyNetworkView myNetworkView = NetworkRoot.AddComponent<MyNetworkView>();
            // The ID comes from a fixed reserved constant rather than from AllocateViewID, so it
            // does not use up an allocated ID.
            myNetworkView.viewID = viewManager.ReservedSceneViewID(MyNetworkViewID.NetworkingMyRPCView);
            this.myView = myNetworkView;
            myNetworkView.msgClass = this;
        }
        /// <summary>
        /// Deletes every sync-network object whose class key has an empty view list; doLoadLevel
        /// calls it before changing level.
        /// </summary>
        public void InitSceneBuffer()
        {
            // Keys are gathered first and deleted in a second pass, so delSyncNetwork never runs
            // inside the enumeration of the dictionary from viewManager.
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, List<MyNetworkView>> current in viewManager.GetSyncViewListByClassKey())
            {
                if (current.Value.Count == 0)
                {
                    list.Add(current.Key);
                }
            }
            using (List<string>.Enumerator enumerator2 = list.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    string current2 = enumerator2.Current;
                    this.delSyncNetwork(current2);
                }
            }
        }
        public void ChangeNetworking(INetworkingPeer networking)
        {
            this.networking = networking;
        }
        /// <summary>
        /// Packs all given buffered RPC records into one 'e' message for a single player. The
        /// per-record order methodName, ViewID, msg, sender must match execRPCBuffer.
        /// </summary>
        public void bufferRPC(INetworkPlayer player, List<MyRPCBufferParams> rpcs)
        {
            MyByteStream myByteStream = new MyByteStream();
            char c = 'e';
            myByteStream.Serialize(ref c);
            int count = rpcs.Count;
            // The count comes first so the reader knows how many records follow.
            myByteStream.Serialize(ref count);
            for (int i = 0; i < count; i++)
            {
                MyRPCBufferParams myRPCBufferParams = rpcs[i];
                myByteStream.Serialize(ref myRPCBufferParams.methodName);
                myByteStream.Serialize(ref myRPCBufferParams.ViewID);
                myByteStream.Serialize(ref myRPCBufferParams.msg);
                myByteStream.Serialize(ref myRPCBufferParams.sender);
            }
            this.myView.RPC("m", player, new object[]
            {
                myByteStream
            });
        }
        /// <summary>
        /// Reader for 'e' messages; m has already read the tag. Each record's msg bytes are turned
        /// back into arguments and their types, and the call is run locally through the networking
        /// peer.
        /// </summary>
        public void execRPCBuffer(MyByteStream msg, INetworkMessageInfo info)
        {
            int count = 0;
            msg.Serialize(ref count);
            for (int i = 0; i < count; i++)
            {
                // Placeholder values; every field is overwritten by the reads below.
                MyRPCBufferParams myRPCBufferParams = new MyRPCBufferParams(string.Empty, 0, null, null);
                msg.Serialize(ref myRPCBufferParams.methodName);
                msg.Serialize(ref myRPCBufferParams.ViewID);
                msg.Serialize(ref myRPCBufferParams.msg);
                msg.Serialize(ref myRPCBufferParams.sender);
                // Returns two entries: index 0 holds the argument values and index 1 their types.
                object[] argsAndTypes = NetworkUtil.byteArrayToParameters(myRPCBufferParams.msg, network);
                object[] args = (object[])argsAndTypes[0];
                System.Type[] types = (System.Type[])argsAndTypes[1];
                networking.doExecRPC(myRPCBufferParams.methodName, myRPCBufferParams.ViewID, false, MyRPCDelayMode.None, args, types, info);
            }
        }
        /// <summary>
        /// Creates an object from the template at InstantiateMasterLib[instanceID]. It allocates
        /// one view ID for each view the template declares, sends an 'i' message to the others,
        /// then builds the object locally and returns its first view. In server-client mode it
        /// returns null when serverRootObj is not set.
        /// </summary>
        public MyNetworkView Instantiate(int instanceID, Vector3 position, Quaternion rotation, int modelID, MyByteStream param, bool isDelay)
        {
            MyByteStream myByteStream = new MyByteStream();
            char c = 'i';
            myByteStream.Serialize(ref c);
            myByteStream.Serialize(ref instanceID);
            myByteStream.Serialize(ref position);
            myByteStream.Serialize(ref rotation);
            myByteStream.Serialize(ref modelID);
            myByteStream.Serialize(ref param);
            myByteStream.Serialize(ref isDelay);
            INetworkPlayer myPlayer = this.network.MyPlayer;
            // Field order instanceID, position, rotation, modelID, param, isDelay, owner is the
            // order DoInstantiateID reads.
            myByteStream.Serialize(ref myPlayer);
            IInstantiate instantiate = MyNetwork.InstantiateMasterLib[instanceID];
            // No view count is written; the receiver reads ViewNum from its own template entry, so
            // both sides need the same template under instanceID.
            int viewNum = instantiate.ViewNum;
            MyNetworkViewID[] viewIDList = new MyNetworkViewID[viewNum];
            for (int i = 0; i < viewNum; i++)
            {
                MyNetworkViewID myNetworkViewID = this.viewManager.AllocateViewID();
                viewIDList[i] = myNetworkViewID;
                int internalID = myNetworkViewID.getInternalID();
                // Only the internal part is sent; receivers combine it with the owner's ID through
                // equalCreate.
                myByteStream.Serialize(ref internalID);
            }
            // Goes to Others, because the sender builds its own copy below instead of handling its
            // own message.
            this.myView.RPCMode("m", MyRPCMode.Others, MyRPCDelayMode.None, MyRPCSendMode.IsEqualLevel, new object[]
            {
                myByteStream
            });
            if (param != null)
            {
                // param was just written into the outgoing stream, and the same object is now
                // handed to the local creation calls.
                param.changeReadWrite(this.network);
            }
            // The server in server-client mode builds a normal copy and a second copy under the
            // server root.
            if (this.network.MyPlayer.isServer && this.network.IsServerClient)
            {
                if (this.network.serverRootObj == null)
                {
                    // The message to the others has already gone out, but no local copy is built.
                    return null;
                }
                INetworkMessageInfo info = new BaseMessageInfo(this.network.MyPlayer, this.network.Time, this.network);
                MyNetworkView myNetworkView = this.DoInstantiate(instanceID, position, rotation, modelID, param, viewIDList, info);
                if (isDelay)
                {
                    // Only the first copy is queued for delayed handling, using the timestamp of
                    // the local info.
                    this.networkMono.InstantiateEnqueue(myNetworkView.gameObject, info.timestamp);
                }
                if (param != null)
                {
                    // Both creations receive the same param stream, so it is cleared between them.
                    param.readByteClear();
                }
                // The second copy gets its own IDs, so the two copies share no view ID.
                MyNetworkViewID[] innerViewIDList = this.viewManager.CloneInnnerView(viewIDList);

                // Shifted by serverObjVec and parented under serverRootObj; this second copy is
                // the one returned.
                MyNetworkView serverView = this.DoInstantiate(instanceID, position + this.network.serverObjVec, rotation, modelID, param, innerViewIDList, info);
                serverView.transform.parent = this.network.serverRootObj.transform;
                return serverView;
            }
            INetworkMessageInfo info2 = new BaseMessageInfo(this.network.MyPlayer, this.network.Time, this.network);
            return this.DoInstantiate(instanceID, position, rotation, modelID, param, viewIDList, info2);
        }
        /// <summary>
        /// Reader for 'i' messages. It reads the fields in Instantiate's order, rebuilds the view
        /// IDs, builds the object and, if asked, queues it for delayed handling.
        /// </summary>
        private void DoInstantiateID(MyByteStream stream, INetworkMessageInfo info)
        {
            int instanceID = -1;
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
            int modelID = -1;
            MyByteStream param = null;
            INetworkPlayer owner = null;
            bool isDelay = false;
            stream.Serialize(ref instanceID);
            stream.Serialize(ref position);
            stream.Serialize(ref rotation);
            stream.Serialize(ref modelID);
            stream.Serialize(ref param);
            stream.Serialize(ref isDelay);
            stream.Serialize(ref owner);
            IInstantiate instantiate = MyNetwork.InstantiateMasterLib[instanceID];
            MyNetworkViewID[] viewIDList = new MyNetworkViewID[instantiate.ViewNum];
            // The loop count comes from the local template, matching the number of IDs the sender
            // wrote for the same instanceID.
            for (int i = 0; i < instantiate.ViewNum; i++)
            {
                int internalID = 0;
                stream.Serialize(ref internalID);
                // The player part of the ID comes from the sent owner, not from info.sender.
                MyNetworkViewID viewID = MyNetworkViewID.equalCreate(internalID, owner.ID, this.network);
                viewIDList[i] = viewID;
            }
            MyNetworkView myNetworkView = this.DoInstantiate(instanceID, position, rotation, modelID, param, viewIDList, info);
            if (isDelay)
            {
                this.networkMono.InstantiateEnqueue(myNetworkView.gameObject, info.timestamp);
            }
        }
        /// <summary>
        /// Builds the views of a template object, registers it for later replay when this side is
        /// server, and notifies every view.
        /// </summary>
        private MyNetworkView DoInstantiate(int instanceID, Vector3 position, Quaternion rotation, int modelID, MyByteStream param, MyNetworkViewID[] viewIDList, INetworkMessageInfo info)
        {
            IInstantiate instantiate = MyNetwork.InstantiateMasterLib[instanceID];
            // isCreateMy is true on a non-host. In server-client mode it depends on the first ID
            // instead: false for an inner-server ID, true otherwise.
            bool isCreateMy = !this.network.IsHost;
            if (this.network.IsServerClient)
            {
                isCreateMy = !viewIDList[0].isInnnerServer;
            }
            MyNetworkView[] views = instantiate.CreateSyncObject(position, rotation, viewIDList, modelID, param, isCreateMy);
            // The server records instanceID, modelID and param on the first view and adds it to
            // the instantiate buffer for bufferInstantiate. Inner-server copies are not recorded.
            if (this.network.MyPlayer.isServer)
            {
                if (!viewIDList[0].isInnnerServer)
                {
                    MyNetworkView myNetworkView = views[0];
                    myNetworkView.instanceID = instanceID;
                    myNetworkView.modelID = modelID;
                    myNetworkView.param = param;
                    this.viewManager.AddInstantiateBuffer(myNetworkView);
                }
            }
            // Each view receives the full array, so it can see its sibling views.
            for (int i = 0; i < views.Length; i++)
            {
                MyNetworkView myNetworkView2 = views[i];
                myNetworkView2.OnMyNetworkInstantiate(info, views);
            }
            // The first view stands for the whole object; callers and the buffer use it.
            return views[0];
        }
        /// <summary>
        /// Prefab form of Instantiate. The prefab is loaded from Resources first to count its
        /// views, and the method returns null before sending anything if no prefab is found at that
        /// path.
        /// </summary>
        public GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, bool isDelay)
        {
            GameObject prefab = (GameObject)Resources.Load(prefabName, typeof(GameObject));
            if (prefab == null)
            {
                return null;
            }
            MyNetworkView[] componentsInChildren = prefab.GetComponentsInChildren<MyNetworkView>(true);
            // A prefab without views still reserves one ID, because DoInstantiate adds a
            // MyNetworkView to such an instance.
            if (componentsInChildren.Length == 0)
            {
                componentsInChildren = new MyNetworkView[1];
            }
            MyByteStream myByteStream = new MyByteStream();
            char c = 'p';
            myByteStream.Serialize(ref c);
            myByteStream.Serialize(ref prefabName);
            myByteStream.Serialize(ref position);
            myByteStream.Serialize(ref rotation);
            myByteStream.Serialize(ref isDelay);
            INetworkPlayer myPlayer = this.network.MyPlayer;
            // Field order prefabName, position, rotation, isDelay, owner, viewNum, IDs is the
            // order the stream form of DoInstantiate reads.
            myByteStream.Serialize(ref myPlayer);
            MyNetworkViewID[] viewIDList = new MyNetworkViewID[componentsInChildren.Length];
            int viewNum = componentsInChildren.Length;
            // Unlike the template message, the view count is written, and the reader sizes its ID
            // array from it.
            myByteStream.Serialize(ref viewNum);
            for (int i = 0; i < viewNum; i++)
            {
                MyNetworkViewID myNetworkViewID = this.viewManager.AllocateViewID();
                viewIDList[i] = myNetworkViewID;
                int internalID = myNetworkViewID.getInternalID();
                myByteStream.Serialize(ref internalID);
            }
            this.myView.RPCMode("m", MyRPCMode.Others, MyRPCDelayMode.None, MyRPCSendMode.IsEqualLevel, new object[]
            {
                myByteStream
            });
            // Same two-copy path as the template form, with the second copy offset by serverObjVec
            // under serverRootObj.
            if (this.network.MyPlayer.isServer && this.network.IsServerClient)
            {
                if (this.network.serverRootObj == null)
                {
                    return null;
                }
                INetworkMessageInfo info = new BaseMessageInfo(this.network.MyPlayer, this.network.Time, this.network);
                GameObject clientObj = this.DoInstantiate(prefabName, position, rotation, viewIDList, info);
                if (isDelay)
                {
                    this.networkMono.InstantiateEnqueue(clientObj, info.timestamp);
                }
                MyNetworkViewID[] innerViewIDList = this.viewManager.CloneInnnerView(viewIDList);
                GameObject serverObj = this.DoInstantiate(prefabName, position + this.network.serverObjVec, rotation, innerViewIDList, info);
                serverObj.transform.parent = this.network.serverRootObj.transform;
                return serverObj;
            }
            INetworkMessageInfo info2 = new BaseMessageInfo(this.network.MyPlayer, this.network.Time, this.network);
            return this.DoInstantiate(prefabName, position, rotation, viewIDList, info2);
        }
        /// <summary>
        /// Reader for 'p' messages. It rebuilds the owner-based view IDs and builds the prefab
        /// instance, queueing it when isDelay is set.
        /// </summary>
        private void DoInstantiate(MyByteStream stream, INetworkMessageInfo info)
        {
            string prefabName = string.Empty;
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
            INetworkPlayer owner = null;
            int viewNum = 0;
            bool isDelay = false;
            stream.Serialize(ref prefabName);
            stream.Serialize(ref position);
            stream.Serialize(ref rotation);
            stream.Serialize(ref isDelay);
            stream.Serialize(ref owner);
            stream.Serialize(ref viewNum);
            MyNetworkViewID[] viewIDList = new MyNetworkViewID[viewNum];
            for (int i = 0; i < viewNum; i++)
            {
                int internalID = 0;
                stream.Serialize(ref internalID);
                MyNetworkViewID viewID = MyNetworkViewID.equalCreate(internalID, owner.ID, this.network);
                viewIDList[i] = viewID;
            }
            GameObject instance = this.DoInstantiate(prefabName, position, rotation, viewIDList, info);
            if (isDelay)
            {
                this.networkMono.InstantiateEnqueue(instance, info.timestamp);
            }
        }
        /// <summary>
        /// Clones the prefab and gives the i-th allocated ID to the i-th view. The order is that of
        /// GetComponentsInChildren including inactive children, the same call the sender used to
        /// count views.
        /// </summary>
        private GameObject DoInstantiate(string prefabName, Vector3 position, Quaternion rotation, MyNetworkViewID[] viewIDList, INetworkMessageInfo info)
        {
            GameObject prefab = (GameObject)Resources.Load(prefabName, typeof(GameObject));
            GameObject instance = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
            MyNetworkView[] views = instance.GetComponentsInChildren<MyNetworkView>(true);
            if (views.Length == 0)
            {
                // Matches the single ID reserved by the sender for a prefab without views.
                MyNetworkView myNetworkView = instance.AddComponent<MyNetworkView>();
                views = new MyNetworkView[]
                {
                    myNetworkView
                };
            }
            for (int i = 0; i < views.Length; i++)
            {
                MyNetworkView myNetworkView2 = views[i];
                myNetworkView2.viewID = viewIDList[i];
            }
            // Setting prefabPath on the buffered view is what makes bufferInstantiate use the
            // prefab form when replaying it.
            if (this.network.MyPlayer.isServer)
            {
                if (!viewIDList[0].isInnnerServer)
                {
                    MyNetworkView myNetworkView3 = views[0];
                    myNetworkView3.prefabPath = prefabName;
                    this.viewManager.AddInstantiateBuffer(myNetworkView3);
                }
            }
            for (int j = 0; j < views.Length; j++)
            {
                MyNetworkView myNetworkView4 = views[j];
                myNetworkView4.OnMyNetworkInstantiate(info, views);
            }
            return instance;
        }
        /// <summary>
        /// Views already marked destroyed are ignored. A positive time hands the view to its own
        /// timed Destroy and sends nothing from here. Otherwise the view is marked destroyed at
        /// once and a 'd' message goes to All, so this peer also removes it through DoDestroy.
        /// </summary>
        public void Destroy(MyNetworkView view, bool isDelay, float time)
        {
            if (view.isDestroyed)
            {
                return;
            }
            if (time > 0f)
            {
                view.Destroy(time, isDelay);
                return;
            }
            view.SetDestroy();
            MyByteStream myByteStream = new MyByteStream();
            char c = 'd';
            myByteStream.Serialize(ref c);
            // Only the full view ID is sent; each receiver looks the view up by it.
            int id = view.viewID.ID;
            myByteStream.Serialize(ref id);
            myByteStream.Serialize(ref isDelay);
            this.myView.RPCMode("m", MyRPCMode.All, MyRPCDelayMode.None, MyRPCSendMode.IsEqualLevel, new object[]
            {
                myByteStream
            });
        }
        /// <summary>
        /// Reader for 'd' messages.
        /// </summary>
        private void DoDestroy(MyByteStream stream, INetworkMessageInfo info)
        {
            int id = 0;
            bool isDelay = false;
            stream.Serialize(ref id);
            stream.Serialize(ref isDelay);
            this.DoDestroy(id, isDelay, info);
        }
        /// <summary>
        /// Removes the view with this ID. In server-client mode an inner-server view with the same
        /// ID is destroyed at once, whatever isDelay says. The regular view is then either queued
        /// with the message timestamp or destroyed at once. DontNetworkDestroy keeps the GameObject
        /// alive after the destroy callback.
        /// </summary>
        internal void DoDestroy(int id, bool isDelay, INetworkMessageInfo info)
        {
            MyNetworkView view = this.viewManager.GetView(id);
            if (this.network.IsServerClient && this.viewManager.ContainID(id, true))
            {
                MyNetworkView view2 = this.viewManager.GetView(id, true);
                view2.OnMyNetworkDestroy();
                if (!view2.DontNetworkDestroy)
                {
                    UnityEngine.Object.Destroy(view2.gameObject);
                }
            }

            // An unknown ID stops here, after any inner-server copy has been handled.
            if (view == null)
            {
                return;
            }
            if (isDelay)
            {
                this.networkMono.DestroyEnqueue(view, info.timestamp);
                // When queued, the host removes the view from the instantiate buffer right away,
                // so later joiners are not sent an object that is about to go.
                if (this.network.IsHost)
                {
                    this.viewManager.RemoveInstantiateBuffer(view);
                }
            }
            else
            {
                view.OnMyNetworkDestroy();
                if (!view.DontNetworkDestroy)
                {
                    UnityEngine.Object.Destroy(view.gameObject);
                }
            }
        }
        /// <summary>
        /// Only the server sends this, and nothing is sent for an empty list. Per view it writes
        /// isPrefab, then either prefabPath or instanceID, modelID and param, then position,
        /// rotation, owner, the view count, each internal ID and a nested stream of extra state
        /// from OnMyBufferInstantiate.
        /// </summary>
        public void bufferInstantiate(INetworkPlayer player, List<MyNetworkView> views)
        {
            if (!this.network.MyPlayer.isServer)
            {
                return;
            }
            MyByteStream myByteStream = new MyByteStream();
            int count = views.Count;
            if (count == 0)
            {
                return;
            }
            myByteStream.Serialize(ref count);
            foreach (MyNetworkView current in views)
            {
                Vector3 position = current.transform.position;
                Quaternion rotation = current.transform.rotation;
                INetworkPlayer owner = current.owner;
                // A view with no prefabPath was created from a template, so it is written in the
                // template form.
                bool isPrefab = true;
                if (current.prefabPath != null)
                {
                    myByteStream.Serialize(ref isPrefab);
                    myByteStream.Serialize(ref current.prefabPath);
                }
                else
                {
                    isPrefab = false;
                    myByteStream.Serialize(ref isPrefab);
                    myByteStream.Serialize(ref current.instanceID);
                    myByteStream.Serialize(ref current.modelID);
                    myByteStream.Serialize(ref current.param);
                }
                myByteStream.Serialize(ref position);
                myByteStream.Serialize(ref rotation);
                myByteStream.Serialize(ref owner);
                // The current transform is sent, not the spawn position, so a late player gets the
                // object where it is now.
                MyNetworkView[] componentsInChildren = current.GetComponentsInChildren<MyNetworkView>(true);
                int viewNum = componentsInChildren.Length;
                myByteStream.Serialize(ref viewNum);
                for (int i = 0; i < componentsInChildren.Length; i++)
                {
                    MyNetworkView myNetworkView = componentsInChildren[i];
                    int internalID = myNetworkView.viewID.getInternalID();
                    myByteStream.Serialize(ref internalID);
                }
                MyByteStream bufferInstantiateData = new MyByteStream();
                current.OnMyBufferInstantiate(bufferInstantiateData);
                myByteStream.Serialize(ref bufferInstantiateData);
            }
            this.myView.RPC("DoBufferInstantiate", player, new object[]
            {
                myByteStream
            });
        }
        /// <summary>
        /// Reader for bufferInstantiate, sent directly as its own RPC rather than through m. Each
        /// record is rebuilt with the same creation path as a live message, and then the first view
        /// gets its nested state back.
        /// </summary>
        [MyRPC]
        private void DoBufferInstantiate(MyByteStream stream, INetworkMessageInfo info)
        {
            int count = 0;
            stream.Serialize(ref count);
            for (int i = 0; i < count; i++)
            {
                string prefabPath = string.Empty;
                int instanceID = -1;
                int modelID = -1;
                MyByteStream param = null;
                Vector3 position = Vector3.zero;
                Quaternion rotation = Quaternion.identity;
                INetworkPlayer owner = null;
                int viewNum = 0;
                bool isPrefab = true;
                stream.Serialize(ref isPrefab);
                if (isPrefab)
                {
                    stream.Serialize(ref prefabPath);
                }
                else
                {
                    stream.Serialize(ref instanceID);
                    stream.Serialize(ref modelID);
                    stream.Serialize(ref param);
                }
                stream.Serialize(ref position);
                stream.Serialize(ref rotation);
                stream.Serialize(ref owner);
                stream.Serialize(ref viewNum);
                MyNetworkViewID[] viewIDList = new MyNetworkViewID[viewNum];
                for (int j = 0; j < viewNum; j++)
                {
                    int internalID = 0;
                    stream.Serialize(ref internalID);
                    MyNetworkViewID myNetworkViewID = MyNetworkViewID.equalCreate(internalID, owner.ID, this.network);
                    viewIDList[j] = myNetworkViewID;
                }
                // The sender becomes the recorded owner, with the timestamp of the whole batch, so
                // instantiate handlers see the object's owner instead of the server.
                INetworkMessageInfo ownerInfo = new BaseMessageInfo(owner, info.timestamp, this.network);
                if (isPrefab)
                {
                    this.DoInstantiate(prefabPath, position, rotation, viewIDList, ownerInfo);
                }
                else
                {
                    this.DoInstantiate(instanceID, position, rotation, modelID, param, viewIDList, ownerInfo);
                }
                MyByteStream bufferInstantiateData = new MyByteStream();
                // The nested stream is read even for records whose view lookup follows, which
                // keeps the reader aligned with the next record.
                stream.Serialize(ref bufferInstantiateData);
                // The first view's ID finds the object just built, whether it came from a prefab
                // or a template.
                MyNetworkView view = this.viewManager.GetView(viewIDList[0].ID);
                view.OnMyBufferInstantiate(bufferInstantiateData);
            }
        }
        /// <summary>
        /// Collects the ID of each view owned by Player and sends them all in one message to All.
        /// No count is written, because DoDestroyObjects reads IDs until none are left.
        /// </summary>
        public void DestroyPlayerObjects(INetworkPlayer Player, bool isDelay)
        {
            MyByteStream myByteStream = new MyByteStream();
            using (IEnumerator<MyNetworkView> enumerator = this.viewManager.GetViewList().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    MyNetworkView current = enumerator.Current;
                    // Keeps only the first MyNetworkView on each GameObject, so an object with
                    // several views on one GameObject is listed once.
                    if (current.owner == Player && current.gameObject != null && current == current.gameObject.GetComponent<MyNetworkView>())
                    {
                        int id = current.viewID.ID;
                        myByteStream.Serialize(ref id);
                    }
                }
            }
            this.myView.RPCMode("DoDestroyObjects", MyRPCMode.All, new object[]
            {
                myByteStream,
                isDelay
            });
        }
        [MyRPC]
        private void DoDestroyObjects(MyByteStream stream, bool isDelay)
        {
            // The info uses this peer's own player and clock, not the sender's.
            INetworkMessageInfo info = new BaseMessageInfo(this.network.MyPlayer, this.network.Time, this.network);
            while (true)
            {
                int id = -1;
                stream.Serialize(ref id);
                // The loop stops once a read leaves id at its starting value of -1.
                if (id == -1)
                {
                    break;
                }
                this.DoDestroy(id, isDelay, info);
            }
        }
        /// <summary>
        /// Allocates the view ID on the caller. When not connected, the object is created locally
        /// at once; otherwise an RPC to All creates it on every peer, this one included.
        /// </summary>
        public void addSyncNetwork(string classKey, ViewSynchronization type)
        {
            MyNetworkViewID viewID = this.viewManager.AllocateViewID();
            if (this.network.Connectionstate != ConnectionState.Connected)
            {
                this.doAddSyncNetwork(classKey, (int)type, viewID, new BaseMessageInfo(this.network.MyPlayer, Time.time, this.network));
            }
            else
            {
                this.myView.RPCMode("doAddSyncNetwork", MyRPCMode.All, MyRPCDelayMode.None, MyRPCSendMode.IsEqualLevel, new object[]
                {
                    classKey,
                    (int)type,
                    viewID
                });
            }
        }
        /// <summary>
        /// Creates a child of the network root named classKey, with a view and a
        /// MyNetworkSerialize. It registers the view with viewManager, where delSyncNetwork and
        /// BufferLevelLoad find it.
        /// </summary>
        [MyRPC]
        private void doAddSyncNetwork(string classKey, int type, MyNetworkViewID viewID, INetworkMessageInfo info)
        {
            GameObject gameObject = new GameObject();
            gameObject.name = classKey;
            gameObject.transform.parent = this.networkObj.transform;
            MyNetworkView myNetworkView = gameObject.AddComponent<MyNetworkView>();
            MyNetworkSerialize myNetworkSerialize = gameObject.AddComponent<MyNetworkSerialize>();
            myNetworkView.viewID = viewID;
            myNetworkSerialize.Init(this.network, classKey, (ViewSynchronization)type);
            // Only marked as networked when a connection exists at creation time.
            if (this.network.IsConnected)
            {
                myNetworkSerialize.isNetwork = true;
            }
            this.viewManager.AddSyncNetwork(myNetworkView);
        }
        /// <summary>
        /// Destroys the first sync-network object whose serializer has this classKey, without
        /// delay; an unknown key does nothing.
        /// </summary>
        private void delSyncNetwork(string classKey)
        {
            MyNetworkView myNetworkView = null;
            foreach (MyNetworkView current in this.viewManager.GetSyncNetworkList())
            {
                MyNetworkSerialize component = current.GetComponent<MyNetworkSerialize>();
                if (component != null)
                {
                    if (component.classKey == classKey)
                    {
                        myNetworkView = current;
                        break;
                    }
                }
            }
            if (myNetworkView == null)
            {
                return;
            }
            this.network.Destroy(myNetworkView, false);
        }
        /// <summary>
        /// Sends the request to the server, which decides whether every peer or only itself loads.
        /// </summary>
        public void LevelLoad(string level, bool isAll)
        {
            this.myView.RPCMode("serverLevelLoad", MyRPCMode.Server, new object[]
            {
                level,
                isAll
            });
        }
        /// <summary>
        /// Refuses a second load while one runs. After one frame it sends doLoadLevel to All when
        /// connected and isAll is set; otherwise it runs the load only locally. With
        /// lastLevelPrefix 3, both paths pass 4.
        /// </summary>
        [MyRPC]
        public IEnumerator serverLevelLoad(string level, bool isAll)
        {
            if (this.isLevelLoading)
            {
                yield break;
            }
            // Set before the first yield, so a second request arriving in the same frame is
            // refused.
            this.isLevelLoading = true;
            yield return 0;
            if (this.network.Connectionstate == ConnectionState.Connected && isAll)
            {
                this.myView.RPCMode("doLoadLevel", MyRPCMode.All, new object[]
                {
                    level,
                    this.lastLevelPrefix + 1
                });
            }
            else
            {
                networkMono.StartCoroutine(doLoadLevel(level, this.lastLevelPrefix + 1));
            }
        }
        /// <summary>
        /// Runs on each peer that loads. It clears empty sync buffers, records the level (server
        /// only) and the prefix, loads the level, and waits a frame so the new scene's objects
        /// exist. Then it builds the server copies if needed, waits another frame, and only then
        /// clears the loading flag, starts the game RPC, stores the loaded level index on the local
        /// player and raises NetworkLevelLoaded.
        /// </summary>
        [MyRPC]
        private IEnumerator doLoadLevel(string level, int levelPrefix)
        {
            this.isLevelLoading = true;
            this.InitSceneBuffer();
            if (this.network.MyPlayer.isServer)
            {
                this.currentLevelBuffer = level;
            }
            this.lastLevelPrefix = levelPrefix;
            Application.LoadLevel(level);
            yield return 0;
            // Builds the server root and offset copies of tagged objects for the freshly loaded
            // scene, the same steps as CloneServerObject except for its existing-root check.
            if (this.network.MyPlayer.isServer && this.network.IsServerClient)
            {
                GameObject robj = new GameObject();
                this.network.serverRootObj = robj;
                robj.transform.position = this.network.serverObjVec;
                robj.name = "_ServerObject";
                foreach (GameObject original in GameObject.FindGameObjectsWithTag(network.serverObjTag))
                {
                    GameObject copy = (GameObject)UnityEngine.Object.Instantiate(original);
                    copy.transform.position += network.serverObjVec;
                    copy.transform.parent = network.serverRootObj.transform;
                }
            }
            yield return 0;
            this.isLevelLoading = false;
            this.networking.StartGameRPC();
            this.network.MyPlayer.LoadLevelID = Application.loadedLevel;
            this.OnMyNetworkLevelLoaded();
        }
        /// <summary>
        /// Does nothing if a server root exists. Otherwise it creates "_ServerObject" at
        /// serverObjVec and copies every object tagged serverObjTag, shifted by that vector. For
        /// example, an object at (1,0,0) with serverObjVec (1000,0,0) is copied to (1001,0,0).
        /// </summary>
        public void CloneServerObject()
        {
            if (this.network.serverRootObj != null)
            {
                return;
            }
            GameObject robj = new GameObject();
            this.network.serverRootObj = robj;
            robj.transform.position = this.network.serverObjVec;
            robj.name = "_ServerObject";
            foreach (GameObject original in GameObject.FindGameObjectsWithTag(this.network.serverObjTag))
            {
                GameObject copy = (GameObject)UnityEngine.Object.Instantiate(original);
                copy.transform.position += this.network.serverObjVec;
                // Setting a Unity parent keeps the world position, so the offset applied above
                // remains.
                copy.transform.parent = this.network.serverRootObj.transform;
            }
        }
        /// <summary>
        /// Asks the server to bring this player up to date with the current level and sync objects.
        /// </summary>
        public void CurrentLevelLoad(bool isloadScene)
        {
            this.myView.RPCMode("BufferLevelLoad", MyRPCMode.Server, new object[]
            {
                isloadScene
            });
        }
        /// <summary>
        /// Runs on the server for the requesting player. After any running load finishes, it
        /// resends the current level if needed, recreates each sync-network object on that player
        /// with its buffered data, replays viewManager's buffers and raises PlayerLevelLoaded.
        /// </summary>
        [MyRPC]
        private IEnumerator BufferLevelLoad(bool isloadScene, INetworkMessageInfo info)
        {
            while (this.isLevelLoading)
            {
                yield return 0;
            }
            INetworkPlayer player = info.sender;
            // With isloadScene true and the player's LoadLevelID equal to the server's loaded
            // index (say 2 and 2), nothing is sent at all. With isloadScene false, the level is
            // not resent but sync objects and buffers still are.
            if (player.LoadLevelID == Application.loadedLevel && isloadScene)
            {
                yield break;
            }
            if (this.currentLevelBuffer != null && isloadScene)
            {
                // The prefix is sent unchanged so the player joins the current load rather than a
                // new one.
                this.myView.RPC("doLoadLevel", player, new object[]
                {
                    this.currentLevelBuffer,
                    this.lastLevelPrefix
                });
                // The server records the player's level right away, without waiting for the player
                // to report it.
                player.LoadLevelID = Application.loadedLevel;
            }
            using (IEnumerator<MyNetworkView> enumerator = this.viewManager.GetSyncNetworkList().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    MyNetworkView current = enumerator.Current;
                    MyNetworkSerialize component = current.GetComponent<MyNetworkSerialize>();
                    if (component != null)
                    {
                        this.myView.RPC("doAddSyncNetwork", player, new object[]
                        {
                            component.classKey,
                            (int)component.synchronization,
                            current.viewID
                        });
                        component.sendBufferData(player);
                    }
                }
            }
            this.viewManager.ExecBuffer(player);
            this.OnMyPlayerLevelLoaded(player);
            yield return 0;
        }
        /// <summary>
        /// Changes a property of the player that sent the message: mode 1 sets the name, mode 2
        /// sets LoadLevelID, and any other mode is ignored.
        /// </summary>
        [MyRPC]
        private void DoChangePlayerPropaty(MyByteStream stream, INetworkMessageInfo info)
        {
            INetworkPlayer player = info.sender;
            int dataMode = 0;
            stream.Serialize(ref dataMode);
            switch (dataMode)
            {
                case 1:
                    {
                        string name = null;
                        stream.Serialize(ref name);
                        player.Name = name;
                        break;
                    }
                case 2:
                    {
                        int loadLevelID = -1;
                        stream.Serialize(ref loadLevelID);
                        player.LoadLevelID = loadLevelID;
                        break;
                    }
            }
        }
        /// <summary>
        /// Dispatcher for the "m" RPC: reads the one-letter tag and passes the rest of the stream
        /// to the matching reader; unknown tags are ignored.
        /// </summary>
        public override void m(MyByteStream s, INetworkMessageInfo info)
        {
            char c = '0';
            s.Serialize(ref c);
            switch (c)
            {
                case 'd':
                    this.DoDestroy(s, info);
                    break;
                case 'e':
                    this.execRPCBuffer(s, info);
                    break;
                case 'i':
                    this.DoInstantiateID(s, info);
                    break;
                case 'p':
                    this.DoInstantiate(s, info);
                    break;
            }
        }
        /// <summary>
        /// Virtual so subclasses can react before or instead of raising the event; nothing happens
        /// when no handler is attached.
        /// </summary>
        protected virtual void OnMyNetworkLevelLoaded()
        {
            if (this.NetworkLevelLoaded != null)
            {
                this.NetworkLevelLoaded();
            }
        }
        protected virtual void OnMyPlayerLevelLoaded(INetworkPlayer player)
        {
            if (this.PlayerLevelLoaded != null)
            {
                this.PlayerLevelLoaded(player);
            }
        }
        /// <summary>
        /// Drops references to shared collaborators before the base cleanup.
        /// </summary>
        protected override void OnDestroy()
        {
            this.viewManager = null;
            this.networking = null;
            this.networkMono = null;
            this.myView = null;
            this.networkObj = null;
            base.OnDestroy();
        }
        /// <summary>
        /// Calls to these methods are dropped from builds where UNITY_EDITOR is not defined.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        protected static void Error(object msg)
        {
        }
        [Conditional("UNITY_EDITOR")]
        protected static void Trace(object msg, bool addLine = true, bool dispConsole = true)
        {
        }
    }
}
