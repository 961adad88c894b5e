/*
 * Shows stage buttons as a pseudo-3D carousel: each roll is one ring of buttons spaced evenly
 * around a circle, and rings are stacked dyBar apart. Init builds one group per button. Then,
 * between StartRotation and StopRotation, Update turns the circle on horizontal drags and slides
 * it on vertical ones. After release it lerps to the nearest bar and ring. Every frame each
 * button's sprite is moved by how far its transformed center moved. It is then scaled and faded by
 * depth and height, and sorted by z into drawing order. Init must run before Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using X2D;

namespace VALRAVIO.Scenes
{
	class SelectCircle : MonoBehaviour
	{
		float radius = 120.0f;
		float dyBar = 150.0f;
		bool isRotation;
		Vector3 oldMousePoint;
		SpriteObjectT layer;
		Vector3 rotDir;
		Quaternion axis;
		float yRad;

		Vector3 circleOrigin;
		float[] barRotPos;
		int barNum;
		int rollNum;
		float dAngle;
		float maxZ;
		float centerY;
		
		/// <summary>
		/// One entry per stage button, re-sorted by z every frame.
		/// </summary>
		List<group> circleGroup = new List<group>();

		group selectItem;
		SpriteObjectT selectFrame;

		Vector3 selectY;
		Vector3 fromY;
		Quaternion selectRotation;
		Quaternion fromRotation;
		/// <summary>
		/// lerpT at 1 means no snap is running; a release sets it to 0 and Update raises it by
		/// dtLerp.
		/// </summary>
		float lerpT = 1;
		float dtLerp;
		/// <summary>
		/// Records the pointer so Update measures drag deltas from here.
		/// </summary>
		public void StartRotation(){
			isRotation = true;
			oldMousePoint = Input.mousePosition;
		}
		/// <summary>
		/// Shows the frame again and puts the group Update last picked back into button mode.
		/// </summary>
		public void StopRotation(){
			isRotation = false;
			selectFrame.SetHidden(false);
			selectItem.parent.SetButton(new Color(1,1,1,0.8f));
		}
		public void Init(int barNum,int rollNum,float radius,SpriteObjectT layer,Vector2 center){
			Init(barNum,rollNum,radius,Quaternion.identity,new Vector3(0,1,0),layer,center);
		}
		public void Init(int barNum,int rollNum,float radius,Quaternion axis,SpriteObjectT layer,Vector2 center){
			Init(barNum,rollNum,radius,axis,new Vector3(0,1,0),layer,center);
		}
		/// <summary>
		/// The circle's tilt is taken from the X angle of axis. yRad is that tilt in radians, maxZ
		/// is the z of the front point and centerY is the height the tilt gives it. E.g. a 30
		/// degree tilt with radius 120 gives maxZ ≈ -103.9 and centerY = 60.
		/// </summary>
		public void Init(int barNum,int rollNum,float radius,Quaternion axis,Vector3 rotDir,SpriteObjectT layer,Vector2 center){
			this.barNum = barNum;
			this.rollNum = rollNum;
			this.radius = radius;
			dAngle = 360.0f / barNum;
			this.axis = axis;
			this.rotDir = rotDir;
			this.layer = layer;
			yRad = axis.eulerAngles.x / 360.0f * 2 * Mathf.PI;
			maxZ = -radius*Mathf.Cos(yRad);
			centerY = radius*Mathf.Sin(yRad);
			circleOrigin = new Vector3( center.x,center.y - centerY,0); 
			// Bars are spaced evenly around the full circle, e.g. 4 bars sit at 0, 90, 180 and 270
			// degrees.
			float dRad = 2*Mathf.PI/barNum;
			barRotPos = new float[barNum];
			for(int i=0;i<barRotPos.Length;++i){
				barRotPos[i] = i*dRad;
			}
			selectY = transform.position;
			selectRotation = axis;
			// Rolls are passed from 1, and addStage stores roll-1, so the first ring has rollIndex
			// 0.
			for(int i=0;i<rollNum;++i){
				addStage(i+1);
			}
			layerSort();
			transform.rotation = axis;
			foreach(group g in circleGroup){
				setGroupStatus(g);				
			}
			// targetFrameRate/10 is integer division, so 60 fps gives a step of 1/6 and the snap
			// takes 6 frames.
			dtLerp = 1.0f/(Application.targetFrameRate/10);
			foreach(group g in circleGroup){
				// The first bar of the first ring starts as the selection.
				if(g.barIndex == 0 && g.rollIndex ==0){
					selectItem = g;
					break;
				}
			}
			StopRotation();
		}
		// 0 future,1~4 past
		void addStage(int roll){
			// Buttons are 160 by 60 and centred on circleOrigin. Each roll sits dyBar lower than
			// the one before, e.g. roll 3 is 300 below roll 1.
			float w = 160;
			float h = 60;
			float cx = circleOrigin.x - w/2;
			float cy = circleOrigin.y - h/2 ;
			float ry = -(roll-1)*dyBar;
			// Only the first ring makes the selection frame. It is 20 larger than a button,
			// centred on it, and given a depth of rollNum*barNum, above every index layerSort
			// hands out.
			if(roll==1){
				float frameMargin = 20;
				selectFrame = new SpriteObjectT("select frame",new Rect(cx-frameMargin/2,
														cy+frameMargin/2,
														w+frameMargin,h+frameMargin),
														SpritePoint.getRect("selectframe"),rollNum*this.barNum);
				layer.AddSprite(selectFrame);
			}
			
			int barNum = barRotPos.Length;
			if(roll==0) barNum = 1; // future
			
			for(int i=0;i<barNum;++i){
				// A bar at angle a sits at x = r·sin a and z = -r·cos a, so bar 0 is at z =
				// -radius. With radius 120 the 90 degree bar is at x 120, z 0.
				float sx = radius * Mathf.Sin(barRotPos[i]);
				float sz = - radius* Mathf.Cos(barRotPos[i]);
				// The id joins roll and bar number, e.g. roll 2, bar 3 gives "23", and it names
				// the four sprites.
				string id = roll + "" + (i+1);
				SpriteObjectT stageButton = new SpriteObjectT("stage"+id,new Rect(sx + cx,cy+ry,w,h),
						SpritePoint.getRect("button"),0);
				layer.AddSprite(stageButton);
				
				float numW = 30;
				float numH = 15;
				// The label is three glyph sprites inside the button: the roll number, a dash and
				// the bar number.
				SpriteObjectT rank = new SpriteObjectT("rank"+id,new Rect(18,numH,numW,numW),
						SpritePoint.getRect(roll.ToString()),1);
				stageButton.AddSprite(rank);
				
				SpriteObjectT bar = new SpriteObjectT("bar"+id,new Rect(36+numW,numH,numW,numW),
						SpritePoint.getRect("-"),1);
				stageButton.AddSprite(bar);
				
				SpriteObjectT num = new SpriteObjectT("num"+id,new Rect(54+numW*2,numH,numW,numW),
						SpritePoint.getRect((i+1).ToString()),1);
				stageButton.AddSprite(num);
				SpriteObjectT[] sprites = {stageButton,rank,bar,num};
				group g = new group();
				g.parent = stageButton;
				// defCenter is the button's point in circle space, and setCenter caches its world
				// position so Update can move the sprite by the difference.
				g.defCenter = new Vector3(sx,ry,sz);
				g.setCenter = transform.TransformPoint(g.defCenter);
				g.sprites = sprites;
				g.rollIndex = roll-1;
				g.barIndex = i;
				circleGroup.Add(g);
			}
		}
		
		void Update(){
			if(isRotation){
				Vector3 mousePoint = Input.mousePosition;
				float dx = mousePoint.x - oldMousePoint.x;
				float dy = mousePoint.y - oldMousePoint.y;
				// Moves under 10 pixels on both axes are ignored and oldMousePoint is kept, so
				// slow drags add up until they pass the threshold.
				if(Mathf.Abs(dx) > 10 || Math.Abs(dy) >10){

					// The first real movement hides the frame and takes the selected button out of
					// button mode.
					if(!selectFrame.IsHidden()) {
						selectFrame.SetHidden(true);
						selectItem.parent.SetNomal();
					}
					// The move counts as horizontal when |dx| is more than half of |dy|; e.g. dx
					// 12 and dy 20 turn the circle by -6 degrees about rotDir. Otherwise the
					// circle slides by dy.
					if(2*Mathf.Abs(dx) > Mathf.Abs(dy)){
						transform.rotation = transform.rotation * Quaternion.AngleAxis(-dx/2,rotDir);
					}else{
						transform.position = new Vector3(transform.position.x,transform.position.y - dy,transform.position.z);
					}
					oldMousePoint = mousePoint;
				}
			}else if(lerpT < 1){
				lerpT += dtLerp;
				transform.rotation = Quaternion.Lerp(fromRotation,selectRotation,lerpT);
				transform.position = Vector3.Lerp(fromY,selectY,lerpT);
			}
			
			if(isRotation){
				// The yaw relative to axis is rounded to a multiple of dAngle, and an index equal
				// to barNum wraps to 0. E.g. 4 bars and yaw 350 give 3.89, which rounds to 4 and
				// wraps to bar 0.
				Quaternion q = Quaternion.Inverse(axis) * transform.rotation;
				float rdgt = q.eulerAngles.y;
				int barIndex = Mathf.RoundToInt(rdgt /dAngle);
				if(barIndex >= barNum) barIndex =0;
				selectRotation = axis * Quaternion.Euler(0,barIndex * dAngle,0);
					
				// Each dyBar of height is one ring, clamped to 0..rollNum-1, e.g. y 170 with dyBar
				// 150 gives ring 1.
				int rollIndex = Mathf.RoundToInt(transform.position.y / dyBar);
				if(rollIndex < 0) rollIndex = 0; // future
				if(rollIndex > rollNum-1) rollIndex = rollNum-1;
				selectY = new Vector3(transform.position.x,dyBar*rollIndex * Mathf.Cos(yRad),transform.position.z);
				
				// Each drag frame resets the lerp start, so on release the snap begins from the
				// last dragged pose.
				if(isRotation){
					lerpT = 0;
					fromRotation = transform.rotation;
					fromY = transform.position;
				}
				
				foreach(group g in circleGroup){
					if((rollIndex == -1 && rollIndex == g.rollIndex) ||
					   (barIndex == g.barIndex && rollIndex == g.rollIndex ) ){
						selectItem = g;
					}
				}
			}
			
			// Groups whose center did not move keep their previous scale and alpha.
			for(int i=0;i<circleGroup.Count;++i){
				group g = circleGroup[i];
				Vector3 midPoint = transform.TransformPoint(g.defCenter);
				Vector3 dVec = midPoint - g.setCenter;
				
				g.setCenter = midPoint;
				if(dVec.sqrMagnitude ==0f){continue;}
				g.parent.MoveVector(dVec.x,dVec.y);
				
				setGroupStatus(g);
			}
			
			// After positions change, drawing order is rebuilt and queued transforms and depths
			// are flushed.
			layerSort();
			SpriteObjectT.UpdateTransform();
			SpriteObjectT.UpdateDepth(true);
		}
		
		void setGroupStatus(group g){
			if(g.rollIndex == -1){return;} // future
			// setZ is how far the button sits behind the front, corrected for the tilt. Scale
			// falls from 1 at the front (setZ 0) to 0.3 at the back (setZ = 2·maxZ).
			float setZ = maxZ - (g.setCenter.z - g.defCenter.y*Mathf.Tan(yRad));
			float scale = 1 - (setZ/
					(maxZ*2)*0.7f);
			
			// Alpha fades with vertical distance from centerY and is clamped at 0 from about 2.14
			// ring spacings. One ring away (150) gives 1 - 150/225·0.7 ≈ 0.53.
			float dy = Mathf.Abs(centerY - g.setCenter.y);
			float dyScale = 1 - (dy / (dyBar*1.5f) * 0.7f);
			if(dyScale < 0){
				dyScale = 0;
			}
			for(int j=0;j<g.sprites.Length;++j){
				SpriteObjectT sp = g.sprites[j];
				// Only the parent is scaled, and its children follow through updateRect; every
				// sprite in the group gets the combined alpha.
				g.parent.SetLocalScale(scale,scale);
				sp.SetColor(new Color(1,1,1,scale * dyScale));
			}
		}
		/// <summary>
		/// The farthest group (largest z) comes first with depth 0, and the nearest gets the
		/// highest depth.
		/// </summary>
		void layerSort(){
			circleGroup.Sort(zSort);
			for(int i=0;i<circleGroup.Count;++i){
				group g = circleGroup[i];
				g.parent.localDepth = i;
			}
		}
		int zSort(group a,group b){
			if(a.setCenter.z == b.setCenter.z){return 0;}
			if(a.setCenter.z > b.setCenter.z) return -1;
			return 1;
		}
		
		void OnDestroy(){
			circleGroup.Clear();
			circleGroup = null;
			selectItem = null;
			selectFrame = null;
		}
		/// <summary>
		/// Grid indices, local and last world center, the four sprites, and the button that carries
		/// them.
		/// </summary>
		class group{
			public int rollIndex;
			public int barIndex;
			public Vector3 defCenter;
			public Vector3 setCenter;
			public SpriteObjectT[] sprites;
			public SpriteObjectT parent;
		}
	}
}
