/*
 * Builds the game objects that appear when the network spawns an enemy, a player or a bullet, as
 * three subclasses of InstantiateMaster. Each constructor sets viewNum to 1 and loads a base
 * prefab. Each CreateSyncObject override instantiates that prefab, reads its extra spawn fields
 * from the stream in a fixed order, attaches a MyNetworkView with an unreliable sync component,
 * and gives it the first ID in viewIDList. On the server the sync component is disabled and game
 * logic is attached; on a client, visual models and client-side status components are attached
 * instead. The bullet class also keeps static pools of views, bullet models and team markers,
 * which are shared by all its instances until Clean empties them.
 */
using UnityEngine;
using System.Collections;
using NetworkLib;
using VALRAVIO.Data;
using System.Collections.Generic;

namespace VALRAVIO.NetworkGame
{

    public class InstatiateMasterEnemy : InstantiateMaster
    {

        private Object origin;

        /// <summary>
        /// viewNum is 1 because CreateSyncObject returns exactly one view, which takes
        /// viewIDList[0].
        /// </summary>
        public InstatiateMasterEnemy()
            : base()
        {
            viewNum = 1;
            origin = ResourcesManager.GetResurces("server/EnemyOrigin");
        }


        public override MyNetworkView[] CreateSyncObject(Vector3 position, Quaternion rotation, MyNetworkViewID[] viewIDList, int modelID, MyByteStream stream,bool isClient)
        {
            GameObject g=(GameObject)GameObject.Instantiate(origin, position, rotation);
            ModelData mData = AG06Lib.modelDB[modelID];
            
            // On a client the root prefab's renderer is hidden, and a non-jointed model is
            // attached as a child at the root's origin to supply the visuals.
            if (isClient)
            {
                g.renderer.enabled = false;
                if (!mData.isJoint)
                {
                    Object obj = ResourcesManager.GetResurces(modelID);
                    // This changes only the local copy of position; it is passed on to SetModel
                    // further down, not to the Instantiate call below it.
                    position.z = -1;
                    GameObject p = (GameObject)GameObject.Instantiate(obj);
                    p.transform.parent = g.transform;
                    p.transform.localPosition = Vector3.zero;
                }
            }
            string tag = string.Empty;
            int eID=0,GrowNum=0,id=0;
            // These four reads must stay in the same order, with the same types, as the sender
            // writes them, or every later value is misread.
            stream.Serialize(ref tag);
            stream.Serialize(ref eID);
            stream.Serialize(ref GrowNum);
            stream.Serialize(ref id); 
            
            g.tag=tag;
            EnemyData eData = AG06Lib.EnemyDB["enem" + eID];
            // A positive colrad gives a sphere collider whose radius is colrad divided by 200.
            // Otherwise a box collider is sized from form_x and form_y, each divided by 100, with
            // a fixed depth of 1.
            if (eData.colrad > 0)
            {
                SphereCollider collider = g.AddComponent<SphereCollider>();
                collider.radius = eData.colrad / 200;
            }
            else
            {
                BoxCollider collider = g.AddComponent<BoxCollider>();
                collider.size = new Vector3(eData.form_x / 100, eData.form_y / 100, 1);
            }
            
            MyNetworkView view = g.AddComponent<MyNetworkView>();
            
            MyNetworkRigidbody2D sync = g.AddComponent<MyNetworkRigidbody2D>();
            sync.isSyncRotation = eData.isSyncRotation;

            view.changeSyncType(ViewSynchronization.Unreliable, sync);
            view.viewID = viewIDList[0];

            MyNetworkView[] outList = {view};
            // On the server the rigidbody sync component stays disabled. Only clients get a
            // CEnemy, which receives view messages and is registered with NetworkManager.
            if (!isClient)
            {
                sync.enabled = false;
            }
            else {

                CEnemy status = g.AddComponent<CEnemy>();
                view.msgClass = status;
                // Base HP is scaled by the growth multiplier at index GrowNum and truncated to
                // int; for example, an hp of 1000 with a multiplier of 1.5 gives 1500.
                status.setHP((int)(eData.Status["hp"] * AG06Lib.GrowArray[GrowNum]));
                status.isBoss = eData.isBoss;
                status.id = id;
                status.SetModel(mData, modelID, position, rotation,false);                
                NetworkManager.AddEnemy(status);
            }
            return outList;
        }
              
         

    }

