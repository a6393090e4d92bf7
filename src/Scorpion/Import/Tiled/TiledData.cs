namespace Scorpion.Import.Tiled
{
    public class TiledData
    {
    }
}
