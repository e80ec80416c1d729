/*
 * Drawing callbacks for debug output: straight lines, lines with an extra alpha value, and circles
 * or disks around an axis with a chosen segment count.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Solletix.AI.Steering
{
    public interface IDraw
    {
        void Line(Vector3 startPoint, Vector3 endPoint, Color color);
        void LineAlpha(Vector3 startPoint, Vector3 endPoint, Color color, float alpha);
        void CircleOrDisk(float radius, Vector3 axis, Vector3 center, Color color, int segments, bool filled, bool in3d);
    }
}