    public class InstatiateMasterPlayer : InstantiateMaster
    {

        private GameObject origin;

        //プレイヤーの初期化
        public InstatiateMasterPlayer()
            : base()
        {

            viewNum = 1;

            origin = (GameObject)Resources.Load("server/pOrigin");
        }
        /// <summary>
        /// The passed modelID is replaced with the one from the deserialized PlayerData, so the
        /// caller's value is ignored.
        /// </summary>
        public override MyNetworkView[] CreateSyncObject(Vector3 position, Quaternion rotation, MyNetworkViewID[] viewIDList, int modelID, MyByteStream stream,bool isClient)
        {
            INetworkPlayer _owner = null;
            MyByteStream byte_stream = null;//PlayerDataのbytearray
            string _tag = string.Empty;
            bool isChangeWeapon = false;
            int id = 0;
            
            // Read order is owner, PlayerData bytes, tag, weapon-change flag, id; the sender must
            // write them in this order.
            stream.Serialize(ref _owner);
            stream.Serialize(ref byte_stream);
            stream.Serialize(ref _tag);
            stream.Serialize(ref isChangeWeapon);
            stream.Serialize(ref id);

            PlayerData pData = PlayerData.getPlayerData(byte_stream);
            modelID = pData.ModelID;


            CEnemy enemy = NetworkManager.GetMySelf();

            // When this client's own unit already exists, that unit is kept and adopts the new
            // view ID. Whatever GetView returns for its current ID is destroyed, and the method
            // returns early with the existing view. If GetView finds nothing, a new object is
            // built below.
            if (isClient && _owner == NetworkManager.useNetwork.MyPlayer && enemy != null)
            {
                enemy.tag = _tag;
                enemy.owner = _owner;
                MyNetworkView view = enemy.networkView;
                MyNetworkView serverObject = view.network.viewManager.GetView(view.viewID.ID, true);

                if (serverObject != null)
                {
                   
                    GameObject.Destroy(serverObject.gameObject);
                    view.viewID = viewIDList[0];
                    NetworkManager.SetMySelf(enemy);

                    MyNetworkView[] ret = { view };

                    return ret;
                }
            }

            GameObject g = (GameObject)GameObject.Instantiate(origin, position, rotation);

            // mData stays null on the server; it is only read in the client branch.
            ModelData mData = null;
            
            if (isClient)
            {
                g.renderer.enabled = false;
                mData = AG06Lib.modelDB[pData.ModelID];
                if (!mData.isJoint)
                {
                    GameObject original = (GameObject)Resources.Load(mData.modelPath);
                    // The model's depth depends on ownership: -5 for other players and -49 for the
                    // local owner's unit.
                    position.z = -5;

                    if (_owner.isLocal)
                    {
                        position.z = -49;
                    }

                    GameObject p = (GameObject)GameObject.Instantiate(original, position, rotation);
                    p.transform.parent = g.transform;
                }
            }
            MyNetworkView view_ = g.AddComponent<MyNetworkView>();
            MyNetworkRigidbody2D sync = g.AddComponent<MyNetworkRigidbody2D>();

            view_.changeSyncType(ViewSynchronization.Unreliable, sync);

            view_.viewID = viewIDList[0];

            MyNetworkView[] outList = { view_ };

            // The controller starts disabled and is enabled below only for the client's own
            // player.
            NetworkController play = g.AddComponent<NetworkController>();
            play.enabled = false;
            play.r2d = sync;
            g.tag = _tag;

            // The server gets a Player with full status, including Power. The NetworkController
            // receives the view's messages there.
            if (!isClient)
            {
                view_.msgClass = play;
                sync.enabled = false;
                Player player = g.AddComponent<Player>();

                player.networkView = view_;

                play.player = player;
                player.owner = _owner;
                player.SetSync(sync);
                player.id = id;

                NetworkManager.AddPlayerUnit(player, _owner);

                player.SetStatus(
                        pData.HP, pData.Charge, pData.Stability, pData.wID1,
                        pData.wID2, pData.wID_charge,pData.Power);
                if (isChangeWeapon)
                {
                    player.ChangeWeapon();
                }
            }
            else
            {
                
                CEnemy status = null;
                // The client branch compares against view_.network.MyPlayer, while the
                // early-return check above uses NetworkManager.useNetwork.MyPlayer.
                bool myself = (view_.network.MyPlayer == _owner);


                // The own unit becomes a Cplayer that drives the enabled controller and is stored
                // as NetworkManager's self. Any other player becomes a plain CEnemy.
                if (myself)
                {
                    Cplayer player = g.AddComponent<Cplayer>();
                    status = player;
                    play.enabled = true;
                    play.Cplayer = player;
                    player.SetStatus(pData.HP, pData.Charge, pData.Stability, pData.wID1, pData.wID2, pData.wID_charge);
                    if (isChangeWeapon)
                    {
                        player.ChangeWeapon();
                    }
                    NetworkManager.SetMySelf(status);
                }
                else
                {
                    status = g.AddComponent<CEnemy>();
                    // pData.HP is used here as an index into GrowArray, and the HP is 2000 times
                    // that multiplier; for example, a multiplier of 1.2 gives 2400.
                    status.setHP((int)(2000 * AG06Lib.GrowArray[pData.HP]));
                    NetworkManager.AddOtherPlayer(status);
                }
                status.SetModel(mData, pData.ChrNum, position, rotation,myself);
                status.networkView = view_;
                status.owner = _owner;
                status.r2d = sync;
                status.id = id;
                view_.msgClass = status;

            }


            
            return outList;
        }

    }

