using System;
using Assets.Scripts.Compiler;
using Scorpion.Data;

namespace Assets.Scripts.Export.GameBlock
{
    public class GameBlock
    {
        public static void ExportAll(Compiler_NeoGeo compiler, bool b) => throw new NotImplementedException("issue 5: graphics");
    }
}

namespace Assets.Scripts.Export.GameImage
{
    public class GameImage
    {
        public static CartridgeBank ExportAll(Compiler_NeoGeo compiler, bool b) => throw new NotImplementedException("issue 5: graphics");
    }
}

namespace Assets.Scripts.Export.GameMap
{
    public class GameMap<T>
    {
        public static void ExportAll(T compiler) => throw new NotImplementedException("issue 5: graphics");
    }
}

namespace Assets.Scripts.Export.GamePanel
{
    public class GamePanel<T>
    {
        public static void ExportAll(T compiler) => throw new NotImplementedException("issue 5: graphics");
    }
}

namespace Scorpion.Export
{
    public class GameActor
    {
        public static CartridgeBank ExportAll(Compiler_NeoGeo compiler, object o) => throw new NotImplementedException("issue 5: graphics");
    }

    public class GameAnimation
    {
        public static CartridgeBank ExportAll(Compiler_NeoGeo compiler, object o) => throw new NotImplementedException("issue 5: graphics");
    }

    public class GameAnimationFrame
    {
        public static CartridgeBank ExportAll(Compiler_NeoGeo compiler, object o) => throw new NotImplementedException("issue 5: graphics");
    }
}
