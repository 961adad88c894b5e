/*
 * Adds a parent-child tree to sprites: each object keeps a local rectangle, scale and depth.
 * updateRect derives the absolute rectangle and scale from the parent and recurses into children.
 * Top-level objects sit in a static stage list. Joining the stage or a registered parent registers
 * an object and its subtree with the shared controller, and all drawn sprites share one client
 * GameObject. With isManualUpdate, size and rotation changes are queued until UpdateTransform.
 * UpdateDepth turns local depths into draw layers, and stageDispose tears a stage down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using X2D;
using X2D.DSpriteManager;
namespace VALRAVIO
{
	public class SpriteObjectT : SpriteObject
	{
		public bool isCenterScale = true;
		//stage
		private static List<SpriteObjectT> oldStage;
		// 全てのスプライトを保持する
		private static List<SpriteObjectT> stageSprite = new List<SpriteObjectT>();
		public static GameObject client;
		public static SpriteController spritecontroller;
		
		Color down_color = Color.white;
		float myRotation;
	
		Rect _localRect;
		Vector2 _localScale = new Vector2(1,1);
		//２枚以上のスプライトを持つ時は１枚目に設定する
		int maxLayersChildDepth;
		int depth;
		
		
		//スプライトを直接管理しないもの、描画を直接的に制御するもの
		protected SpriteObjectT parent;
		//スプライトを更新する必要あるもの
		protected List<SpriteObjectT> children = new List<SpriteObjectT>();
		
		bool isSetSpriteManager;	// true:spritemanager false:null
		bool isLayer; // 元sprite
		// parentを消さないで廃棄する時に使用
		bool localDispose;
		
		public SpriteObjectT (
		                        string id,
		                        Rect localRect,
		                        Rect uv,
		                        int localDepth
		):base(id,localRect,uv,localDepth) {
			_localRect = localRect;
			this.localDepth = localDepth;
		}
		public SpriteObjectT(
			string id,
			Rect localRect,
			Rect uv,
			int localDepth,
			Rect down_uv )
			:base(localRect,uv,localDepth,id,down_uv)
		{
			_localRect = localRect;
			this.localDepth = localDepth;
		}
		
		

		
		/// <summary>
		/// Only one earlier stage is remembered, so a second call drops the list saved by the
		/// first.
		/// </summary>
		public static void SetStage(List<SpriteObjectT> stage){
			oldStage = stageSprite;
			stageSprite = stage;
		}
		
		
		
		
		public Vector2 localScale{
			get{
				return _localScale;
			}
		}
		public void SetLocalScale(float x,float y){
			_localScale.x = x;
			_localScale.y = y;
			updateRect();
		}
		Vector2 _scale = new Vector2(1,1);
		public Vector2 scale{
			get{
				return _scale;
			}
		}
		/// <summary>
		/// Stores a world scale as local by dividing by the parent's scale, e.g. target 1 under a
		/// parent at 0.5 gives local 2.
		/// </summary>
		public void SetScale(float x, float y){
			float px = 1;
			float py = 1;
			if(parent != null){
				px = parent.scale.x;
				py = parent.scale.y;
			}
			_localScale.x = x / px;
			_localScale.y = y / py;
			updateRect();
		}
		public Rect localRect{
			get{
				return _localRect;
			}
		}
		public void SetLocalRect(float x, float y, float w, float h){
			_localRect.x = x;
			_localRect.y = y;
			_localRect.width = w;
			_localRect.height = h;
			updateRect();
		}
		public Rect Rect{
			get{
				return base.Rect;
			}
		}
		/// <summary>
		/// Works back from an absolute rectangle. Position removes the parent's offset and scale,
		/// width and height divide by this object's own scale, and children are then refreshed.
		/// </summary>
		public void SetRect(float x,float y,float w,float h){
			base.Rect.x = x;
			base.Rect.y = y;
			base.Rect.width = w;
			base.Rect.height = h;
			
			float px=0,py=0;
			float sx=1,sy=1;
			if(parent != null){
				px = parent.Rect.x;
				py = parent.Rect.y;
				sx = parent.scale.x;
				sy = parent.scale.y;
			}
			_localRect.x = (Rect.x - px)/sx;
			_localRect.y = (Rect.y - py)/sy;
			_localRect.width = Rect.width / scale.x;
			_localRect.height = Rect.height / scale.y;
			
			foreach(SpriteObjectT s in children){
				s.updateRect();
			}
			
			base.SetSize(Rect.width,Rect.height);
		}
		
		public int localDepth{
			get;
			set;
		}
		/// <summary>
		/// A layer is hidden and never registered with the controller; it only passes position,
		/// scale and depth to its children.
		/// </summary>
		public void SetLayer(){
			_IsHidden = true;
			isLayer = true;
		}
		private static List<SpriteObjectT> transformList = new List<SpriteObjectT>();
		public static bool isManualUpdate = true;
		public void SetButton(){
			SetButton(down_color);
		}
		public void SetButton(Color down_color){
			IsMouseEnabled = true;
			this.down_color = down_color;
		}
		public void SetNomal(){
			IsMouseEnabled = false;
		}
		/// <summary>
		/// An object already registered or parented is moved to the top level through changeParent;
		/// otherwise its rect is computed and its subtree registered.
		/// </summary>
		public void AddToStage(){
			if(isSetSpriteManager || parent != null){
				changeParent(null);
				return;
			}
			updateRect(true);
			addSprite();
			stageSprite.Add(this);
		}
		/// <summary>
		/// A child added to an unregistered parent stays unregistered until the parent is added to
		/// the stage, when addSprite registers the whole subtree.
		/// </summary>
		public void AddSprite(SpriteObjectT obj){
			if(obj.isSetSpriteManager || obj.parent != null){
				obj.changeParent(this);
				return;
			}
			obj.parent = this;
			children.Add(obj);
			updateRect(true);
			if(!isSetSpriteManager){return;}
			obj.addSprite();
		}

		void addSprite(){
			if(isSetSpriteManager){return;}
			isSetSpriteManager = true;
			if(!isLayer){
				spritecontroller =GUIController.SpriteController;
				spritecontroller.AddSprite(this);
				//clientの取得
				unifiClient();
			}
			foreach(SpriteObjectT chobj in children){
				chobj.addSprite();
			}
		}
		public static void ResetClient(){
			client = null;
		}
		/// <summary>
		/// The first registered sprite's GameObject becomes the shared client. Each later one
		/// destroys its own and uses the shared one until ResetClient clears it.
		/// </summary>
		void unifiClient(){
			if(client == null){// client がなければ指定を行う
				client = _gobj;
			}else{
				GameObject.Destroy(_gobj);
				_gobj = client;
				
				Sprite.client = client;
			}
		}
		/// <summary>
		/// Searches the current stage, then the previous one; unregistered objects are only taken
		/// off the list.
		/// </summary>
		public void DeleteFromStage(){
			if(stageSprite.Contains(this)){
				stageSprite.Remove(this);
				if(!isSetSpriteManager){return;}
				delSprite();
			}
			if(oldStage != null ){
				if(oldStage.Contains(this)){
					oldStage.Remove(this);
					if(!isSetSpriteManager){return;}
					delSprite();
				}
			}
		}
		void DeleteFromStage(List<SpriteObjectT> stage){
			if(stage.Contains(this)){
				stage.Remove(this);
				if(!isSetSpriteManager){return;}
				delSprite();
			}
		}
		
		public void DeleteSprite(SpriteObjectT obj){
			if(children.Contains(obj)){
				children.Remove(obj);
				if(!isSetSpriteManager){return;}
				obj.delSprite();
			}
		}
		/// <summary>
		/// The flag is cleared first so the object can be registered again. The controller is only
		/// called for non-layers while controller, manager and client all exist.
		/// </summary>
		void delSprite(){
			//それ自身が描画データを持っているときやspritemanagerがあるとき
			isSetSpriteManager = false;
			if(!isLayer&&spritecontroller!=null &&spritecontroller.Manager != null && Sprite.client!=null){	
				spritecontroller.RemoveSprite(this);
			}
		}
		
		
		//parent
		void changeParent(SpriteObjectT parent){
			if(!isSetSpriteManager && parent == null){
				this.parent = null;
				AddToStage();
				return;
			}
			if(this.parent == parent){return;}
			if(this.parent != null){
				this.parent.children.Remove(this);
			}else if(isSetSpriteManager){
				if(stageSprite.Contains(this)){
					stageSprite.Remove(this);
				}
			}
			this.parent = parent;
			if(parent != null){
				parent.children.Add(this);
			}else{
				stageSprite.Add(this);
			}
			if(isSetSpriteManager){
				updateRect();
				return;
			}
			if(parent.isSetSpriteManager){
				addSprite();
			}
		}
		
		
		public void MoveVector(float x, float y){
			Rect old = localRect;
			SetLocalRect(old.x+x,old.y+y,old.width,old.height);
		}
		public void SetLocalPosition(float x, float y){
			Rect old = localRect;
			SetLocalRect(x,y,old.width,old.height);
		}
		public void SetPosition(float x, float y){
			Rect old = Rect;
			SetRect(x,y,old.width,old.height);
		}
		public void SetRotation(float angle){
			myRotation = angle;
		}
		/// <summary>
		/// Applies each queued rotation about Z and size, then empties the queue; call this after
		/// moving sprites while isManualUpdate is set.
		/// </summary>
		public static void UpdateTransform(){
			foreach(SpriteObjectT sp in transformList){
				sp._gobj.transform.localRotation = Quaternion.AngleAxis(sp.myRotation,Vector3.forward);
				sp.setSize();
			}
			transformList.Clear();
		}
		
		/// <summary>
		/// With false, the manager re-sorts using the existing draw layers.
		/// </summary>
		public static void UpdateDepth(bool isChildSort){
			if(isChildSort)
				updateChildDepth(stageSprite);
			GUIController.SpriteController.Manager.SortDrawingOrder();
		}
		
		/// <summary>
		/// Siblings are sorted by localDepth. Each gets parent depth + localDepth + the span of the
		/// previous sibling's subtree. E.g. under depth 5, a child at 0 whose own children sit at 0
		/// and 3 spans 3, so a sibling at 1 lands at 5+1+3 = 9. An empty list returns -1, which
		/// callers clamp to 0.
		/// </summary>
		static int updateChildDepth(List<SpriteObjectT> list){
			if(list.Count==0) return -1;
			list.Sort(dSort);
			for(int i=0;i<list.Count;++i){
				int pdepth = 0;
				int imd = 0;
				if(i>=1){
					imd = list[i-1].maxLayersChildDepth;
				}
				SpriteObjectT s = list[i];
				if(s.parent!=null)
					pdepth = s.parent.depth;
				s.depth = pdepth + s.localDepth + imd;
				if(!s.isLayer)
					s.Sprite.drawLayer = s.depth;
				//　最大子オブジェクト数を求める
				s.maxLayersChildDepth = updateChildDepth(s.children);
				if(s.maxLayersChildDepth <0)s.maxLayersChildDepth = 0;
				s.maxLayersChildDepth += imd;
			}
			return list[list.Count-1].localDepth + list[list.Count-1].maxLayersChildDepth;
		}
		static int dSort(SpriteObjectT a,SpriteObjectT b){
			if(a.localDepth == b.localDepth) return 0;
			if(a.localDepth > b.localDepth) return 1;
			return -1;
		}
		
		/// <summary>
		/// Takes a local size and applies the current scale before passing the absolute size to the
		/// base sprite.
		/// </summary>
		public override void SetSize (float width, float height)
		{
			_localRect.width = width;
			_localRect.height = height;
			base.Rect.width = localRect.width * scale.x;
			base.Rect.height = localRect.height * scale.y;
			base.SetSize(Rect.width,Rect.height);
		}
		void setSize(){
			base.SetSize(Rect.width,Rect.height);
		}
		public override void OnGUI (Vector2 pos)
		{
			if(ScaleX==0 || ScaleY==0)
				return;
			base.OnGUI (pos);
		}
		public override void OnDown ()
		{
			base.OnDown ();
			SetColor(down_color);
		}
		public override void OnUp ()
		{
			base.OnUp ();
			SetColor(Color.white);
		}
		
		/// <summary>
		/// x = parent x + local x × parent scale + a centring offset, so scaling shrinks toward the
		/// middle. E.g. local width 100 at local scale 0.5 adds 25 to x.
		/// </summary>
		void updateRect(bool isInit = false){
			
			float px=0,py=0;
			float sx=1,sy=1;
			
			if(parent != null){
				px = parent.Rect.x;
				py = parent.Rect.y;
				sx = parent.scale.x;
				sy = parent.scale.y;
			}
			_scale.x = localScale.x * sx;
			_scale.y = localScale.y * sy;
			ScaleX = scale.x;
			ScaleY = scale.y;
			float cxScale = 0;
			float cyScale = 0;
			if(isCenterScale){
				cxScale = localRect.width/2*(1-Mathf.Abs(localScale.x));
				cyScale = localRect.height/2*(1-Mathf.Abs(localScale.y));
			}
			base.Rect.x = px + localRect.x*sx + cxScale;
			base.Rect.y = py  + localRect.y*sy + cyScale;
			base.Rect.width = localRect.width * scale.x;
			base.Rect.height = localRect.height * scale.y;
			// The down rect is taken before the flips below are applied.
			if(IsMouseEnabled){
				SetDownRect(Rect);
			}
			
			// A negative scale flips the rect back to a positive size, e.g. x 200, width -50
			// becomes x 150, width 50.
			if(localScale.x <0){
				base.Rect.width*=-1;
				base.Rect.x = Rect.x - Rect.width;
			}
			if(localScale.y <0){
				base.Rect.height*=-1;
				base.Rect.y = Rect.y - Rect.height;
			}
			foreach(SpriteObjectT s in children){
				s.updateRect();
			}

			// Unregistered objects stop here. isInit skips the transform update on first
			// placement, and layers are never drawn.
			if(!isSetSpriteManager){return;}
			if(!isInit && !isLayer){
					if(isManualUpdate)
					{
						if(!transformList.Contains(this)){
							transformList.Add(this);
						}
					}else{
						_gobj.transform.localRotation = Quaternion.AngleAxis(myRotation,Vector3.forward);
						base.SetSize(Rect.width,Rect.height);
					}
			}
			
		}
			
		/// <summary>
		/// localDispose blocks reentry. The static removeParent flag is cleared while this object
		/// detaches from parent or stage, so nested disposals skip detaching; it is set again
		/// afterwards.
		/// </summary>
		public override void Dispose ()
		{
			if(localDispose){return;}
			localDispose = true;
			bool isRemoveParent = false;
			if(removeParent){
				removeParent = false;
				isRemoveParent = true;
				if(parent != null){
					parent.DeleteSprite(this);
				}else{
					DeleteFromStage();
				}
			}
			base.Dispose ();
			if(transformList.Contains(this)){
				transformList.Remove(this);
			}
			parent = null;
			if(isRemoveParent){
				removeParent = true;
			}
			if(stageSprite.Contains(this)){
				stageSprite.Remove(this);
			}
		}
		
		static bool removeParent = true;
		
		/// <summary>
		/// Runs with removeParent off because each object is taken off the list here before its
		/// Dispose; entries already disposed are only removed.
		/// </summary>
		public static void stageDispose(){
			stageDispose(stageSprite);
		}
		public static void stageDispose(List<SpriteObjectT> disposeStage){
			removeParent = false;
			while(disposeStage.Count > 0){
				SpriteObjectT s = disposeStage[0];
				if(s.IsDisposed){
					disposeStage.Remove(s);
					continue;
				}
				s.DeleteFromStage(disposeStage);
				s.Dispose();
			}
			disposeStage.Clear();
			removeParent = true;
		}
	}
}
