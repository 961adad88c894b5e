/// <summary>
/// test component.
/// </summary>
public interface ITest {
	void Test();
}
