/*
 * Moves a Transform on each TTimeManager update in one of four modes: stopped, constant
 * acceleration, snapping to a target, or homing toward it. Game objects are recycled through a
 * static stack. GetGameMoveObject pops and resets one or creates a new GameObject, and
 * ReleaseMoveObject unregisters its update, hides it and pushes it back. An instance keeps moving
 * only while its callback is registered with TTimeManager, so construction, pooling and Dispose
 * all add or remove that callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZendaVel.TPhysics
{
	using TTime;
	
	/// <summary>
	/// 移動オブジェクト.
	/// </summary>
	internal class MoveObject : IDisposable
	{
		TimeType timeType;
		
		MoveType moveType;
		
		float elapsedTime;
		
		Vector3 velocity = Vector3.zero;
		
		Vector3 acceleration;
		
		Transform target;
		
		float speed;
		
		public MoveObject(Transform transform, TimeType timeType = TimeType.LogicTime)
		{
			this.transform = transform;
			this.timeType = timeType;
			
			// Registers the tick at construction. Pooled instances are registered again in
			// GetGameMoveObject after ReleaseMoveObject removed them.
			TTimeManager.SetUpdate(timeType, this._FixedUpdate);
		}
		
		/// <summary>
		/// 操作する対象.
		/// </summary>
		public Transform transform { get; private set; }
		
		protected virtual void _FixedUpdate(float time)
		{
			this.elapsedTime += time;
			
			switch (this.moveType)
			{
			case MoveType.Stop:
				break;
			// Velocity is updated before position. For example, from rest with acceleration
			// (0,-10,0) and a 0.1 step, velocity becomes (0,-1,0) and the object drops 0.1.
			case MoveType.Newtonian:
				// 速度の計算.
				velocity += this.acceleration * time;
				
				// 座標の計算.
				transform.position += velocity * time;
				break;
			case MoveType.Follow:
				transform.position = target.position;
				break;
			// Moves speed * time along the unit direction toward the target.
			case MoveType.Homing:
				
				var direction = (target.position - transform.position).normalized;
				transform.position += direction * speed * time;
				
				break;
			}
		}
		
		/// <summary>
		/// 速度を設定する.
		/// </summary>
		public void SetVelocity(Vector3 velocity)
		{
			// Sets a constant velocity, meaning Newtonian mode with zero acceleration, after
			// turning the object's up axis toward it.
			this.SetDirection(velocity);
			this.SetAcceleration(Vector3.zero, velocity);
		}
		
		/// <summary>
		/// 加速度を設定する.
		/// </summary>
		public void SetAcceleration(Vector3 acceleration)
		{
			this.SetAcceleration(acceleration, this.velocity);
		}
		
		/// <summary>
		/// 加速度を設定する.
		/// </summary>
		public void SetAcceleration(Vector3 acceleration, Vector3 velocity)
		{
			this.moveType = MoveType.Newtonian;
			this.acceleration = acceleration;
			this.velocity = velocity;
		}
		
		/// <summary>
		/// 追尾対象のtransformを設定する.
		/// </summary>
		public void SetFollow(Transform follow, float speed)
		{
			this.moveType = MoveType.Follow;
			target = follow;
			this.speed = speed;
		}
		
		/// <summary>
		/// 止める.
		/// </summary>
		public void Stop()
		{
			this.moveType = MoveType.Stop;
			
		}
		
		/// <summary>
		/// 指定した移動量を指定した時間で移動する.
		/// </summary>
		public void Move(Vector3 move, float time)
		{
			// time must be nonzero; moving (4,0,0) over 2 gives a velocity of (2,0,0).
			this.velocity = move / time;
			
			this.SetVelocity(this.velocity);
		}
		
		/// <summary>
		/// 向きを変更する.
		/// </summary>
		public void SetDirection(Vector3 direction)
		{
			var rotation = this.transform.rotation;
			
			// Keeps forward looking along world Z and turns the up axis toward direction.
			rotation.SetLookRotation(new Vector3(0,0,1), direction);
			
			this.transform.rotation = rotation;
		}
		
		//--------------
		//
		// 静的なプロパティなど
		//
		//--------------
		
		static Stack<MoveObject> moveObjectPool;
		
		static MoveObject()
		{
			InitializePool();
		}
		
		/// <summary>
		/// プールの初期化.
		/// </summary>
		public static void InitializePool()
		{
			moveObjectPool = new Stack<MoveObject>();
		}
		
		/// <summary>
		/// プールのクリーン.
		/// </summary>
		public static void CleanPool()
		{
			// Destroys each pooled GameObject and leaves the pool null, so InitializePool must run
			// before the next GetGameMoveObject.
			foreach (var moveObject in moveObjectPool)
			{
				UnityEngine.Object.Destroy(moveObject.transform.gameObject);
				moveObject.Dispose();
			}
			moveObjectPool.Clear();
			moveObjectPool = null;
		}
		
		/// <summary>
		/// ゲームオブジェクト用の移動情報を取得する.
		/// </summary>
		public static MoveObject GetGameMoveObject(Vector3 position, Quaternion rotation, string name = "MoveObject")
		{
			MoveObject result = null;
			
			if (moveObjectPool.Count > 0)
			{
				// Stop, plus clearing velocity and target, keeps a recycled object from continuing
				// its previous motion; callers set the new motion afterwards.
				result = moveObjectPool.Pop();
				// 前回の移動を引き継がない.
				result.Stop();
				result.velocity = Vector3.zero;
				result.target = null;
				TTimeManager.SetUpdate(result.timeType, result._FixedUpdate);
			}
			else
			{
				// ゲームオブジェクトの生成.
				var gameObject = new GameObject();
				
				// MoveObjectの生成.
				result = new MoveObject(gameObject.transform);
			}
			
			result.transform.gameObject.name = name;
			result.transform.gameObject.SetActive(true);
			
			result.transform.position = position;
			result.transform.rotation = rotation;
			
			return result;
		}
		
		/// <summary>
		/// プールに入れる.
		/// </summary>
		public static void ReleaseMoveObject(MoveObject moveObject)
		{
			TTimeManager.RemoveUpdate(moveObject.timeType, moveObject._FixedUpdate);
			moveObject.transform.gameObject.SetActive(false);
			moveObjectPool.Push(moveObject);
		}
		
		#region IDisposable
		
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			
			if (disposing)
			{
				// Unregisters the tick and drops its references but leaves the GameObject alive;
				// CleanPool destroys the GameObject first.
				TTimeManager.RemoveUpdate(timeType, _FixedUpdate);
				this.transform = null;
				this.target = null;
			}
			
			disposed = true;
		}
		
		
		private bool disposed = false;
		
		#endregion
	}
}
