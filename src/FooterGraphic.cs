/*
 * Draws a solid-colour rectangle with stepped corners, or just its outline, as mesh quads. The box
 * is cut into five horizontal bands: one-pixel rows at the bottom and top inset 2 pixels, the rows
 * next to them inset 1, and the middle band at full width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VisitorCalendar;

internal sealed class FooterGraphic : MaskableGraphic
{
    internal bool Edge;

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear();
        var box = GetPixelAdjustedRect();
        // Boxes 4 pixels or less in either dimension draw nothing, since they leave no room for
        // the corner steps.
        if (box.width <= 4f || box.height <= 4f) return;
        Band(box.yMin, box.yMin + 1f, 2f, true);
        Band(box.yMin + 1f, box.yMin + 2f, 1f);
        Band(box.yMin + 2f, box.yMax - 2f, 0f);
        Band(box.yMax - 2f, box.yMax - 1f, 1f);
        Band(box.yMax - 1f, box.yMax, 2f, true);

        void Band(float bottom, float top, float inset, bool cap = false)
        {
            var left = box.xMin + inset;
            var right = box.xMax - inset;
            // In Edge mode only the cap rows are filled; other bands draw 1-pixel strips at each
            // end, forming the outline.
            if (!Edge || cap)
            {
                Quad(left, right, bottom, top);
                return;
            }
            Quad(left, left + 1f, bottom, top);
            Quad(right - 1f, right, bottom, top);
        }

        void Quad(float left, float right, float bottom, float top)
        {
            var start = mesh.currentVertCount;
            Color32 tint = color;
            mesh.AddVert(new Vector3(left, bottom), tint, Vector4.zero);
            mesh.AddVert(new Vector3(left, top), tint, Vector4.zero);
            mesh.AddVert(new Vector3(right, top), tint, Vector4.zero);
            mesh.AddVert(new Vector3(right, bottom), tint, Vector4.zero);
            mesh.AddTriangle(start, start + 1, start + 2);
            mesh.AddTriangle(start + 2, start + 3, start);
        }
    }
}
