using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities.Project;
using Assets.Scripts.ScorpionImage;
using Scorpion.Colours;
using Scorpion.Data;

namespace Scorpion.Export
{
    public class GameActor
    {
        /// <summary>
        /// "AC": per actor the index of its animation (word, -1 for none).
        /// </summary>
        public static CartridgeBank ExportAll(Compiler_NeoGeo compiler, IEnumerable<string> ids)
        {
            List<ProjectAnimation> animations = Manager.Instance.ProjectBase.Data.Animations;
            var bytes = new List<byte>();
            foreach (ProjectActor actor in Manager.Instance.ProjectBase.Data.Actors)
            {
                Functions_ByteSerialization.AddWord(bytes, animations.FindIndex(a => a.ID == actor.Animation));
            }
            return compiler.Cartridge.AddBank("AC", 0, bytes.ToArray(), CrunchMode.NoCrunch, "Actors");
        }
    }

    public class GameAnimation
    {
        /// <summary>
        /// "AN": per animation the index of its first frame in "AF", its frame count and its speed
        /// (words).
        /// </summary>
        public static CartridgeBank ExportAll(Compiler_NeoGeo compiler, IEnumerable<string> ids)
        {
            var bytes = new List<byte>();
            int frame = 0;
            foreach (ProjectAnimation animation in Manager.Instance.ProjectBase.Data.Animations)
            {
                Functions_ByteSerialization.AddWord(bytes, frame);
                Functions_ByteSerialization.AddWord(bytes, animation.Frames.Count);
                Functions_ByteSerialization.AddWord(bytes, animation.Speed);
                frame += animation.Frames.Count;
            }
            return compiler.Cartridge.AddBank("AN", 0, bytes.ToArray(), CrunchMode.NoCrunch, "Animations");
        }
    }

    public class GameAnimationFrame
    {
        /// <summary>
        /// "AF": per frame of each animation its sprite count, subframe index, width and height in
        /// 16x16 sprites (words), then each sprite (long, as RequestSprite gives it), row by row;
        /// its pixels are looked up in the animation's own palette line.
        /// </summary>
        public static CartridgeBank ExportAll(Compiler_NeoGeo compiler, IEnumerable<string> ids)
        {
            List<ProjectAsset> images = Manager.Instance.ProjectBase.Data.Images;
            var bytes = new List<byte>();
            foreach (ProjectAnimation animation in Manager.Instance.ProjectBase.Data.Animations)
            {
                var palette = new PaletteDictionary(compiler.ProjectPalette, false, animation.Palette);
                foreach (string frame in animation.Frames)
                {
                    ProjectAsset asset = images.FirstOrDefault(i => i.ID == frame) ?? throw new SimpleException($"Unknown image '{frame}' in animation '{animation.ID}'");
                    IScorpionImage image = new PngImage(asset.AsPNG);
                    int width = image.Width / 16, height = image.Height / 16;
                    Functions_ByteSerialization.AddWord(bytes, width * height);
                    Functions_ByteSerialization.AddWord(bytes, compiler.RequestSubframeIndex((short)(width * height)));
                    Functions_ByteSerialization.AddWord(bytes, width);
                    Functions_ByteSerialization.AddWord(bytes, height);
                    for (int y = 0; y < height; y++)
                        for (int x = 0; x < width; x++)
                        {
                            Functions_ByteSerialization.AddLong(bytes, compiler.RequestSprite(palette, image, animation.Palette, x * 16, y * 16, false));
                        }
                }
            }
            return compiler.Cartridge.AddBank("AF", 0, bytes.ToArray(), CrunchMode.NoCrunch, "Animation frames");
        }
    }
}
