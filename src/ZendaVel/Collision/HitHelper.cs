/*
 * Estimates a 2D point on a target's collider as seen from an origin, using the collider's local
 * size and the Z rotation of its transform. A sphere uses its radius on both axes; a box uses half
 * its size and a capsule its radius and half height, kept, halved or swapped depending on the
 * angle band. The X offset is then pulled toward the origin's X, and the result is the target's
 * position plus the offsets, with the Y offset always added upward and Z 0.
 */
namespace ZendaVel.Collision{
    using UnityEngine;

    static class HitHelper{
        const int TestLayer = 10; //BattleObject

        //レイを飛ばして当たった一番近い位置
        public static Vector3 RayLineEasy( Vector3 origin, IHitTarget target ){
            var tr = target.transform;
            var col = target.collider;

            float sizeX, sizeY;
            // Any other collider type leaves both sizes at 0, so the result is the target's own
            // position.
            sizeX = sizeY = 0;
            
            //サイズ取得
            if ( col is SphereCollider ){
                SphereCollider sphere = ( col as SphereCollider );
                sizeX = sizeY = sphere.radius;
            }else if ( col is BoxCollider || col is CapsuleCollider ){
                float x = 0f;
                float y = 0f;
                if(col is BoxCollider){
                    BoxCollider box = ( col as BoxCollider );
                    x = box.size.x/2f;
                    y = box.size.y/2f;            
                } else if (col is CapsuleCollider) {
                    CapsuleCollider capsule = (col as CapsuleCollider);
                    y = capsule.height/2f;
                    x = capsule.radius;
                }
                
                //回転してサイズ調整
                var rot = tr.rotation.eulerAngles.z;
                if ( rot > 180 ){
                    rot -= 180;
                }
                
                // For example z = 170 keeps the sizes, z = 45 halves them and z = 90 swaps width
                // and height.
                if ( rot < 30 || 150 <= rot ){
                    sizeX = x;
                    sizeY = y;
                }else if ( 30 <= rot && rot < 60 ){
                    sizeX = x/2;
                    sizeY = y/2;
                }else if ( 60 <= rot && rot <120 ){
                    sizeX = y;
                    sizeY = x;
                }else{
                    sizeX = y/2;
                    sizeY = x/2;
                }
            }

            //X値を調整
            var vecX = origin.x - tr.position.x;
            if ( vecX >= 0 && vecX < sizeX ){
                sizeX = vecX;
            } else if ( vecX < 0 ){
                //点対象の差を計算
                if ( -vecX < sizeX ){
                    sizeX = vecX;
                }else{
                    sizeX = -sizeX;
                }
            }
            
            //戻り値はベクトル値
            Vector3 result = new Vector2(tr.position.x+sizeX,tr.position.y+sizeY);
            return result;
        }
    }
}
