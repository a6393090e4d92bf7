namespace Assets.Scripts.ScorpionImage
{
    /// <summary>
    /// A project image, read pixel by pixel.
    /// </summary>
    public interface IScorpionImage
    {
        int Width { get; }
        int Height { get; }
        BigGustave.Pixel GetPixel(int x, int y);
    }

    /// <summary>
    /// A project image held as a PNG.
    /// </summary>
    public class PngImage : IScorpionImage
    {
        readonly BigGustave.Png png;

        public PngImage(BigGustave.Png png)
        {
            this.png = png;
        }

        public int Width => png.Width;
        public int Height => png.Height;
        public BigGustave.Pixel GetPixel(int x, int y) => png.GetPixel(x, y);
    }
}