    public class InstatiateMasterBullet : InstantiateMaster
    {
        public static Dictionary<int, Object> ResourcesTable = null;

        public InstatiateMasterBullet()
            : base()
        {
            // snum and ss are set by field initializers, which run before this body, so pitch is 2
            // to the power 1/4, about 1.189. The loops fill nine entries. Index 4 is 1, and
            // indices 5 to 8 are about 1.189, 1.414, 1.682 and 2. Indices 3 to 0 are the
            // reciprocals of 5 to 8, about 0.841, 0.707, 0.595 and 0.5.
            float pitch = Mathf.Pow(ss, 1.0f / snum);

            pitches = new float[snum * 2 + 1];

            for (int z = snum; z < pitches.Length; z++)
            {
                if (z == snum)
                {
                    pitches[z] = 1f;

                    continue;
                }
                pitches[z] = pitches[z - 1] * pitch;
             
            }
            int k=0;
            for (int z = snum-1; z >=0; z--)
            {
                k++;
                pitches[z] =1/ pitches[snum+k];
            }
            viewNum = 1;
            // origin is static, so each new instance reloads it, and the static helpers below use
            // whichever value was loaded last.
            origin = ResourcesManager.GetResurces("server/BulletOrigin");
        }

        private static Object origin = null;
        private static Queue<MyNetworkView> clView = new Queue<MyNetworkView>();
        public static Dictionary<int, Stack<GameObject>> bulletModels = new Dictionary<int, Stack<GameObject>>();
        private static Queue<follow> followRed = new Queue<follow>();
        private static Queue<follow> followBlue = new Queue<follow>();
       
