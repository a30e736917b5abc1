// Stand-in for the game: the renderer's graphics, recorded as plain objects instead of drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse
{
    /// <summary>
    /// Render nodes and graphics are kept as plain objects and not drawn. SetAllGraphicsDirty
    /// counts its calls and rebuilds the tree from one body node plus one node per render-node
    /// property of each gene. The body node picks a dessicated or naked graphic from the rot stage
    /// of the pawn's corpse.
    /// </summary>
    public enum RotDrawMode
    {
        Fresh,
        Rotting,
        Dessicated
    }

    public struct Rot4
    {
        public int rotInt;

        public static Rot4 North => new Rot4 { rotInt = 0 };
        public static Rot4 East => new Rot4 { rotInt = 1 };
        public static Rot4 South => new Rot4 { rotInt = 2 };
        public static Rot4 West => new Rot4 { rotInt = 3 };
    }

    public class Graphic
    {
        public string path;
        public Shader shader;
        public Vector2 drawSize;
        public Color color;
        public Color colorTwo;
    }

    public class Graphic_Multi : Graphic
    {
    }

    public static class GraphicDatabase
    {
        public static T Get<T>(string path, Shader shader, Vector2 drawSize, Color color) where T : Graphic, new() => Get<T>(path, shader, drawSize, color, Color.white);

        /// <summary>
        /// Every call here builds a new Graphic, unlike the game's database, which caches graphics
        /// and returns a shared instance for the same request.
        /// </summary>
        public static T Get<T>(string path, Shader shader, Vector2 drawSize, Color color, Color colorTwo) where T : Graphic, new()
        {
            return new T { path = path, shader = shader, drawSize = drawSize, color = color, colorTwo = colorTwo };
        }
    }

    public static class ShaderDatabase
    {
        public static readonly Shader Cutout = new() { name = "Cutout" };
        public static readonly Shader CutoutSkin = new() { name = "CutoutSkin" };
        public static readonly Shader CutoutComplex = new() { name = "CutoutComplex" };
    }

    public static class PawnRenderUtility
    {
        public static Color GetRottenColor(Color color) => new Color(color.r * 0.35f, color.g * 0.4f, color.b * 0.3f, color.a);
    }

    public class WornGraphicBodyTypeData
    {
        public Vector2 Scale = Vector2.one;
    }

    public class WornGraphicData
    {
        public Vector2 beltScale = Vector2.one;
        public WornGraphicBodyTypeData female = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 BeltScaleAt(BodyTypeDef bodyType)
        {
            return beltScale;
        }
    }

    public class PawnRenderNodeProperties
    {
        public Type nodeClass = typeof(PawnRenderNode);
        public Type workerClass = typeof(PawnRenderNodeWorker);
        public List<Rot4> visibleFacing;
    }

    public class PawnRenderNodeWorker
    {
    }

    public class PawnRenderNodeWorker_Head : PawnRenderNodeWorker
    {
    }

    public class PawnRenderTree
    {
        public Pawn pawn;
        public List<PawnRenderNode> nodes = new();

        public PawnRenderTree(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public void SetupDynamicNodes()
        {
            nodes.Clear();
            nodes.Add(new PawnRenderNode_Body(pawn, new PawnRenderNodeProperties(), this));
            foreach (Gene gene in pawn.genes?.GenesListForReading ?? new List<Gene>())
            {
                foreach (PawnRenderNodeProperties props in gene.def.renderNodeProperties ?? new List<PawnRenderNodeProperties>())
                {
                    var node = (PawnRenderNode)Activator.CreateInstance(props.nodeClass, pawn, props, this);
                    node.gene = gene;
                    nodes.Add(node);
                }
            }
        }
    }

    public class PawnRenderNode
    {
        public Pawn pawn;
        public PawnRenderNodeProperties props;
        public PawnRenderTree tree;
        public Gene gene;

        public PawnRenderNode(Pawn pawn, PawnRenderNodeProperties props, PawnRenderTree tree)
        {
            this.pawn = pawn;
            this.props = props;
            this.tree = tree;
        }

        public virtual Graphic GraphicFor(Pawn pawn) => null;

        public virtual Shader ShaderFor(Pawn pawn) => ShaderDatabase.CutoutSkin;

        public virtual Color ColorFor(Pawn pawn) => pawn.story?.SkinColor ?? Color.white;
    }

    public class PawnRenderNode_Body : PawnRenderNode
    {
        public PawnRenderNode_Body(Pawn pawn, PawnRenderNodeProperties props, PawnRenderTree tree) : base(pawn, props, tree)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Graphic GraphicFor(Pawn pawn)
        {
            if (pawn.Drawer.renderer.CurRotDrawMode == RotDrawMode.Dessicated)
            {
                return GraphicDatabase.Get<Graphic_Multi>(pawn.story.bodyType.bodyDessicatedGraphicPath, ShaderDatabase.Cutout, Vector2.one, Color.white);
            }
            return GraphicDatabase.Get<Graphic_Multi>(pawn.story.bodyType.bodyNakedGraphicPath, ShaderFor(pawn), Vector2.one, ColorFor(pawn));
        }
    }

    public class PawnRenderer
    {
        private readonly Pawn pawn;
        public PawnRenderTree renderTree;
        public int graphicsDirtied;

        public PawnRenderer(Pawn pawn)
        {
            this.pawn = pawn;
            renderTree = new PawnRenderTree(pawn);
        }

        public RotDrawMode CurRotDrawMode
        {
            get
            {
                CompRottable rottable = pawn.Corpse?.GetComp<CompRottable>();
                if (rottable == null || !pawn.Dead)
                {
                    return RotDrawMode.Fresh;
                }
                return rottable.Stage == RotStage.Dessicated ? RotDrawMode.Dessicated : rottable.Stage == RotStage.Rotting ? RotDrawMode.Rotting : RotDrawMode.Fresh;
            }
        }

        public void SetAllGraphicsDirty()
        {
            graphicsDirtied++;
            renderTree.SetupDynamicNodes();
        }
    }

    public class CachedTexture
    {
        private readonly string path;

        public CachedTexture(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// This stub makes a new Texture2D on every read, unlike the game, which loads the texture
        /// once and keeps it.
        /// </summary>
        public Texture2D Texture => new Texture2D { path = path };
    }

    public enum AltitudeLayer
    {
        Projectile = 20
    }

    public static class Altitudes
    {
        public static float AltitudeFor(this AltitudeLayer alt) => (float)alt * 0.3846f;
    }

    public static class MeshPool
    {
        public static Mesh GridPlane(Vector2 size) => new Mesh { size = size };
    }
}
