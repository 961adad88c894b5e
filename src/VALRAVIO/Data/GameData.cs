using Lib;

namespace VALRAVIO.Data
{
    public class GameData
    {
    }
}