        public override MyNetworkView[] CreateSyncObject(Vector3 position, Quaternion rotation, MyNetworkViewID[] viewIDList, int modelID, MyByteStream stream,bool isClient)
        {
            int _SoundNum = 0;
            string tag=null;


            // The sound number is read first and the team tag second, matching the sender's write
            // order.
            stream.Serialize(ref _SoundNum);
            stream.Serialize(ref tag);

            GameObject Origin = null;

            MyNetworkView view = null;
            MyNetworkTransform2D message = null;

            Origin =(GameObject)GameObject.Instantiate(origin, position, rotation);
            view = Origin.AddComponent<MyNetworkView>();
            message = Origin.AddComponent<MyNetworkTransform2D>();
            view.changeSyncType(ViewSynchronization.Unreliable, message);
            if (isClient)
            {
                ModelData data = AG06Lib.modelDB[modelID];
                // The model can come from the per-model pool. It is placed in world space and
                // scaled by modelsize, then parented, and its local z is forced to
                // CEnemy.BulletPosZ.
                GameObject model = getBulletModel(modelID);
                position.z = 0;
                model.transform.position = position;
                model.transform.rotation = rotation;
                model.transform.localScale = (data.modelsize * model.transform.localScale);
                model.transform.parent = Origin.transform;
                Vector3 newpos=model.transform.localPosition;
                newpos.z = CEnemy.BulletPosZ;
                model.transform.localPosition = newpos;
            }

            view.viewID = viewIDList[0];

            if (!isClient)
            {
                message.enabled = false;
                // On the server the bullet gets a kinematic rigidbody without gravity, and its
                // transform sync is disabled.
                Rigidbody body = Origin.AddComponent<Rigidbody>();
                body.useGravity = false;
                body.isKinematic = true;
            }
            else
            {
                // For modelID 9000 an existing prjlost is switched off. Any other model gets a
                // prjlost that is switched on, or created and initialised with the view and model
                // ID.
                if ( modelID != 9000)
                {
                    if (message.prjlost != null)
                    {
                        message.prjlost.action = true;
                    }
                    else
                    {
                        prjlost pr = Origin.AddComponent<prjlost>();

                        pr.Init(view);
                        message.prjlost = pr;
                        pr.modelID = modelID;
                    }
                }
                else if (message.prjlost != null)
                {
                    message.prjlost.action = false;
                }

                  
                   if (_SoundNum>0)
                   {
                       
                       // The hundreds part selects the pitch and the last two digits name the
                       // sound effect. For example, 305 gives effect "5" at index 2 (pitch about
                       // 0.707). The value 12 gives effect "12" with index -1, which is out of
                       // range and falls back to snum, pitch 1.
                       int temp = _SoundNum / 100;
                       string seID = (_SoundNum - temp *100).ToString();
                      
                       temp--;
                       
                       if (temp < 0 || temp >= pitches.Length)
                       {
                           temp = snum;
                       }
                       AG06Lib.sound.playSE(seID, pitches[temp]);
                   }

                   // Team markers are attached only when a team game manager exists.
                   if (NetworkGameManagerTeam.manager != null)
                   {
                       SetTeam(Origin.transform, view, tag);
                   }
               
            }
                
            MyNetworkView[] result = { view };
            return result;
        }

        private int snum=4;
        private float[] pitches;
        private int ss = 2;
                
        /// <summary>
        /// Reuses a deactivated view from clView when one is queued. Otherwise it builds a view
        /// that is not destroyed by the network; its NetworkDestroy event calls Destroy below,
        /// which returns the view to this queue.
        /// </summary>
        private static MyNetworkView getClientView(Vector3 position, Quaternion rotation, int modelID) {
            MyNetworkView view;
            
            if (clView.Count > 0) {
                view = clView.Dequeue();
                view.gameObject.SetActive(true);
                view.transform.position = position;
                view.transform.rotation = rotation;
            }
            else
            {
                GameObject g = (GameObject)GameObject.Instantiate(origin, position, rotation);
                view = g.AddComponent<MyNetworkView>();
                MyNetworkTransform2D sync = g.AddComponent<MyNetworkTransform2D>();

                view.changeSyncType(ViewSynchronization.Unreliable, sync);

                view.DontNetworkDestroy = true;
                view.NetworkDestroy += Destroy;

                prjlost pr = g.AddComponent<prjlost>();
                pr.Init(view);
                sync.prjlost = pr;

            }
            return view;
        }

        public static void Destroy(MyNetworkView view)
        {
            
            // Every child, including the bullet model, is destroyed instead of going back to
            // bulletModels; only the root view is pooled.
            for (int i = view.transform.childCount-1; i >= 0; --i)
            {
                GameObject.Destroy(view.transform.GetChild(i).gameObject);
            }

            MyNetworkViewID viewid = view.viewID;

            // The view's ID is detached and cleaned before the view is queued, so a reused view
            // carries no old ID.
            view.viewID = null;
            viewid.Clean();
            clView.Enqueue(view);

            view.gameObject.SetActive(false);
            
        }

