/// <summary>
/// Keeps a registry of hit targets in a list and in a dictionary keyed by the hash code of each
/// target's collider, so a collider returned by a physics query can be mapped back to its target.
/// The static constructor runs Initialize, and Reset calls Dispose then Initialize so each stage
/// starts with two empty collections. AddHitTarget and RemoveHitTarget update both collections
/// together. GetHitTarget returns null when no target is registered under the collider's hash.
/// </summary>
static class HitManager{
    private static System.Collections.Generic.List<ZendaVel.Collision.IHitTarget> hitTargets = null;
    private static System.Collections.Generic.Dictionary<int, ZendaVel.Collision.IHitTarget> hitTargetTable;
    
    static HitManager(){
        Initialize();
    }

    public static void Initialize() {
        hitTargets = new System.Collections.Generic.List<ZendaVel.Collision.IHitTarget>();
        hitTargetTable = new System.Collections.Generic.Dictionary<int, ZendaVel.Collision.IHitTarget>();
        // Clearing the flag lets the next Reset's Dispose run again; left true, Dispose would
        // return at once after the first Reset and never empty the collections.
        disposed = false;
    }

    /// <summary>
    /// ヒットターゲットを登録する
    /// </summary>
    public static void AddHitTarget( ZendaVel.Collision.IHitTarget hitTarget ){
        hitTargets.Add( hitTarget );

        // The key is the collider's hash code, which GetHitTarget(Collider) recomputes for lookup;
        // Dictionary.Add throws if that key is already registered.
        int hashCode = hitTarget.collider.GetHashCode();
        hitTargetTable.Add( hashCode, hitTarget );
    }

    /// <summary>
    /// ヒットターゲットを削除する
    /// </summary>
    /// <param name="hitTarget">Hit target.</param>
    public static void RemoveHitTarget( ZendaVel.Collision.IHitTarget hitTarget ){
        // Removing a target that was never added, or was already removed, does nothing.
        if( !hitTargets.Contains( hitTarget ) ){ return; }
        hitTargets.Remove( hitTarget );
        
        // The key is recomputed from the collider, so the target must still hold the same collider
        // it was registered with.
        int hashCode = hitTarget.collider.GetHashCode();
        hitTargetTable.Remove( hashCode );
    }

    /// <summary>
    /// ヒットターゲットを取得する
    /// </summary>
    /// <returns>The hit target.</returns>
    /// <param name="collider">Collider.</param>
    public static ZendaVel.Collision.IHitTarget GetHitTarget( UnityEngine.Collider collider ){
        int hashCode = collider.GetHashCode();
        return GetHitTarget( hashCode );
    }


    /// <summary>
    /// ヒットターゲットを取得する
    /// </summary>
    /// <returns>The hit target.</returns>
    /// <param name="hashCode">Hash code.</param>
    public static ZendaVel.Collision.IHitTarget GetHitTarget( int hashCode ){
        // The ContainsKey check turns an unregistered collider into a null result instead of a
        // KeyNotFoundException.
        if( hitTargetTable.ContainsKey( hashCode ) ){
            return hitTargetTable[ hashCode ];
        }
                
        return null;
    }

    /// <summary>
    /// 格ステージにおいて初期化する
    /// </summary>
    public static void Reset(){
        // Dispose nulls both collections and Initialize replaces them with new empty ones, so the
        // order matters.
        Dispose();
        Initialize();
    }

    // 廃棄する
    private static void Dispose(){
        Dispose( true );
    }

    /// <summary>
    /// Set by Dispose and cleared by Initialize, so it pairs each disposal with the following
    /// re-initialization.
    /// </summary>
    private static bool disposed;

    private static void Dispose( bool disposing ){
        if( disposed ){ return; }
        if( disposing ){
            hitTargets.Clear();
            hitTargetTable.Clear();

            hitTargets = null;
            hitTargetTable = null;
        }
        
        disposed = true;
    }

}
