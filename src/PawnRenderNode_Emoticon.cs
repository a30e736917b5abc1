/*
 * Chooses the face texture from the owning Gene_Emoticon's current expression: Closed uses the
 * blink path and Normal the default path. It returns null, so nothing is drawn, when emoticons are
 * disabled in settings or restricted to player pawns, for mutants and non-humanlike pawns, when
 * the node's gene is not a Gene_Emoticon, or when no path or shader is found. The graphic is
 * rebuilt when the gene marks the pawn's graphics dirty.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon
{
    public class PawnRenderNode_Emoticon : PawnRenderNode
    {
        public PawnRenderNode_Emoticon(Pawn pawn, PawnRenderNodeProperties props, PawnRenderTree tree)
            : base(pawn, props, tree)
        {
        }

        public override Graphic GraphicFor(Pawn pawn)
        {
            if (!(props is PawnRenderNodeProperties_Emoticon emoticonProps))
            {
                return null;
            }


            // Check the mod settings
            if (!NYMod.NYUseEmoticons || (NYMod.NYOnlyPlayerUseEmoticons && !pawn.IsColonist && !pawn.IsSlaveOfColony))
            {
                return null;
            }
            if (pawn.IsMutant)
                return null;

            if (!pawn.RaceProps.Humanlike)
            {
                return null;
            }

            string texPath = null;
            // gene is the node's gene reference from PawnRenderNode; a node not tied to an
            // emoticon gene draws nothing.
            var emoticonGene = gene as Gene_Emoticon;
            if (emoticonGene == null) return null;
            // 获取当前表情
            if (emoticonGene.emoticonData != null)
            {
                if (emoticonGene.emoticonData.currentEmoticon == EmoticonType.Closed)
                {
                    texPath = emoticonProps.blinkEmoticon;
                }
                else if (emoticonGene.emoticonData.currentEmoticon == EmoticonType.Normal)
                {
                    texPath = emoticonProps.defaultEmoticon;
                }
            }


            // Any expression with no mapped path, such as Happy, and any empty path string draw
            // nothing.
            if (texPath.NullOrEmpty())
            {
                return null;
            }




            Shader shader = ShaderFor(pawn);
            if (shader == null)
            {
                return null;
            }

            // The graphic is tinted with the node's ColorFor colour.
            return GraphicDatabase.Get<Graphic_Multi>(texPath, shader, Vector2.one, ColorFor(pawn));
        }
    }
}