        /// <summary>
        /// Pops a pooled model for this ID and reactivates it. If the ID has no stack or the stack
        /// is empty, a new model is instantiated from resources.
        /// </summary>
        private static GameObject getBulletModel(int modelID) {
            GameObject result = null;
            if (bulletModels.ContainsKey(modelID))
            {
                Stack<GameObject> pool = bulletModels[modelID];
                if (pool.Count > 0)
                {
                    result = pool.Pop();
                    result.SetActive(true);
                    return result;
                }
            }
            Object obj=ResourcesManager.GetResurces(modelID);
            result = (GameObject)GameObject.Instantiate(obj);

            return result;
        }

        /// <summary>
        /// Deactivates the model and pushes it onto the stack for its model ID, creating the stack
        /// on first use.
        /// </summary>
        public static void setBulletModelPool(int modelID, GameObject gameObject)
        {
            Stack<GameObject> pool = null;
            gameObject.SetActive(false);
            if (!bulletModels.ContainsKey(modelID))
            {
                pool = new Stack<GameObject>();
                bulletModels.Add(modelID, pool);
            }
            else {
                pool = bulletModels[modelID];
            }

            pool.Push(gameObject);
        }

        public void SetTeam(Transform transform, MyNetworkView view, string tagname)
        {

             follow follow=null;
            CEnemy myunit = NetworkManager.GetMySelf();
            // A red marker is used when this client's own unit exists and its tag differs from the
            // bullet's tag. Otherwise, including when there is no own unit, a blue marker is used.
            if (myunit != null && myunit.tag != tagname)
            {
                follow=GetFollow(true);
                
            }
            else
            {
                
                follow=GetFollow(false);
            }
            
            if (follow != null)
            {
                follow.Set(transform, view);
                // The marker starts at the bullet's x and y, at a fixed depth of -2.
                follow.transform.position = new Vector3(transform.position.x, transform.position.y, -2);
            }
        }

        //実行するフォローの着せかえを呼び出す      
        private static follow GetFollow(bool isRed)
        {
            follow follow = null;
            if (isRed)
            {
                if (followRed.Count>0)
                {
                    // A queued marker of the requested colour is reused and reactivated. If none
                    // is queued, a new one is instantiated from the matching resource and tagged
                    // with isRed, so Destroy can return it to the right queue.
                    follow = followRed.Dequeue();
                }
                if (follow == null)
                {

                    Object mockup_object = ResourcesManager.GetResurces("model/multi/red");
                    GameObject go = (GameObject)GameObject.Instantiate(mockup_object);
                    follow = go.AddComponent<follow>();
                    follow.isRed=true;
                }
                else {
                    follow.gameObject.SetActive(true);
                }
            }
            else
            {
                if (followBlue.Count > 0)
                {
                    follow = followBlue.Dequeue();
                }
                if (follow == null)
                {

                    Object mockup_object = ResourcesManager.GetResurces("model/multi/blue");
                    GameObject go = (GameObject)GameObject.Instantiate(mockup_object);                    
                    follow = go.AddComponent<follow>();
                    follow.isRed = false;
                }
                else
                {
                    follow.gameObject.SetActive(true);
                }
            }
            return follow;
        }

        /// <summary>
        /// isRed picks the queue a marker returns to, and the marker is deactivated for later reuse
        /// by GetFollow.
        /// </summary>
        public static void Destroy(follow follow)
        {
            if (follow.isRed)
            {
                followRed.Enqueue(follow);
            }
            else {
                followBlue.Enqueue(follow);
            }
            follow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only empties the pool collections. Pooled objects are not destroyed here and stay in the
        /// scene, inactive.
        /// </summary>
        public static void Clean() {
            clView.Clear();
            followRed.Clear();
            followBlue.Clear();
            bulletModels.Clear();
        }

    }
}
