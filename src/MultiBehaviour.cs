/// <summary>
/// 他の画面に重ねて開く画面の基底。BaseBehaviour.currentBehaviour にはならない
/// </summary>
public abstract class MultiBehaviour : BaseBehaviour
{
}
